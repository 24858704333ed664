// Stand-in for Facebook.Unity.IGraphResult (Facebook SDK for Unity).
namespace Facebook.Unity
{
    public interface IGraphResult : IResult
    {
    }
}
