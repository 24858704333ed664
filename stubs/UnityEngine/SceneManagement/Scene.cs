// Stand-in for UnityEngine.SceneManagement.Scene (Unity engine): a handle to a loaded scene.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data) { m_Data = data; }

        public string name => m_Data?.name;
        public int buildIndex => m_Data?.buildIndex ?? -1;
        public int handle => m_Data?.handle ?? 0;
        public bool isLoaded => m_Data != null && m_Data.isLoaded;
        public bool IsValid() => m_Data != null;

        public GameObject[] GetRootGameObjects()
        {
            // For an invalid or unloaded scene this returns whatever roots match, with no error,
            // whereas Unity throws an ArgumentException.
            var list = new List<GameObject>();
            foreach (GameObject go in Engine.LiveObjects())
                if (go.m_Transform.m_Parent == null && go.m_Scene == m_Data && !go.m_Asset) list.Add(go);
            return list.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Data == b.m_Data;
        public static bool operator !=(Scene a, Scene b) => a.m_Data != b.m_Data;
        public override bool Equals(object o) => o is Scene s && s.m_Data == m_Data;
        public override int GetHashCode() => handle;
    }
}
