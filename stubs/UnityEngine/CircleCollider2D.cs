// Stand-in for UnityEngine.CircleCollider2D (Unity engine): a circle of radius (scaled by the larger of the transform's
// lossy scale x and y).
namespace UnityEngine
{
    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }
}
