/*
 * Wraps Facebook login through the Facebook Unity SDK. Awake sets the static instance and starts
 * or activates the SDK; after init, a restored session has its token refreshed. Login stores the
 * returned token, requests profile and friends from the Graph API into ResultDictionary, then
 * passes GetFBUserInfo's result to the caller. GetFBUserInfo builds its output only from those two
 * fields, so it reflects whatever the latest login, refresh, request or Logout left there.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities = Facebook.Unity.Utilities;

public class FBController : MonoBehaviour
{
    public class FBUserInfo
    {
        public AccessToken accessToken;
        /// <summary>
        /// Friend id to display name; stays null when the response has no friends list or the list
        /// is empty.
        /// </summary>
        public Dictionary<string, string> friends;

        public FBController.FBLoginUserData fbLoginUserData;
    }

    public class FBLoginUserData
    {
        public string fbid;
        public string name_display;
        public string firstname;
        public string lastname;
        /// <summary>
        /// "M" or "F" for the two known values, any other value as sent, null when the response has
        /// no gender.
        /// </summary>
        public string gender;
        /// <summary>
        /// Approximate: 1 January of a year derived from the minimum of the age range, never an
        /// exact birthday.
        /// </summary>
        public DateTime? birthdate;
        public bool birthdate_isyearonly;

        public bool agreed;
        public bool active;
    }

    /// <summary>
    /// Null until a refresh or login supplies one, and again after Logout; GetFBUserInfo returns
    /// null while it is null.
    /// </summary>
    private AccessToken accessToken;
    /// <summary>
    /// Parsed body of the latest /me request; only Login assigns it, and Logout leaves it in place.
    /// </summary>
    private IDictionary<string, object> ResultDictionary;
    public static FBController instance;

    private void Awake()
    {
        instance = this;
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback);
        }
    }

    /// <summary>
    /// Runs after FB.Init; IsInitialized is checked again because init may not have succeeded.
    /// </summary>
    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            if (FB.IsLoggedIn)
            {
                FB.Mobile.RefreshCurrentAccessToken(RefreshAccessTokenCallBack);
            }
        }
    }

    private void RefreshAccessTokenCallBack(IAccessTokenRefreshResult result)
    {
        if (result != null)
        {
            // result.AccessToken is copied even when null, which clears any token held.
            accessToken = result.AccessToken;
        }
    }

    public void Login(Action<FBUserInfo> callback)
    {
        List<string> permisson = new List<string>()
        {
            "public_profile",
            "email",
            "user_friends"
        };

        FB.LogInWithReadPermissions(permisson, (loginResult) =>
        {
            if (loginResult != null)
            {
                // Whatever token the result carries replaces the stored one, null included, so a
                // login without a token makes GetFBUserInfo return null.
                accessToken = loginResult.AccessToken;
                if (FB.IsLoggedIn)
                {
                    FB.API("/me?fields=id,name,first_name,last_name,gender,age_range,friends.fields(name,first_name,last_name,id)", Facebook.Unity.HttpMethod.GET, (apiResult) =>
                    {
                        if (apiResult != null)
                        {
                            ResultDictionary = apiResult.ResultDictionary;
                            callback?.Invoke(GetFBUserInfo());
                        }
                        else
                        {
                            // Without a response, the previous ResultDictionary, if any, is parsed
                            // again.
                            callback?.Invoke(GetFBUserInfo());
                        }
                    });
                }
                else
                {
                    callback?.Invoke(GetFBUserInfo());
                }
            }
            else
            {
                // Only a null login result reaches the caller as null without any state changing.
                callback?.Invoke(null);
            }
        });
    }

    /// <summary>
    /// With no stored response, the result carries only the token; the profile and friends fields
    /// stay null.
    /// </summary>
    public FBUserInfo GetFBUserInfo()
    {
        if (accessToken == null)
        {
            return null;
        }

        FBUserInfo result = new FBUserInfo();
        result.accessToken = accessToken;

        if (ResultDictionary != null)
        {
            // friends
            if (Utilities.TryGetValue(ResultDictionary, "friends", out Dictionary<string, object> friends) && Utilities.TryGetValue(friends, "data", out List<object> friendsList))
            {
                if (friendsList.Count > 0)
                {
                    result.friends = new Dictionary<string, string>();
                    for (int i = 0; i < friendsList.Count; i++)
                    {
                        Dictionary<string, object> friendData = friendsList[i] as Dictionary<string, object>;
                        // Indexing throws if an entry lacks "id" or "name", and Add throws on a
                        // repeated id.
                        result.friends.Add(friendData["id"].ToString(), friendData["name"].ToString());
                    }
                }
            }

            // LoginUser Data
            {
                // A missing key leaves the local null, which is then copied into the profile as
                // is.
                Utilities.TryGetValue(ResultDictionary, "name", out string name);
                Utilities.TryGetValue(ResultDictionary, "first_name", out string first_name);
                Utilities.TryGetValue(ResultDictionary, "last_name", out string last_name);
                string gender = null;
                if (Utilities.TryGetValue(ResultDictionary, "gender", out gender))
                {
                    if (gender == "male")
                    {
                        gender = "M";
                    }
                    else if (gender == "female")
                    {
                        gender = "F";
                    }
                }
                DateTime? birthdate = null;
                bool birthdate_isyearonly = false;
                if (Utilities.TryGetValue(ResultDictionary, "age_range", out Dictionary<string, object> age_range))
                {
                    // Example: a min of 18 and a training-clock year Y give 1 January of Y minus
                    // 18; a range without "min" throws.
                    if (int.TryParse(age_range["min"].ToString(), out int min))
                    {
                        birthdate = new DateTime(TimeTool.CurrentTimeInTraining.Year - min, 1, 1);
                        birthdate_isyearonly = true;
                    }
                }
                // fbid comes from the token's user id, not from the response's id field.
                result.fbLoginUserData = new FBController.FBLoginUserData()
                {
                    fbid = result.accessToken.UserId,
                    name_display = name,
                    firstname = first_name,
                    lastname = last_name,
                    gender = gender,
                    birthdate = birthdate,
                    birthdate_isyearonly = birthdate_isyearonly
                };
            }
        }
        return result;
    }

    public void Logout()
    {
        FB.LogOut();
        // ResultDictionary is kept, so a later Login whose request returns nothing parses this
        // older response.
        accessToken = null;
    }
}
