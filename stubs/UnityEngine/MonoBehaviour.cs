// Stand-in for UnityEngine.MonoBehaviour (Unity engine): script component; messages come by reflection from StandIn.Engine.
using System.Collections;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_Live;   // OnEnable sent and no OnDisable since

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.FindMethod(GetType(), methodName, value == null ? -1 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            IEnumerator routine;
            try { routine = (IEnumerator)m.Invoke(this, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            return Coroutine.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { Coroutine.Stop(this, c => c.m_Routine == routine && routine != null); }
        public void StopCoroutine(Coroutine routine) { Coroutine.Stop(this, c => c == routine); }
        public void StopCoroutine(string methodName) { Coroutine.Stop(this, c => c.m_MethodName == methodName); }
        public void StopAllCoroutines() { Coroutine.Stop(this, c => true); }
    }
}
