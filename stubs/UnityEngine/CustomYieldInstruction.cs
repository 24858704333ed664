// Stand-in for UnityEngine.CustomYieldInstruction (Unity engine): a wait that lasts while keepWaiting is true (checked once a frame after Update).
using System.Collections;

namespace UnityEngine
{
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
}
