// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine): holds its clips.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
