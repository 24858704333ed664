// Stand-in for UnityEngine.Events.UnityAction (Unity engine): the listener delegate with no argument.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
