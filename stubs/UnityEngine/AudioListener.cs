// Stand-in for UnityEngine.AudioListener (Unity engine): nothing is heard.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour { }
}
