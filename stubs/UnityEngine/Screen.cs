// Stand-in for UnityEngine.Screen (Unity engine): a plain 1920x1080 landscape screen.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
