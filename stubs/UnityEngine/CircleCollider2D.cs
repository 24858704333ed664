// Stand-in for UnityEngine.CircleCollider2D (Unity engine): no physics.
namespace UnityEngine
{
    public sealed class CircleCollider2D : Collider2D { }
}
