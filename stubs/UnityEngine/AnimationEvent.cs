// Stand-in for UnityEngine.AnimationEvent (Unity engine): a method of the animated object called at a time of its clip.
namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName;
        public float time;
    }
}
