// Stand-in for UnityEngine's colliders and Physics2D queries (UnityEngine.PhysicsModule, Physics2DModule): 2D boxes are hit-tested against their GameObject's world transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class TerrainCollider : Collider { }

    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> s_All = new List<Collider2D>();

        public Vector2 offset;

        public Collider2D()
        {
            s_All.Add(this);
        }

        /// <summary>
        /// Only BoxCollider2D overrides this, so any other 2D collider shape never reports an
        /// overlap in this stub, while Unity tests each shape against the point.
        /// </summary>
        public virtual bool OverlapPoint(Vector2 point) { return false; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        // The box is projected onto the XY plane, as 2D physics sees it.
        public override bool OverlapPoint(Vector2 point)
        {
            var t = transform;
            Vector2 o = t.TransformPoint(offset);
            Vector2 ax = (Vector2)t.TransformPoint(offset + new Vector2(size.x * 0.5f, 0f)) - o;
            Vector2 ay = (Vector2)t.TransformPoint(offset + new Vector2(0f, size.y * 0.5f)) - o;
            float det = ax.x * ay.y - ax.y * ay.x;
            if (Math.Abs(det) < 1e-12f)
            {
                return false;
            }
            var d = point - o;
            float u = (d.x * ay.y - d.y * ay.x) / det;
            float v = (ax.x * d.y - ax.y * d.x) / det;
            return Math.Abs(u) <= 1f && Math.Abs(v) <= 1f;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static IEnumerable<Collider2D> Active(int layerMask)
        {
            Collider2D.s_All.RemoveAll(c => c == null);
            foreach (var c in Collider2D.s_All.ToArray())
            {
                if (c.isActiveAndEnabled && ((1 << c.gameObject.layer) & layerMask) != 0)
                {
                    yield return c;
                }
            }
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            foreach (var c in Active(layerMask))
            {
                if (c.OverlapPoint(point))
                {
                    return c;
                }
            }
            return null;
        }

        // Each 2D collider lies in the plane z = its transform's world z; hits come nearest first.
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            if (ray.direction.z == 0f)
            {
                return hits.ToArray();
            }
            foreach (var c in Active(layerMask))
            {
                float d = (c.transform.position.z - ray.origin.z) / ray.direction.z;
                var p = ray.GetPoint(d);
                if (d >= 0f && d <= distance && c.OverlapPoint(p))
                {
                    hits.Add(new RaycastHit2D { point = p, normal = -(Vector2)ray.direction, distance = d, collider = c });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = GetRayIntersectionAll(ray, distance, layerMask);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }
    }
}
