// Stand-in for UnityEngine.EventSystems.IPointerDownHandler (Unity UI).
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
