// Stand-in for UnityEngine.AnimatorUpdateMode (Unity engine).
namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, UnscaledTime }
}
