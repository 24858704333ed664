// Stand-in for UnityEngine.AssetBundle (Unity engine): the bundles the host registered (StandIn.Engine.RegisterAsset),
// found by a file path that ends in the bundle's name.
using System;
using System.Collections.Generic;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        string m_Bundle;

        AssetBundle() { }

        internal static void Clear() { s_Loaded.Clear(); }

        static string FindBundle(string path)
        {
            string p = (path ?? "").Replace('\\', '/');
            foreach (var a in Engine.s_Assets)
            {
                string b = a.bundle.Replace('\\', '/');
                if (p.Equals(b, StringComparison.OrdinalIgnoreCase) || p.EndsWith("/" + b, StringComparison.OrdinalIgnoreCase)) return a.bundle;
            }
            return null;
        }

        /// <summary>
        /// Only a bundle the host registered is found here, by a path that equals its name or ends
        /// in a slash and its name, ignoring case. No file is read, unlike Unity.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string bundle = FindBundle(path);
            if (bundle == null)
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            if (s_Loaded.Exists(b => b.m_Bundle == bundle))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var ab = new AssetBundle { m_Bundle = bundle, name = bundle };
            s_Loaded.Add(ab);
            return ab;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var req = new AssetBundleCreateRequest();
            req.m_Work = () => req.assetBundle = LoadFromFile(path);
            return req;
        }

        IEnumerable<(string asset, Object obj)> Assets()
        {
            foreach (var a in Engine.s_Assets)
                if (a.bundle == m_Bundle && a.obj != null) yield return (a.asset, a.obj);
        }

        static bool NameMatches(string asset, string name)
        {
            if (string.Equals(asset, name, StringComparison.OrdinalIgnoreCase)) return true;
            string file = Path.GetFileNameWithoutExtension(name.Replace('\\', '/'));
            return string.Equals(asset, file, StringComparison.OrdinalIgnoreCase);
        }

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name, Type type)
        {
            foreach (var a in Assets())
                if (NameMatches(a.asset, name))
                {
                    Object found = Resources.Match(a.obj, type);
                    if (found != null) return found;
                }
            return null;
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var req = new AssetBundleRequest();
            req.m_Work = () => { Object o = LoadAsset(name, type); req.allAssets = o == null ? new Object[0] : new[] { o }; };
            return req;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) => LoadAssetAsync(name, typeof(T));

        public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));
        public T[] LoadAllAssets<T>() where T : Object => Array.ConvertAll(LoadAllAssets(typeof(T)), o => (T)o);

        public Object[] LoadAllAssets(Type type)
        {
            var list = new List<Object>();
            foreach (var a in Assets())
            {
                Object found = Resources.Match(a.obj, type);
                if (found != null) list.Add(found);
            }
            return list.ToArray();
        }

        public AssetBundleRequest LoadAllAssetsAsync() => LoadAllAssetsAsync(typeof(Object));
        public AssetBundleRequest LoadAllAssetsAsync<T>() => LoadAllAssetsAsync(typeof(T));

        public AssetBundleRequest LoadAllAssetsAsync(Type type)
        {
            var req = new AssetBundleRequest();
            req.m_Work = () => req.allAssets = LoadAllAssets(type);
            return req;
        }

        /// <summary>
        /// The names come back as they were registered; Unity gives the assets' full paths in lower
        /// case.
        /// </summary>
        public string[] GetAllAssetNames()
        {
            var list = new List<string>();
            foreach (var a in Assets()) list.Add(a.asset);
            return list.ToArray();
        }

        public bool Contains(string name)
        {
            foreach (var a in Assets()) if (NameMatches(a.asset, name)) return true;
            return false;
        }

        // The loaded objects stay usable either way (nothing is freed here).
        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            m_Destroyed = true;
        }
    }
}
