// Stand-in for UnityEngine.EventSystems.IPointerClickHandler (Unity UI).
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
