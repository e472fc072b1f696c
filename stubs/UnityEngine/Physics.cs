// Stands in for the engine: colliders and the sphere queries, computed from their shapes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        /// <summary>
        /// The point of the collider nearest to p (p itself when inside).
        /// </summary>
        public abstract Vector3 ClosestPoint(Vector3 p);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 s = transform.lossyScale, c = transform.position, d = p - c;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return d.magnitude <= r ? p : c + d * (r / d.magnitude);
        }
    }

    /// <summary>
    /// Axis-aligned: world centre = transform.position + center, extents = size * lossyScale / 2.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The box in world space.
        /// </summary>
        public Bounds bounds => new Bounds { center = transform.position + center, size = Vector3.Scale(size, transform.lossyScale) };

        public override Vector3 ClosestPoint(Vector3 p)
        {
            Bounds b = bounds;
            Vector3 c = b.center, e = b.size / 2;
            float Axis(float v, float m, float x) => Mathf.Clamp(v, m - Mathf.Abs(x), m + Mathf.Abs(x));
            return new Vector3(Axis(p.x, c.x, e.x), Axis(p.y, c.y, e.y), Axis(p.z, c.z, e.z));
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Collider collider;

        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1;

        static IEnumerable<Collider> Colliders(int layerMask) => EngineLoop.Live<Collider>(g => ((1 << g.layer) & layerMask) != 0);

        public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask);

        /// <summary>
        /// The nearest hit; colliders the sphere already overlaps at the origin are not hit.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = Cast(origin, radius, direction, maxDistance, layerMask, false).FirstOrDefault();
            return hitInfo.collider != null;
        }

        /// <summary>
        /// Every hit, nearest first; colliders overlapped at the origin come first, with point zero
        /// and normal against the direction, as the engine reports them.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Cast(origin, radius, direction, maxDistance, layerMask, true);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
        {
            Collider[] found = Colliders(layerMask).Where(c => Gap(c, position, radius) <= 0).ToArray();
            int count = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, count);
            return count;
        }

        static RaycastHit[] Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, bool startOverlaps)
        {
            Vector3 dir = direction.normalized;
            List<(float, RaycastHit)> hits = new List<(float, RaycastHit)>();
            foreach (Collider c in Colliders(layerMask))
            {
                if (Gap(c, origin, radius) <= 0)
                {
                    if (startOverlaps)
                    {
                        hits.Add((0, new RaycastHit { normal = -dir, collider = c }));
                    }
                }
                else if (Sweep(c, origin, radius, dir, maxDistance, out RaycastHit hit, out float t))
                {
                    hits.Add((t, hit));
                }
            }
            return hits.OrderBy(h => h.Item1).Select(h => h.Item2).ToArray();
        }

        static float Gap(Collider c, Vector3 p, float radius) => Vector3.Distance(c.ClosestPoint(p), p) - radius;

        /// <summary>
        /// Sphere tracing: the gap to a convex collider shrinks by at most the distance moved, so
        /// stepping by the gap never passes the first touch.
        /// </summary>
        static bool Sweep(Collider c, Vector3 origin, float radius, Vector3 dir, float max, out RaycastHit hit, out float t)
        {
            hit = default;
            t = 0;
            float gap = Gap(c, origin, radius);
            for (int i = 0; i < 200 && gap > 1e-5f; i++)
            {
                t += gap;
                if (t > max)
                {
                    return false;
                }
                gap = Gap(c, origin + dir * t, radius);
            }
            if (gap > 1e-5f)
            {
                return false;
            }
            Vector3 p = origin + dir * t, q = c.ClosestPoint(p), n = p - q;
            if (n.sqrMagnitude < 1e-8f)
            {
                p -= dir * 1e-3f;
                n = p - c.ClosestPoint(p);
            }
            hit = new RaycastHit { point = q, normal = n / n.magnitude, collider = c };
            return true;
        }
    }
}
