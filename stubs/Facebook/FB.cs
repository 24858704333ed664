// Stand-in for Facebook.Unity.FB (Facebook SDK for Unity): a login succeeds only for the account FacebookStandIn.SignIn set, and the Graph API answers /me for the logged-in user.
using System;
using System.Collections.Generic;
using Facebook.Unity.Mobile;

namespace Facebook.Unity
{
    public static class FB
    {
        static AccessToken s_Token;
        static FacebookStandIn.User s_User;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return s_Token != null; }
        }

        public static IMobileFacebook Mobile { get; } = new MobileFacebook();

        /// <summary>
        /// onHideUnity is never called in this stub, while the SDK calls it when its own views hide
        /// or show the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>
        /// This does nothing here; in the SDK it logs an app activation event to Facebook.
        /// </summary>
        public static void ActivateApp()
        {
        }

        // Without a signed-in account the login is cancelled: no token, and the session stays as it was.
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // The permissions argument is ignored here; the SDK asks the user to grant those
            // permissions and records them on the token.
            FacebookStandIn.User user = FacebookStandIn.SignedIn;
            Result result = new Result();
            if (user != null)
            {
                s_User = user;
                s_Token = FacebookStandIn.IssueToken(user);
                result.AccessToken = s_Token;
                result.ResultDictionary = new Dictionary<string, object> { { "user_id", s_Token.UserId }, { "access_token", s_Token.TokenString } };
            }
            else
            {
                result.ResultDictionary = new Dictionary<string, object> { { "cancelled", true } };
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void LogOut()
        {
            s_Token = null;
            s_User = null;
        }

        // Answers "/me?fields=..." with the requested fields the logged-in user has (friends: none); anything else, or no session, gets an error.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            // The method and formData arguments are ignored and no network is used, while the SDK
            // sends the query to the Graph API.
            Result result = new Result();
            string path = query.Split('?')[0];
            if (s_User == null || path != "/me")
            {
                result.ResultDictionary = new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", "An active access token must be used to query information about the current user." } } } };
            }
            else
            {
                Dictionary<string, object> me = new Dictionary<string, object>();
                foreach (string field in RequestedFields(query))
                {
                    switch (field)
                    {
                        case "id": me["id"] = s_User.Id; break;
                        case "name": me["name"] = s_User.Name; break;
                        case "first_name": me["first_name"] = s_User.FirstName; break;
                        case "last_name": me["last_name"] = s_User.LastName; break;
                        case "friends": me["friends"] = new Dictionary<string, object> { { "data", new List<object>() } }; break;
                    }
                }
                if (!me.ContainsKey("id"))
                {
                    me["id"] = s_User.Id;
                }
                result.ResultDictionary = me;
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        // The top-level names of "fields=a,b,c.fields(x,y)".
        static List<string> RequestedFields(string query)
        {
            List<string> fields = new List<string>();
            int start = query.IndexOf("fields=", StringComparison.Ordinal);
            if (start < 0)
            {
                return fields;
            }
            int depth = 0;
            string current = "";
            foreach (char c in query.Substring(start + "fields=".Length))
            {
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ',' && depth == 0)
                {
                    fields.Add(current.Split('.')[0]);
                    current = "";
                    continue;
                }
                else if (c == '&' && depth == 0) break;
                if (depth == 0 && c != ')') current += c;
            }
            fields.Add(current.Split('.')[0]);
            return fields;
        }

        class MobileFacebook : IMobileFacebook
        {
            /// <summary>
            /// This hands back the current token unchanged, whereas the SDK asks Facebook for a
            /// fresh one.
            /// </summary>
            public void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback)
            {
                Result result = new Result { AccessToken = s_Token, ResultDictionary = new Dictionary<string, object>() };
                if (callback != null)
                {
                    callback(result);
                }
            }
        }

        class Result : ILoginResult, IGraphResult, IAccessTokenRefreshResult
        {
            public AccessToken AccessToken { get; set; }

            public IDictionary<string, object> ResultDictionary { get; set; }
        }
    }
}
