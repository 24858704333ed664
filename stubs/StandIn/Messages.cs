// Part of the engine stand-in: finds and calls MonoBehaviour messages (Awake, Start, Update, ...) by reflection, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        // The most derived method of that name; paramCount -1 takes one with no parameters, 1 takes one or none.
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (s_Cache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == 0 || (paramCount == 1 && n == 1)) { found = m; if (n == paramCount) break; }
                }
                if (found != null) break;
            }
            s_Cache[key] = found;
            return found;
        }

        internal static void Send(MonoBehaviour mb, string name) { Send(mb, name, null, false); }

        internal static void Send(MonoBehaviour mb, string name, object arg, bool hasArg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, hasArg ? 1 : -1);
            if (m == null) return;
            object result;
            try { result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return; }
            if (result is IEnumerator routine) Coroutine.Start(mb, routine, name);
        }

        // To every enabled behaviour on an active object in a loaded scene.
        internal static void Broadcast(string name) { Broadcast(name, null, false); }

        internal static void Broadcast(string name, object arg, bool hasArg)
        {
            foreach (MonoBehaviour mb in Engine.s_Behaviours.ToArray())
                if (mb.m_Live && !mb.m_Destroyed) Send(mb, name, arg, hasArg);
        }
    }
}
