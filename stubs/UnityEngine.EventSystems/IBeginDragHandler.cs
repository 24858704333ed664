// Stand-in for UnityEngine.EventSystems.IBeginDragHandler (Unity UI).
namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }
}
