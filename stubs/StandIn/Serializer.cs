// Part of the engine stand-in: what Unity's serializer does for the code — Instantiate's deep copy (references inside
// the copied hierarchy remapped), the fill rule (serialized events, [Serializable] classes, lists and arrays never
// null), and blank placeholder prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// Mimics Unity's serializer in three places: Fill gives null serialized fields an empty array,
    /// list, event or new instance; Instantiate clones a hierarchy with CloneTree, copies fields
    /// through CopyFields and CloneValue, remapping references found in the map, and then fills and
    /// positions the clone; Placeholder builds an asset GameObject whose null object fields get
    /// blank objects or child objects.
    /// </summary>
    internal static class Serializer
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Nesting stops at 7 levels here, while Unity's serialization depth limit for nested
        /// serializable classes is 10.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        static readonly Type s_EventBase = s_EngineAssembly.GetType("UnityEngine.Events.UnityEventBase");
        static readonly HashSet<Type> s_Core = new HashSet<Type>
            { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(GameObject) };
        static readonly Dictionary<Type, FieldInfo[]> s_Serialized = new Dictionary<Type, FieldInfo[]>();

        static bool IsSerialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        static bool IsEvent(Type t) => s_EventBase != null && s_EventBase.IsAssignableFrom(t);
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSerializableClass(Type t)
            => t.IsClass && !t.IsAbstract && (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly
               && !(t.Namespace ?? "").StartsWith("System")
               && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsArray && !t.ContainsGenericParameters;

        static bool SerializableElement(Type t)
            => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsEvent(t) || IsSerializableClass(t);

        static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (Exception) { return null; }
        }

        // Serialized fields of every level of the type (public or [SerializeField], not [NonSerialized]).
        static FieldInfo[] SerializedFields(Type type)
        {
            if (s_Serialized.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && !s_Core.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (IsSerialized(f)) list.Add(f);
            return s_Serialized[type] = list.ToArray();
        }

        // ---- the fill rule (AddComponent and Instantiate) ----

        internal static void Fill(object obj) { Fill(obj, 0); }

        static void Fill(object obj, int depth)
        {
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (ft.IsArray && ft.GetArrayRank() == 1) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (IsEvent(ft) || IsList(ft) || IsSerializableClass(ft)) v = Create(ft);
                    if (v == null) continue;
                    f.SetValue(obj, v);
                }
                if (depth < MaxDepth && !IsEvent(ft) && IsSerializableClass(v.GetType())) Fill(v, depth + 1);
            }
        }

        internal static Component NewComponent(GameObject go, Type type)
        {
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            catch (MissingMethodException) { c = (Component)RuntimeHelpers.GetUninitializedObject(type); c.NewId(); }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb) Engine.s_Behaviours.Add(mb);
            return c;
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, bool hasPosition, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            Engine.s_Deferring++;
            try
            {
                clone = CloneTree(src, map);
                foreach (KeyValuePair<Object, Object> pair in map)
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map, 0);
                foreach (Object o in map.Values)
                    if (o is Component c && !(c is Transform)) Fill(c);
                clone.name = src.name + "(Clone)";
                Transform t = clone.m_Transform, st = src.m_Transform;
                if (hasPosition)
                {
                    if (parent != null) t.SetParent(parent, false);
                    t.position = position;
                    t.rotation = rotation;
                }
                else if (parent == null)
                {
                    t.m_LocalPosition = st.position;
                    t.m_LocalRotation = st.rotation;
                }
                else if (worldStays)
                {
                    t.SetParent(parent, false);
                    t.position = st.position;
                    t.rotation = st.rotation;
                }
                else t.SetParent(parent, false);
            }
            finally { Engine.s_Deferring--; }
            if (Engine.s_Deferring == 0 && clone.activeInHierarchy && !clone.IsAsset) Engine.Activate(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name) { tag = src.tag };
            dst.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = dst;
            Transform st = src.m_Transform, dt = dst.m_Transform;
            map[st] = dt;
            dt.m_LocalPosition = st.m_LocalPosition;
            dt.m_LocalRotation = st.m_LocalRotation;
            dt.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform sr && dt is RectTransform dr)
            {
                dr.m_AnchorMin = sr.m_AnchorMin;
                dr.m_AnchorMax = sr.m_AnchorMax;
                dr.m_Pivot = sr.m_Pivot;
                dr.m_SizeDelta = sr.m_SizeDelta;
            }
            foreach (Component c in src.m_Components)
                if (!(c is Transform) && !c.m_Destroyed) map[c] = NewComponent(dst, c.GetType());
            foreach (Transform child in st.m_Children)
            {
                if (child.m_GameObject.m_Destroyed) continue;
                GameObject cc = CloneTree(child.m_GameObject, map);
                cc.m_Transform.m_Parent = dt;
                dt.m_Children.Add(cc.m_Transform);
            }
            return dst;
        }

        // Fields of the project's types: the serialized ones. Fields of the stand-in's own types: all of them
        // (they hold what Unity keeps natively), except the object model's bookkeeping.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Behaviour)) { ((Behaviour)to).m_Enabled = ((Behaviour)from).m_Enabled; continue; }
                if (s_Core.Contains(t)) continue;
                bool engine = t.Assembly == s_EngineAssembly;
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.IsStatic || f.IsLiteral || (!engine && !IsSerialized(f))) continue;
                    if (CloneValue(f.GetValue(from), engine, map, depth, out object r)) f.SetValue(to, r);
                }
            }
        }

        static bool CloneValue(object v, bool engine, Dictionary<Object, Object> map, int depth, out object r)
        {
            r = v;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            if (v is Object o)
            {
                if (map.TryGetValue(o, out Object m)) r = m;
                return true;
            }
            Type t = v.GetType();
            // Unity's Instantiate copies an event's persistent listeners with the rest of the
            // serialized data, so a clone here loses any listeners the original had.
            if (IsEvent(t)) { r = Create(t); return r != null; }   // listeners are not copied
            if (!engine && (t.IsArray || IsList(t)) && !SerializableElement(t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]))
                return false;
            if (v is Array a && a.Rank == 1)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    if (CloneValue(a.GetValue(i), engine, map, depth + 1, out object e)) na.SetValue(e, i);
                r = na;
                return true;
            }
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                    list.Add(CloneValue(item, engine, map, depth + 1, out object e) ? e : null);
                r = list;
                return true;
            }
            if (IsSerializableClass(t) && depth < MaxDepth)
            {
                object copy = Create(t);
                if (copy == null) return engine;
                CopyFields(v, copy, map, depth + 1);
                r = copy;
                return true;
            }
            if (!engine) return false;   // not serialized: the copy keeps its own initial value
            if (v is IDictionary d && Create(t) is IDictionary nd)
            {
                foreach (DictionaryEntry e in d) nd[e.Key] = e.Value;
                r = nd;
            }
            return true;
        }

        static Object CloneAsset(Object original)
        {
            // The constructor and field initializers never run here, and CopyFields copies only
            // serialized fields of the project's types, so their non-serialized fields stay zero
            // or null; in Unity a cloned ScriptableObject gets its field initializer values.
            var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            copy.NewId();
            CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance), 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // ---- placeholders ----

        internal static GameObject Placeholder(Type component, string name)
        {
            if (component == null || !typeof(Component).IsAssignableFrom(component) || component.IsAbstract)
                throw new ArgumentException("Placeholder needs a component type: " + component);
            var go = new GameObject(name ?? component.Name);
            go.m_Asset = true;
            go.m_Scene = null;
            Component c = go.AddComponent(component);
            if (c != null && !typeof(Transform).IsAssignableFrom(component))
                FillObjects(c, go, new HashSet<Type> { component }, 0);
            return go;
        }

        // Each serialized field of a UnityEngine.Object type (declared by the project's types, also inside its
        // [Serializable] classes) that is null gets a blank object of that type.
        static void FillObjects(object target, GameObject owner, HashSet<Type> path, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == s_EngineAssembly) continue;
                Type ft = f.FieldType;
                object v = f.GetValue(target);
                if (typeof(Object).IsAssignableFrom(ft))
                {
                    if (v is Object o && o) continue;
                    Object blank = Blank(ft, f.Name, owner, path, depth);
                    if (blank != null) f.SetValue(target, blank);
                }
                else if (v != null && depth < MaxDepth && !IsEvent(ft) && IsSerializableClass(v.GetType()))
                    FillObjects(v, owner, path, depth + 1);
            }
        }

        static Object Blank(Type type, string name, GameObject owner, HashSet<Type> path, int depth)
        {
            if (type == typeof(GameObject)) return Child(name, owner);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
                GameObject child = Child(name, owner);
                if (typeof(Transform).IsAssignableFrom(type)) return child.m_Transform;
                Component c = child.AddComponent(type);
                if (c != null && depth < 4 && path.Add(type))
                {
                    FillObjects(c, child, path, depth + 1);
                    path.Remove(type);
                }
                return c;
            }
            if (type.IsAbstract || type == typeof(Object)) return null;
            var obj = Create(type) as Object;
            if (obj == null)
            {
                obj = (Object)RuntimeHelpers.GetUninitializedObject(type);
                obj.NewId();
            }
            obj.name = name;
            return obj;
        }

        static GameObject Child(string name, GameObject owner)
        {
            var child = new GameObject(name);
            child.m_Transform.SetParent(owner.m_Transform, false);
            return child;
        }
    }
}
