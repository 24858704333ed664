// Stand-in for UnityEngine.Rigidbody2D (Unity engine): no physics; holds its values (forces add to velocity by mass).
namespace UnityEngine
{
    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public float mass { get; set; } = 1f;
        public bool useAutoMass { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float drag { get; set; }
        public Vector2 velocity { get; set; }

        public void AddForce(Vector2 force) { velocity += force / (mass > 0f ? mass : 1f) * Time.fixedDeltaTime; }
        public void AddTorque(float torque) { }
    }
}
