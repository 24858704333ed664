// Stand-in for UnityEngine.AudioClip (Unity engine): no audio data.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }
}
