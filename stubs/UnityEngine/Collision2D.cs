// Stand-in for UnityEngine.Collision2D (Unity engine): what OnCollisionEnter2D is told of the contact — the other collider.
namespace UnityEngine
{
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }
}
