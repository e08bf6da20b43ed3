// Stand-in for UnityEngine's physics and navigation: every live BoxCollider is an axis-aligned box
// (position plus centre, size times scale), and the NavMesh is the walkable boxes that the host's part
// registers with NavMesh.AddArea. Layer masks are accepted and ignored.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public abstract class Collider : Component
    {
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// This stub ignores rotation and parent scale, using only position and localScale, unlike
        /// Unity, whose bounds enclose the rotated collider in world space.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                var scale = transform.localScale;
                return new Bounds(transform.position + new Vector3(center.x * scale.x, center.y * scale.y, center.z * scale.z),
                    new Vector3(size.x * scale.x, size.y * scale.y, size.z * scale.z));
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>
        /// This stub ignores layerMask, unlike Unity, which skips colliders on layers outside the
        /// mask.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            foreach (var collider in Colliders(queryTriggerInteraction))
            {
                if (Cast(collider, origin, direction.normalized, maxDistance, out var hit))
                {
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            var found = false;
            foreach (var hit in RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction))
            {
                if (!found || hit.distance < hitInfo.distance)
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// This stub ignores orientation and layerMask and compares axis-aligned bounds, unlike
        /// Unity, which rotates the query box, filters by layer and tests each collider's own
        /// shape.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            var found = new List<Collider>();
            foreach (var collider in Colliders(queryTriggerInteraction))
            {
                var b = collider.bounds;
                if (Math.Abs(b.center.x - center.x) <= b.size.x * .5f + halfExtents.x &&
                    Math.Abs(b.center.y - center.y) <= b.size.y * .5f + halfExtents.y &&
                    Math.Abs(b.center.z - center.z) <= b.size.z * .5f + halfExtents.z)
                {
                    found.Add(collider);
                }
            }
            return found.ToArray();
        }

        private static IEnumerable<Collider> Colliders(QueryTriggerInteraction query) =>
            Array.FindAll(Object.FindObjectsOfType<Collider>(), c => query != QueryTriggerInteraction.Ignore || !c.isTrigger);

        /// <summary>Slab test: the ray enters the box at the largest near distance of the three axes; a
        /// ray that starts inside the box does not hit it.</summary>
        private static bool Cast(Collider collider, Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var b = collider.bounds;
            var near = float.NegativeInfinity;
            var far = float.PositiveInfinity;
            var normal = Vector3.zero;
            for (var axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(direction[axis]) < 1e-8f)
                {
                    if (origin[axis] < b.min[axis] || origin[axis] > b.max[axis])
                    {
                        return false;
                    }
                    continue;
                }
                var t1 = (b.min[axis] - origin[axis]) / direction[axis];
                var t2 = (b.max[axis] - origin[axis]) / direction[axis];
                if (Math.Min(t1, t2) > near)
                {
                    near = Math.Min(t1, t2);
                    normal = axis == 0 ? new Vector3(-Math.Sign(direction.x), 0f, 0f)
                        : axis == 1 ? new Vector3(0f, -Math.Sign(direction.y), 0f)
                        : new Vector3(0f, 0f, -Math.Sign(direction.z));
                }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || near < 0f || near > maxDistance)
            {
                return false;
            }
            hit = new RaycastHit { point = origin + direction * near, normal = normal, distance = near, collider = collider };
            return true;
        }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        internal static readonly List<Bounds> Areas = new();

        /// <summary>Stand-in only: registers a walkable area (a floor's top face) until the next scene load.</summary>
        public static void AddArea(Bounds walkable) => Areas.Add(walkable);

        /// <summary>The nearest point on a registered area within maxDistance of the source.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // This stub ignores areaMask, unlike Unity, which samples only the areas in the mask.
            hit = default;
            foreach (var area in Areas)
            {
                var point = area.ClosestPoint(sourcePosition);
                var distance = Vector3.Distance(point, sourcePosition);
                if (distance <= maxDistance && (!hit.hit || distance < hit.distance))
                {
                    hit = new NavMeshHit { position = point, distance = distance, hit = true };
                }
            }
            return hit.hit;
        }
    }
}
