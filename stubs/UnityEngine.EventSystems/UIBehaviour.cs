// Stand-in for UnityEngine.EventSystems.UIBehaviour (Unity UI): the base of the UI components, with the messages subclasses override.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }
}
