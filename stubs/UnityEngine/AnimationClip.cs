// Stand-in for UnityEngine.AnimationClip (Unity engine): holds its length; nothing plays.
namespace UnityEngine
{
    public sealed class AnimationClip : Motion
    {
        public float length { get; set; }
    }
}
