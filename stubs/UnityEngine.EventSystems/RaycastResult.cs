// Stand-in for UnityEngine.EventSystems.RaycastResult (Unity UI): one object hit by a UI raycast.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public Vector2 screenPosition;
    }
}
