// Stand-in for UnityEngine.Collider2D (Unity engine): no physics; holds isTrigger.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
    }
}
