// Stand-in for UnityEngine.AsyncOperation (Unity engine): work the stand-in finishes at the start of the next frame.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Action m_Work;

        public bool isDone { get; private set; }
        public float progress => isDone ? 1f : 0f;
        public event Action<AsyncOperation> completed;

        internal AsyncOperation(Action work)
        {
            m_Work = work;
            StandIn.Engine.QueueOperation(this);
        }

        internal void Complete()
        {
            try { m_Work?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
