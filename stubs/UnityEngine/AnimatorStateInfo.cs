// Stand-in for UnityEngine.AnimatorStateInfo (Unity engine).
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_NormalizedTime;
        public int shortNameHash => m_Hash;
        public float normalizedTime => m_NormalizedTime;
    }
}
