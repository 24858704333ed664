// Stand-in for UnityEngine.Rigidbody2D (Unity engine): a body that Physics2D moves each fixed step. A dynamic body takes
// gravity, its forces and drag into its velocity; dynamic and kinematic bodies move their transform by their velocity
// and angular velocity (degrees a second); static bodies stay; frozen axes don't move. The inertia is taken as the mass.
namespace UnityEngine
{
    public sealed class Rigidbody2D : Component
    {
        float m_Mass = 1f;
        Vector2 m_Force;
        float m_Torque;

        public Rigidbody2D() { Physics2D.s_Bodies.Add(this); }

        public RigidbodyType2D bodyType { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public bool simulated { get; set; } = true;
        public float mass { get => m_Mass; set => m_Mass = Mathf.Clamp(value, 0.0001f, 1000000f); }
        public bool useAutoMass { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float drag { get; set; }
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }

        public void AddForce(Vector2 force) { m_Force += force; }
        public void AddTorque(float torque) { m_Torque += torque; }

        internal bool Frozen(RigidbodyConstraints2D axis) => (constraints & axis) != 0;

        internal void Step(float dt)
        {
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                velocity = (velocity + (Physics2D.gravity * gravityScale + m_Force / m_Mass) * dt) / (1f + dt * drag);
                angularVelocity += m_Torque / m_Mass * Mathf.Rad2Deg * dt;
            }
            m_Force = Vector2.zero;
            m_Torque = 0f;
            if (bodyType == RigidbodyType2D.Static) return;
            velocity = new Vector2(Frozen(RigidbodyConstraints2D.FreezePositionX) ? 0f : velocity.x, Frozen(RigidbodyConstraints2D.FreezePositionY) ? 0f : velocity.y);
            if (Frozen(RigidbodyConstraints2D.FreezeRotation)) angularVelocity = 0f;
            transform.position += (Vector3)(velocity * dt);
            if (angularVelocity != 0f) transform.Rotate(0f, 0f, angularVelocity * dt);
        }
    }
}
