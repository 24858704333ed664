// Stand-in for UnityEngine.WaitForSecondsRealtime (Unity engine): waits in unscaled frame-loop time (Time.unscaledTime).
namespace UnityEngine
{
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                // Unity counts from Time.realtimeSinceStartup here, not Time.unscaledTime.
                if (m_WaitUntil < 0f) m_WaitUntil = Time.unscaledTime + waitTime;
                if (Time.unscaledTime < m_WaitUntil) return true;
                m_WaitUntil = -1f;
                return false;
            }
        }

        public override void Reset() { m_WaitUntil = -1f; }
    }
}
