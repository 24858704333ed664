// Stand-in for UnityEngine.Touch (Unity engine).
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
    }
}
