// Stand-in for UnityEngine.EventSystems.IPointerUpHandler (Unity UI).
namespace UnityEngine.EventSystems
{
    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
