using System.Collections;

namespace AssetBundles
{
    /// <summary>
    /// A load that a coroutine can wait on: it yields until IsDone().
    /// </summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        // Set by an operation that finished without what it was loading.
        public bool haveError;

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        // Advances the operation; false once there is nothing left to do.
        abstract public bool Update();

        abstract public bool IsDone();
    }
}
