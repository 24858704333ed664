// Stand-in for UnityEngine.GUIStyleState (Unity engine).
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }
}
