// Stand-in for Facebook.Unity.HttpMethod (Facebook SDK for Unity).
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET
    }
}
