// Stand-in for UnityEngine.AssetBundleCreateRequest (Unity engine): the result of AssetBundle.LoadFromFileAsync.
namespace UnityEngine
{
    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest() : base(null) { }
        public AssetBundle assetBundle { get; internal set; }
    }
}
