// Stand-in for UnityEngine.EventSystems.BaseInputModule (Unity UI): the base of the input modules.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
    }
}
