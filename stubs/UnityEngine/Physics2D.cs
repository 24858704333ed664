// Stand-in for UnityEngine.Physics2D (Unity engine): its gravity, and the fixed step the frame loop runs after
// FixedUpdate. Simulated bodies move; overlapping enabled colliders (one side with a body) are found; a dynamic body is
// put back out of what it hit, its velocity into the contact zeroed (two dynamic bodies share the way out by mass);
// a pair that starts or stops overlapping sends OnTriggerEnter2D/OnTriggerExit2D (either collider is a trigger) or
// OnCollisionEnter2D (neither is) to the behaviours on both objects (and on a body's object above a collider), as
// Unity sends them: disabled behaviours too. A collider that is disabled, deactivated or destroyed ends its overlaps.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        internal static readonly List<Rigidbody2D> s_Bodies = new List<Rigidbody2D>();
        internal static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        static List<(Collider2D a, Collider2D b, bool trigger)> s_Contacts = new List<(Collider2D, Collider2D, bool)>();
        const int Iterations = 4;
        const float Skin = 0.0001f;   // of the two shapes' extents: touching still counts as overlapping

        internal static void Reset()
        {
            gravity = new Vector2(0f, -9.81f);
            s_Bodies.Clear();
            s_Colliders.Clear();
            s_Contacts.Clear();
        }

        static bool InScene(Component c) => !c.m_Destroyed && c.gameObject.activeInHierarchy && !c.gameObject.IsAsset;
        static RigidbodyType2D Kind(Rigidbody2D body) => body == null ? RigidbodyType2D.Static : body.bodyType;
        static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;

        internal static void Simulate(float dt)
        {
            s_Bodies.RemoveAll(b => b.m_Destroyed);
            foreach (Rigidbody2D body in s_Bodies.ToArray())
                if (InScene(body) && body.simulated) body.Step(dt);

            s_Colliders.RemoveAll(c => c.m_Destroyed);
            var shapes = new List<(Collider2D c, Rigidbody2D body)>();
            foreach (Collider2D c in s_Colliders)
            {
                if (!c.m_Enabled || !InScene(c)) continue;
                Rigidbody2D body = c.Body();
                if (body == null || body.simulated) shapes.Add((c, body));
            }
            var pairs = new List<(int a, int b, bool trigger)>();
            for (int i = 0; i < shapes.Count; i++)
                for (int j = i + 1; j < shapes.Count; j++)
                {
                    RigidbodyType2D ka = Kind(shapes[i].body), kb = Kind(shapes[j].body);
                    bool trigger = shapes[i].c.isTrigger || shapes[j].c.isTrigger;
                    if ((shapes[i].body != null && shapes[i].body == shapes[j].body) || (ka == RigidbodyType2D.Static && kb == RigidbodyType2D.Static)) continue;
                    if (trigger || ka == RigidbodyType2D.Dynamic || kb == RigidbodyType2D.Dynamic) pairs.Add((i, j, trigger));
                }

            for (int it = 0; it < Iterations; it++)
                foreach (var p in pairs)
                {
                    if (p.trigger) continue;
                    Rigidbody2D a = shapes[p.a].body, b = shapes[p.b].body;
                    float depth = Overlap(shapes[p.a].c, shapes[p.b].c, out Vector2 normal);
                    if (depth <= 0f) continue;
                    float wa = Kind(a) == RigidbodyType2D.Dynamic ? 1f / a.mass : 0f, wb = Kind(b) == RigidbodyType2D.Dynamic ? 1f / b.mass : 0f;
                    Separate(a, normal, depth * wa / (wa + wb));
                    Separate(b, normal * -1f, depth * wb / (wa + wb));
                }

            var now = new List<(Collider2D a, Collider2D b, bool trigger)>();
            foreach (var p in pairs)
            {
                Collider2D a = shapes[p.a].c, b = shapes[p.b].c;
                if (Overlap(a, b, out _) > -Skin * (Extent(a) + Extent(b))) now.Add((a, b, p.trigger));
            }
            List<(Collider2D a, Collider2D b, bool trigger)> before = s_Contacts;
            s_Contacts = now;
            foreach (var c in now)
                if (!before.Exists(o => Same(o, c)))
                {
                    if (c.trigger)
                    {
                        Send(c.a, "OnTriggerEnter2D", c.b);
                        Send(c.b, "OnTriggerEnter2D", c.a);
                    }
                    else
                    {
                        Send(c.a, "OnCollisionEnter2D", new Collision2D { collider = c.b });
                        Send(c.b, "OnCollisionEnter2D", new Collision2D { collider = c.a });
                    }
                }
            foreach (var c in before)
                if (c.trigger && !now.Exists(o => Same(o, c)))
                {
                    Send(c.a, "OnTriggerExit2D", c.b);
                    Send(c.b, "OnTriggerExit2D", c.a);
                }
        }

        static bool Same((Collider2D a, Collider2D b, bool) x, (Collider2D a, Collider2D b, bool) y)
            => ReferenceEquals(x.a, y.a) && ReferenceEquals(x.b, y.b) || ReferenceEquals(x.a, y.b) && ReferenceEquals(x.b, y.a);

        // A dynamic body moves by distance along normal (its frozen axes stay) and loses its velocity into the contact.
        static void Separate(Rigidbody2D body, Vector2 normal, float distance)
        {
            if (Kind(body) != RigidbodyType2D.Dynamic) return;
            Vector2 move = normal * distance, v = body.velocity;
            float into = Dot(v, normal);
            if (into < 0f) v -= normal * into;
            bool fx = body.Frozen(RigidbodyConstraints2D.FreezePositionX), fy = body.Frozen(RigidbodyConstraints2D.FreezePositionY);
            body.transform.position += new Vector3(fx ? 0f : move.x, fy ? 0f : move.y, 0f);
            body.velocity = new Vector2(fx ? 0f : v.x, fy ? 0f : v.y);
        }

        // To the behaviours on the collider's object and on its body's object (those still in the scene).
        static void Send(Collider2D to, string message, object arg)
        {
            var targets = new List<GameObject> { to.gameObject };
            if (!to.m_Destroyed && to.Body() is Rigidbody2D body && body.gameObject != to.gameObject) targets.Add(body.gameObject);
            foreach (GameObject go in targets)
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Messages.Send(mb, message, arg, true);
            }
        }

        static Vector2 Half(BoxCollider2D box)
        {
            Vector3 s = box.transform.lossyScale;
            return new Vector2(box.size.x * Mathf.Abs(s.x), box.size.y * Mathf.Abs(s.y)) * 0.5f;
        }

        static float Radius(CircleCollider2D circle)
        {
            Vector3 s = circle.transform.lossyScale;
            return circle.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }

        static float Extent(Collider2D c) => c is CircleCollider2D circle ? Radius(circle) : Mathf.Max(Half((BoxCollider2D)c).x, Half((BoxCollider2D)c).y);

        // How deep a and b overlap (negative: how far apart), and the normal from b towards a.
        static float Overlap(Collider2D a, Collider2D b, out Vector2 normal)
        {
            if (a is BoxCollider2D && b is CircleCollider2D)
            {
                float depth = Overlap(b, a, out normal);
                normal *= -1f;
                return depth;
            }
            Vector2 delta = a.Center() - b.Center();
            if (a is CircleCollider2D ca && b is CircleCollider2D cb)
            {
                float distance = delta.magnitude;
                normal = distance > 0f ? delta / distance : new Vector2(0f, 1f);
                return Radius(ca) + Radius(cb) - distance;
            }
            Vector2 hb = Half((BoxCollider2D)b);
            if (a is CircleCollider2D circle)
            {
                Vector2 outside = delta - new Vector2(Mathf.Clamp(delta.x, -hb.x, hb.x), Mathf.Clamp(delta.y, -hb.y, hb.y));
                float distance = outside.magnitude;
                if (distance > 0f)
                {
                    normal = outside / distance;
                    return Radius(circle) - distance;
                }
                return Boxes(delta, new Vector2(Radius(circle), Radius(circle)), hb, out normal);
            }
            return Boxes(delta, Half((BoxCollider2D)a), hb, out normal);
        }

        static float Boxes(Vector2 delta, Vector2 ha, Vector2 hb, out Vector2 normal)
        {
            float ox = ha.x + hb.x - Mathf.Abs(delta.x), oy = ha.y + hb.y - Mathf.Abs(delta.y);
            normal = ox < oy ? new Vector2(delta.x < 0f ? -1f : 1f, 0f) : new Vector2(0f, delta.y < 0f ? -1f : 1f);
            return Mathf.Min(ox, oy);
        }
    }
}
