// Stand-in for UnityEngine.EventSystems.BaseEventData (Unity UI): the data every UI event carries.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }
}
