// Stand-in for Unity's 2D physics: circle, box and polygon colliders as shapes in the world; each frame the overlapping
// enabled colliders of which one is a trigger get OnTriggerEnter2D / Stay2D / Exit2D; LinecastAll tests the same shapes;
// Rigidbody2D holds its values and moves a dynamic body by its velocity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, nothing here resolves collisions or runs a fixed step. Each frame, bodies move
    /// once by their velocity with no gravity, and only trigger overlaps produce messages.
    /// </summary>
    public enum ForceMode2D { Force, Impulse }
    public enum CollisionDetectionMode2D { Discrete, Continuous }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezeAll = 7 }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        internal virtual List<Vector2> Polygon() { return null; }
        internal Vector2 World(Vector2 local) { return transform.TransformPoint(local + offset); }
        internal bool Live { get { return !destroyed && enabled && gameObject.activeInHierarchy && !gameObject.isAsset; } }

        internal virtual bool Contains(Vector2 p) { return Physics2D.Inside(p, Polygon()); }
        internal virtual bool Overlaps(Collider2D other)
        {
            if (other is CircleCollider2D c) return c.Overlaps(this);
            List<Vector2> a = Polygon(), b = other.Polygon();
            foreach (Vector2 p in a) if (Physics2D.Inside(p, b)) return true;
            foreach (Vector2 p in b) if (Physics2D.Inside(p, a)) return true;
            for (int i = 0; i < a.Count; i++)
                if (Physics2D.SegmentHitsPolygon(a[i], a[(i + 1) % a.Count], b)) return true;
            return false;
        }
        internal virtual bool HitBySegment(Vector2 s, Vector2 e) { return Physics2D.Inside(s, Polygon()) || Physics2D.SegmentHitsPolygon(s, e, Polygon()); }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        Vector2 Center { get { return World(Vector2.zero); } }
        float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        internal override bool Contains(Vector2 p) { return Vector2.Distance(p, Center) <= WorldRadius; }
        internal override bool Overlaps(Collider2D other)
        {
            if (other is CircleCollider2D c) return Vector2.Distance(Center, c.Center) <= WorldRadius + c.WorldRadius;
            List<Vector2> poly = other.Polygon();
            if (Physics2D.Inside(Center, poly)) return true;
            for (int i = 0; i < poly.Count; i++)
                if (Physics2D.SegmentDistance(Center, poly[i], poly[(i + 1) % poly.Count]) <= WorldRadius) return true;
            return false;
        }
        internal override bool HitBySegment(Vector2 s, Vector2 e) { return Physics2D.SegmentDistance(Center, s, e) <= WorldRadius; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override List<Vector2> Polygon()
        {
            float hx = size.x / 2f, hy = size.y / 2f;
            return new List<Vector2> { World(new Vector2(-hx, -hy)), World(new Vector2(hx, -hy)), World(new Vector2(hx, hy)), World(new Vector2(-hx, hy)) };
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0f, 0.5f) };
        internal override List<Vector2> Polygon() { var l = new List<Vector2>(); foreach (Vector2 p in points) l.Add(World(p)); return l; }
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic;
        public float drag, gravityScale = 1f, mass = 1f;
        public Vector2 velocity;
        public RigidbodyConstraints2D constraints;
        public CollisionDetectionMode2D collisionDetectionMode;
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            // Force mode scales by the current frame's Time.deltaTime, whereas Unity applies
            // forces over the fixed physics step.
            velocity += mode == ForceMode2D.Impulse ? force / mass : force * (Time.deltaTime / mass);
        }
        internal void Move()
        {
            // Unlike Unity, gravityScale and FreezeRotation are never applied. A body moves only
            // by its velocity, damped by drag: velocity 2 with drag 1 over a 0.5 s frame becomes 2
            // / (1 + 0.5) ≈ 1.33.
            if (isKinematic || destroyed || !gameObject.activeInHierarchy) return;
            velocity *= 1f / (1f + Time.deltaTime * drag);
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) velocity.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) velocity.y = 0f;
            transform.position += (Vector3)(velocity * Time.deltaTime);
        }
    }

    /// <summary>
    /// An empty joint which, unlike Unity's SliderJoint2D, constrains nothing.
    /// </summary>
    public class SliderJoint2D : Behaviour { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics2D
    {
        const int IgnoreRaycastLayer = 2;
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        static List<Collider2D> Colliders() { return Engine.FindAll<Collider2D>(false).FindAll(c => c.Live); }

        internal static void Clear() { touching.Clear(); }

        internal static void Step()
        {
            foreach (Rigidbody2D body in Engine.FindAll<Rigidbody2D>(false)) body.Move();
            List<Collider2D> all = Colliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    // Unity sends trigger messages only when one of the pair has a Rigidbody2D,
                    // but this stub sends them for any overlapping pair with a trigger. It never
                    // sends collision messages for two solid colliders.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.Overlaps(b)) now.Add((a, b));
                }
            foreach (var pair in new List<(Collider2D, Collider2D)>(touching))
                if (!now.Contains(pair))
                {
                    touching.Remove(pair);
                    Send(pair, "OnTriggerExit2D");
                }
            foreach (var pair in now)
            {
                if (!pair.Item1.Live || !pair.Item2.Live) continue;
                Send(pair, touching.Add(pair) ? "OnTriggerEnter2D" : "OnTriggerStay2D");
            }
        }

        static void Send((Collider2D a, Collider2D b) pair, string message)
        {
            if (pair.a.destroyed || pair.b.destroyed) return;
            Engine.SendToObject(pair.a.gameObject, message, pair.b);
            if (!pair.a.destroyed && !pair.b.destroyed) Engine.SendToObject(pair.b.gameObject, message, pair.a);
        }

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end)
        {
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders())
                if (c.gameObject.layer != IgnoreRaycastLayer && c.HitBySegment(start, end))
                    hits.Add(new RaycastHit2D { collider = c, point = c.transform.position, distance = Vector2.Distance(start, c.transform.position) });
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits.ToArray();
        }

        // The collider that the mouse messages go to: under the point, nearest to the camera (lowest z), the newest on a tie.
        internal static Collider2D TopmostAt(Vector2 point)
        {
            Collider2D best = null;
            foreach (Collider2D c in Colliders())
                if (c.gameObject.layer != IgnoreRaycastLayer && c.Contains(point) && (best == null || c.transform.position.z <= best.transform.position.z)) best = c;
            return best;
        }

        internal static bool Inside(Vector2 p, List<Vector2> poly)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            return inside;
        }

        internal static bool SegmentHitsPolygon(Vector2 s, Vector2 e, List<Vector2> poly)
        {
            for (int i = 0; i < poly.Count; i++) if (SegmentsCross(s, e, poly[i], poly[(i + 1) % poly.Count])) return true;
            return false;
        }

        static float Cross(Vector2 o, Vector2 a, Vector2 b) { return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x); }
        static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            float d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
            return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
        }

        internal static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len = Vector2.Dot(ab, ab);
            float t = len == 0f ? 0f : Mathf.Clamp01(Vector2.Dot(p - a, ab) / len);
            return Vector2.Distance(p, a + ab * t);
        }
    }
}
