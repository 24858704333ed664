// Stand-in for UnityEngine.EventSystems.IDragHandler (Unity UI).
namespace UnityEngine.EventSystems
{
    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
