// Stand-in for UnityEngine.Input (Unity engine): no keys, buttons or touches are pressed.
namespace UnityEngine
{
    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static Touch GetTouch(int index) => new Touch();
    }
}
