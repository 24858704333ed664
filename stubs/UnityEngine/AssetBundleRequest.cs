// Stand-in for UnityEngine.AssetBundleRequest (Unity engine): the result of an asynchronous asset load.
namespace UnityEngine
{
    public sealed class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest() : base(null) { }
        public Object asset => allAssets != null && allAssets.Length > 0 ? allAssets[0] : null;
        public Object[] allAssets { get; internal set; }
    }
}
