// Stand-in for the Facebook account on the device and Facebook's token check (Facebook SDK for Unity / Graph API): nobody is signed in unless a test's own call signs someone in.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class FacebookStandIn
    {
        static readonly object s_Lock = new object();
        static readonly Dictionary<string, string> s_TokenUsers = new Dictionary<string, string>();

        internal class User
        {
            public string Id;
            public string Name;
            public string FirstName;
            public string LastName;
        }

        // The account the next login gets; null when nobody is signed in.
        internal static User SignedIn;

        // Tests only: the next FB.LogInWithReadPermissions succeeds for this user.
        public static void SignIn(string userId, string name, string firstName, string lastName)
        {
            SignedIn = new User { Id = userId, Name = name, FirstName = firstName, LastName = lastName };
        }

        // Tests only: nobody is signed in any more, and the app's session ends.
        public static void SignOut()
        {
            SignedIn = null;
            FB.LogOut();
        }

        // The user a token from a login was issued to, or null for a token never issued (the backend stand-in checks fb_token with it).
        public static string UserIdOfToken(string token)
        {
            lock (s_Lock)
            {
                string userId;
                return token != null && s_TokenUsers.TryGetValue(token, out userId) ? userId : null;
            }
        }

        internal static AccessToken IssueToken(User user)
        {
            string token = "EAAStandIn" + Guid.NewGuid().ToString("N");
            lock (s_Lock)
            {
                s_TokenUsers[token] = user.Id;
            }
            return new AccessToken(token, user.Id);
        }
    }
}
