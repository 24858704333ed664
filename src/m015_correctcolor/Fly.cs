using UnityEngine;

namespace m015_correctcolor
{
    /// <summary>
    /// Moves this object to a target position over a given time, one frame at a time, until it
    /// arrives or stopfly is called.
    /// </summary>
    public class Fly : MonoBehaviour
    {
        private bool flying;
        private bool local;
        private bool loop;
        private Vector3 from;
        private Vector3 to;
        private float duration;
        private float elapsed;

        /// <summary>
        /// relative adds target to the current position; local moves localPosition instead of
        /// position; loop starts over from the start position after each arrival.
        /// </summary>
        public void startfly(Vector3 target, float time, bool relative, bool isLocal, bool isLoop)
        {
            local = isLocal;
            loop = isLoop;
            from = local ? transform.localPosition : transform.position;
            to = relative ? from + target : target;
            duration = time;
            elapsed = 0f;
            flying = true;
        }

        public void stopfly()
        {
            flying = false;
        }

        void Update()
        {
            if (!flying)
            {
                return;
            }
            elapsed += Time.deltaTime;
            float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
            Vector3 pos = Vector3.Lerp(from, to, t);
            if (local)
            {
                transform.localPosition = pos;
            }
            else
            {
                transform.position = pos;
            }
            if (t >= 1f)
            {
                if (loop)
                {
                    elapsed = 0f;
                }
                else
                {
                    flying = false;
                }
            }
        }
    }
}
