// Stand-in for UnityEngine.BoxCollider2D (Unity engine): a box of size (scaled by the transform's lossy scale).
namespace UnityEngine
{
    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }
}
