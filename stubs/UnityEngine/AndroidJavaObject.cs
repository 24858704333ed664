// Stand-in for UnityEngine.AndroidJavaObject (Unity engine): there is no Java VM; calls are recorded in
// StandIn.Engine.AndroidCalls and do nothing else.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
            StandIn.Engine.AndroidCalls.Add("new " + className + "(" + Join(args) + ")");
        }

        internal AndroidJavaObject(string className, bool record) { m_ClassName = className; }

        static string Join(object[] args) => args == null ? "" : string.Join(", ", Array.ConvertAll(args, a => a?.ToString() ?? "null"));

        public void CallStatic(string methodName, params object[] args)
        {
            StandIn.Engine.AndroidCalls.Add(m_ClassName + "." + methodName + "(" + Join(args) + ")");
        }

        // A static field of an object type reads as a stand-in object of that class; others read as default.
        public T GetStatic<T>(string fieldName)
        {
            StandIn.Engine.AndroidCalls.Add(m_ClassName + "." + fieldName);
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(m_ClassName + "." + fieldName, false);
            return default;
        }

        public override string ToString() => m_ClassName;
        public void Dispose() { }
    }
}
