// Stand-in for UnityEngine.GUI (Unity engine): immediate-mode GUI draws nothing (OnGUI is never sent).
namespace UnityEngine
{
    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) { }
    }
}
