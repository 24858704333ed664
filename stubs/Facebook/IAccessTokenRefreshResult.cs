// Stand-in for Facebook.Unity.IAccessTokenRefreshResult (Facebook SDK for Unity).
namespace Facebook.Unity
{
    public interface IAccessTokenRefreshResult : IResult
    {
        AccessToken AccessToken { get; }
    }
}
