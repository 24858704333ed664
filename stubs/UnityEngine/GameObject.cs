// Stand-in for UnityEngine.GameObject (Unity engine): components, activation, tag/layer, Find.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, where a new GameObject gets a plain Transform, each object here is made with a
    /// RectTransform.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal readonly Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;   // meaningful on roots
        internal bool m_Asset;        // meaningful on roots: a prefab/asset that gets no messages

        /// <summary>
        /// Any string is accepted here, while Unity throws when a tag that is not defined in the
        /// project's tag list is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            base.SetName(name);
            // Every object carries a RectTransform, so UI code and plain objects both work with it.
            m_Transform = new RectTransform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.Register(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        internal GameObject Root
        {
            get
            {
                Transform t = m_Transform;
                while (t.m_Parent != null) t = t.m_Parent;
                return t.m_GameObject;
            }
        }

        internal bool IsAsset => Root.m_Asset;

        public Scene scene => new Scene(Root.m_Scene);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value) { Engine.SetActive(this, value); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        // Depth first, this object included; inactive objects only when includeInactive.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list, false);
            return list.ToArray();
        }

        static bool Collect<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy) return false;
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && c is T t) { list.Add(t); if (firstOnly) return true; }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (Collect(child.m_GameObject, includeInactive, list, firstOnly)) return true;
            return false;
        }

        // An active object by name, or by path "a/b/c" from a root.
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (go.IsAsset || !go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.m_Transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.m_Parent;
                    ok = t != null && t.m_GameObject.name == parts[i];
                }
                if (ok && (!name.StartsWith("/") || t.m_Parent == null)) return go;
            }
            return null;
        }
    }
}
