// Stand-in for Facebook.Unity.Mobile.IMobileFacebook (Facebook SDK for Unity), the type of FB.Mobile.
using Facebook.Unity;

namespace Facebook.Unity.Mobile
{
    public interface IMobileFacebook
    {
        void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback);
    }
}
