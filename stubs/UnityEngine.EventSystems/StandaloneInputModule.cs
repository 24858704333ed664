// Stand-in for UnityEngine.EventSystems.StandaloneInputModule (Unity UI): the mouse/touch input module of an EventSystem.
namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : PointerInputModule
    {
    }
}
