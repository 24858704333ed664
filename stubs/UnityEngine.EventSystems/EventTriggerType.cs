// Stand-in for UnityEngine.EventSystems.EventTriggerType (Unity UI): the events an EventTrigger entry listens for.
namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerDown = 2,
        PointerUp = 3,
        Drag = 5,
        Select = 9,
        BeginDrag = 13,
        EndDrag = 14,
    }
}
