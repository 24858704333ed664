// Stand-in for UnityEngine.AnimationCurve (Unity engine): a straight line between two keys, held at its ends.
namespace UnityEngine
{
    public class AnimationCurve
    {
        float m_TimeStart, m_ValueStart, m_TimeEnd, m_ValueEnd;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve { m_TimeStart = timeStart, m_ValueStart = valueStart, m_TimeEnd = timeEnd, m_ValueEnd = valueEnd };

        public float Evaluate(float time)
            => m_TimeEnd <= m_TimeStart ? m_ValueEnd : Mathf.Lerp(m_ValueStart, m_ValueEnd, (time - m_TimeStart) / (m_TimeEnd - m_TimeStart));
    }
}
