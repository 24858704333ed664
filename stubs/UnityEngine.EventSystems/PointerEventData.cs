// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity UI): a touch or mouse event; the host's part fills it.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Camera enterEventCamera { get; set; }
        public GameObject pointerDrag { get; set; }
        public bool dragging { get; set; }
    }
}
