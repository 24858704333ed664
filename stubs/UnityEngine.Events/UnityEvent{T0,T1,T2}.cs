// Stand-in for UnityEngine.Events.UnityEvent<T0, T1, T2> (Unity engine): an event with three arguments.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var c in Calls()) ((UnityAction<T0, T1, T2>)c)(arg0, arg1, arg2); }
    }
}
