// Stand-in for UnityEngine.Events.UnityEventBase (Unity engine): the runtime listener list every UnityEvent keeps.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> calls = new List<Delegate>();
        Delegate[] snapshot;

        protected void AddCall(Delegate call) { if (call == null) return; calls.Add(call); snapshot = null; }

        protected void RemoveCall(Delegate call) { if (calls.Remove(call)) snapshot = null; }

        public void RemoveAllListeners() { calls.Clear(); snapshot = null; }

        // Invoke runs over a copy taken when the list last changed, so listeners added or removed while it runs
        // take effect from the next Invoke on, as in Unity.
        protected Delegate[] Calls() { return snapshot ??= calls.ToArray(); }
    }
}
