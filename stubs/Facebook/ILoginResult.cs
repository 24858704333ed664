// Stand-in for Facebook.Unity.ILoginResult (Facebook SDK for Unity).
namespace Facebook.Unity
{
    public interface ILoginResult : IResult
    {
        // Null when the login was cancelled.
        AccessToken AccessToken { get; }
    }
}
