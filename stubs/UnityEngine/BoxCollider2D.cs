// Stand-in for UnityEngine.BoxCollider2D (Unity engine): no physics.
namespace UnityEngine
{
    public sealed class BoxCollider2D : Collider2D { }
}
