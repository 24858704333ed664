// Stand-in for UnityEngine.Rendering.SplashScreen (Unity engine): there is no splash screen, so it is always finished.
namespace UnityEngine.Rendering
{
    public static class SplashScreen
    {
        public static bool isFinished => true;
    }
}
