// Stand-in for UnityEngine.Input (Unity engine): no keys or touches are pressed; the left mouse button goes down when the
// host presses it (StandIn.Engine.PressMouse), for one frame.
namespace UnityEngine
{
    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => button == 0 && StandIn.Engine.s_MouseDownFrame == Time.frameCount;
        public static Touch GetTouch(int index) => new Touch();
        public static int touchCount => 0;
        public static Vector3 mousePosition => Vector3.zero;
    }
}
