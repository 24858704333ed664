// Stand-in for UnityEngine.Object (Unity engine): names, destroy (a destroyed object == null), Instantiate, Find, DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int m_InstanceID = ++s_NextId;
        string m_Name;
        internal bool m_Destroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_Name ?? "";
        internal virtual void SetName(string value) { m_Name = value; }
        internal void NewId() { m_InstanceID = ++s_NextId; }

        internal static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other == null ? IsNull(this) : other is Object o && this == o;
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => (m_Destroyed ? "null" : name) + " (" + GetType().FullName + ")";

        // The object goes at the end of the frame (or t seconds of game time later), as in Unity.
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target) { Engine.KeepOnLoad(target); }

        public static T Instantiate<T>(T original) where T : Object
            => (T)Serializer.Instantiate(original, null, false, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)Serializer.Instantiate(original, parent, false, false, default, default);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Serializer.Instantiate(original, parent, instantiateInWorldSpace, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Serializer.Instantiate(original, null, true, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Serializer.Instantiate(original, parent, true, true, position, rotation);

        // Objects on active GameObjects in loaded scenes (prefab assets are not found).
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Engine.FindAll(type, false)) return o;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object[] FindObjectsOfType(Type type) => Engine.FindAll(type, false).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindAll(typeof(T), false).ConvertAll(o => (T)o).ToArray();
    }
}
