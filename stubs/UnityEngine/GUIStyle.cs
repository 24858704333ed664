// Stand-in for UnityEngine.GUIStyle (Unity engine): holds its values.
namespace UnityEngine
{
    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
}
