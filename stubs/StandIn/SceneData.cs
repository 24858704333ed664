// Part of the engine stand-in: the state of one scene (UnityEngine.SceneManagement.Scene is a handle to it).
namespace StandIn
{
    internal sealed class SceneData
    {
        public string name;
        public int buildIndex;
        public int handle;
        public bool isLoaded;
    }
}
