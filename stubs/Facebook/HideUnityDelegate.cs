// Stand-in for Facebook.Unity.HideUnityDelegate (Facebook SDK for Unity).
namespace Facebook.Unity
{
    public delegate void HideUnityDelegate(bool isUnityShown);
}
