// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): loads the scenes the host registered (StandIn.Engine.RegisterScene) at the next frame.
using StandIn;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static int sceneCountInBuildSettings => Engine.s_SceneRegistry.Count;

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestLoad(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.RequestLoad(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.RequestLoad(sceneName, mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Engine.RequestUnload(GetSceneByName(sceneName).m_Data);
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Engine.RequestUnload(scene.m_Data);

        public static Scene GetSceneByName(string name)
        {
            // Only the plain name matches here, whereas Unity also accepts the scene's path.
            foreach (SceneData s in Engine.s_Scenes)
                if (s.name == name) return new Scene(s);
            return default;
        }

        public static Scene GetActiveScene() => new Scene(Engine.s_Active);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || !Engine.s_Scenes.Contains(scene.m_Data)) return false;
            Engine.s_Active = scene.m_Data;
            return true;
        }
    }
}
