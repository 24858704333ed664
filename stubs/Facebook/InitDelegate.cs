// Stand-in for Facebook.Unity.InitDelegate (Facebook SDK for Unity).
namespace Facebook.Unity
{
    public delegate void InitDelegate();
}
