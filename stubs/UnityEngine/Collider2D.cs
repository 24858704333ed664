// Stand-in for UnityEngine.Collider2D (Unity engine): a shape that Physics2D overlaps with the others each fixed step,
// where at least one side has a Rigidbody2D (on its object or a parent); holds isTrigger and offset. Only its shapes
// (box, circle) are components of their own.
namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        protected Collider2D() { Physics2D.s_Colliders.Add(this); }

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        // The body on its object or the nearest parent.
        internal Rigidbody2D Body()
        {
            for (Transform t = transform; t != null; t = t.m_Parent)
                if (t.m_GameObject.GetComponent<Rigidbody2D>() is Rigidbody2D body) return body;
            return null;
        }

        // Its centre in world space, from the transform's position and lossy scale (rotation is not taken in).
        internal Vector2 Center()
        {
            Vector3 p = transform.position, s = transform.lossyScale;
            return new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
        }
    }
}
