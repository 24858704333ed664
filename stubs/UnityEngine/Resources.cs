// Stand-in for UnityEngine.Resources (Unity engine): text assets from the files under the output's Resources/ folder,
// and the objects the host registered (StandIn.Engine.RegisterResource).
using System;
using System.Collections.Generic;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, TextAsset> s_Loaded = new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);

        internal static void Clear() { s_Loaded.Clear(); }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (var r in Engine.s_Resources)
                if (string.Equals(r.path, path, StringComparison.OrdinalIgnoreCase))
                {
                    Object found = Match(r.obj, systemTypeInstance);
                    if (found != null) return found;
                }
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            if (s_Loaded.TryGetValue(path, out TextAsset cached)) return cached;
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (string candidate in Directory.GetFiles(dir, file + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(candidate) != file || candidate.EndsWith(".meta")) continue;
                var asset = new TextAsset(File.ReadAllBytes(candidate)) { name = file };
                s_Loaded[path] = asset;
                return asset;
            }
            return null;
        }

        // The object itself when it has the type; a prefab's component when a component type is asked for.
        internal static Object Match(Object obj, Type type)
        {
            if (obj == null) return null;
            if (type.IsInstanceOfType(obj)) return obj;
            if (obj is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(null);

        // Every object of the type, inactive ones and prefab assets included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
            => Engine.FindAll(typeof(T), true).ConvertAll(o => (T)o).ToArray();
    }
}
