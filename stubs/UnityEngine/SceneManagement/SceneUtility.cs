// Stand-in for UnityEngine.SceneManagement.SceneUtility (Unity engine): build paths of the registered scenes.
namespace UnityEngine.SceneManagement
{
    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            var reg = StandIn.Engine.s_SceneRegistry;
            return buildIndex >= 0 && buildIndex < reg.Count ? "Assets/Scenes/" + reg[buildIndex].Key + ".unity" : "";
        }
    }
}
