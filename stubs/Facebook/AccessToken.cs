// Stand-in for Facebook.Unity.AccessToken (Facebook SDK for Unity).
namespace Facebook.Unity
{
    /// <summary>
    /// Unlike the SDK's class, this stub holds only the token string and user id, with no expiry
    /// time or permissions.
    /// </summary>
    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }
    }
}
