/*
 * Abstract load operation whose subclasses return the loaded asset as type T.
 */
using System;

using UnityEngine;

namespace AssetBundles
{
    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }
}
