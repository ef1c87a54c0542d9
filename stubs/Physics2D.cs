// Stand-in for the Unity engine's 2D physics (UnityEngine): box colliders, queries and contacts.
// There are no rigid bodies: nothing falls or bounces by itself; contacts are found in Engine.Step.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public abstract class Collider2D : Behaviour {
        public bool isTrigger;
        public Vector2 offset;
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = new Vector2(1, 1);
        /// <summary>
        /// Bounds are built only from the transform position, the offset and the size, so the
        /// transform's scale and rotation have no effect here, while a Unity box collider is scaled
        /// and rotated with its transform.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position + (Vector3)offset, size);
    }

    public class Collision2D {
        /// <summary>
        /// Only the other collider is set here, while Unity's Collision2D also carries the contact
        /// points, the relative velocity and the other rigid body.
        /// </summary>
        public Collider2D collider { get; internal set; }
    }

    public struct RaycastHit2D {
        public Vector2 point, normal;
        public float distance;
        public Collider2D collider;
        public Transform transform => collider ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider;
    }

    public static class Physics2D {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, 0, direction, distance, layerMask);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, radius, direction, distance, layerMask).FirstOrDefault();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) =>
            Colliders(layerMask).FirstOrDefault(c => (Closest(c.bounds, point) - point).magnitude <= radius);

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) =>
            Engine.ignored.Add(Engine.Pair(collider1, collider2));

        static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Engine.Active().Where(g => (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components).OfType<Collider2D>().Where(c => c.enabled);

        static Vector2 Closest(Bounds b, Vector2 p) =>
            new Vector2(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y));

        // Sweeps a circle (a ray when radius is 0) and returns the hits nearest first.
        static RaycastHit2D[] Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) {
            Vector2 d = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask)) {
                Bounds b = c.bounds;
                Vector2 min = b.min, max = b.max;
                Vector2 nearest = Closest(b, origin);
                if ((nearest - origin).magnitude <= radius) {
                    hits.Add(new RaycastHit2D { collider = c, point = nearest, normal = -d });
                    continue;
                }
                float t = Mathf.Min(Slab(origin, d, min - new Vector2(radius, 0), max + new Vector2(radius, 0)),
                                    Slab(origin, d, min - new Vector2(0, radius), max + new Vector2(0, radius)));
                if (radius > 0)
                    foreach (Vector2 corner in new[] { min, max, new Vector2(min.x, max.y), new Vector2(max.x, min.y) })
                        t = Mathf.Min(t, Circle(origin - corner, d, radius));
                if (t > distance || t == Mathf.Infinity) continue;
                Vector2 centre = origin + d * t, point = Closest(b, centre), normal = (centre - point).normalized;
                if (radius == 0)
                    normal = Mathf.Min(centre.x - min.x, max.x - centre.x) < Mathf.Min(centre.y - min.y, max.y - centre.y)
                        ? new Vector2(-Mathf.Sign(d.x), 0) : new Vector2(0, -Mathf.Sign(d.y));
                hits.Add(new RaycastHit2D { collider = c, point = point, normal = normal, distance = t });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static float Slab(Vector2 o, Vector2 d, Vector2 min, Vector2 max) {
            float near = 0, far = Mathf.Infinity;
            for (int axis = 0; axis < 2; axis++) {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? min.x : min.y, hi = axis == 0 ? max.x : max.y;
                if (Mathf.Abs(da) < 1e-9f) {
                    if (oa < lo || oa > hi) return Mathf.Infinity;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            return near <= far ? near : Mathf.Infinity;
        }

        static float Circle(Vector2 m, Vector2 d, float r) {
            float b = Vector2.Dot(m, d), disc = b * b - (Vector2.Dot(m, m) - r * r);
            float t = -b - Mathf.Sqrt(disc);
            return disc < 0 || t < 0 ? Mathf.Infinity : t;
        }
    }
}
