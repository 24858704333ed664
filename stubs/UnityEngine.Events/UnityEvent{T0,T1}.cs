// Stand-in for UnityEngine.Events.UnityEvent<T0, T1> (Unity engine): an event with two arguments.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (var c in Calls()) ((UnityAction<T0, T1>)c)(arg0, arg1); }
    }
}
