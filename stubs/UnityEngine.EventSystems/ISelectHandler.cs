// Stand-in for UnityEngine.EventSystems.ISelectHandler (Unity UI).
namespace UnityEngine.EventSystems
{
    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }
}
