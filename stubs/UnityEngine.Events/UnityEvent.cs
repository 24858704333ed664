// Stand-in for UnityEngine.Events.UnityEvent (Unity engine): an event without arguments.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { foreach (var c in Calls()) ((UnityAction)c)(); }
    }
}
