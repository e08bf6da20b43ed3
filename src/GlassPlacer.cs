/*
 * Chooses floor spots for glass patches. CollectCandidates gathers rough points beside each path
 * point, between path points up to 4 m apart and at six random spots per room volume, then drops
 * duplicates at centimetre resolution. Place orders and shuffles those candidates with the
 * caller's random generator and accepts them one by one through TryValidate. TryValidate casts
 * down to the real floor and checks slope, navmesh, nearby objects, extraction and truck
 * clearance, spacing and walkable ground to one side. Scene components are sorted by quantized
 * position before any random draw, so one seed over one scene gives one result.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AI;

namespace SharpGlass
{
    internal readonly struct Candidate
    {
        public readonly Vector3 Position;
        public readonly Vector3 Right;
        public readonly bool Doorway;

        public Candidate(Vector3 position, Vector3 right, bool doorway)
        {
            Position = position;
            // An axis whose squared length is not above 0.001 falls back to world right, so
            // HasSafeSide always gets a unit direction.
            Right = right.sqrMagnitude > .001f ? right.normalized : Vector3.right;
            Doorway = doorway;
        }
    }

    /// <summary>
    /// Yaw is in degrees about the surface normal; TryValidate draws a radius from 0.75 to 1.25, a
    /// variant from 0 to 2 and a yaw from 0 to 360.
    /// </summary>
    internal readonly struct Placement
    {
        public readonly Vector3 Position;
        public readonly Vector3 Normal;
        public readonly float Radius;
        public readonly int Variant;
        public readonly float Yaw;

        public Placement(Vector3 position, Vector3 normal, float radius, int variant, float yaw)
        {
            Position = position;
            Normal = normal;
            Radius = radius;
            Variant = variant;
            Yaw = yaw;
        }
    }

    internal static class GlassPlacer
    {
        public static List<Candidate> CollectCandidates(System.Random rng)
        {
            List<Candidate> candidates = new List<Candidate>();
            List<Component> pathPoints = GlassReflection.GetPathPoints();
            // Sorting by quantized position and then orientation makes the order independent of
            // how the scene returns the components, so each random draw goes to the same point on
            // every run.
            pathPoints.Sort(CompareComponent);

            // Prefer path points and branch doorways. Near extraction/truck areas is excluded later.
            List<Vector3> extractions = GlassReflection.GetExtractionPositions();
            foreach (Component pathPoint in pathPoints)
            {
                Vector3 position = pathPoint.transform.position;
                // A point within a fixed 3 m of an extraction is skipped. The configurable
                // clearance is checked separately in TryValidate.
                bool nearExtraction = false;
                foreach (Vector3 extraction in extractions)
                {
                    if (Vector3.Distance(extraction, position) < 3f)
                    {
                        nearExtraction = true;
                        break;
                    }
                }

                if (nearExtraction)
                {
                    continue;
                }

                Vector3 right = pathPoint.transform.right;
                // Adds two candidates per point, one on each side along its right axis, each
                // offset by its own 0.7 to 1.8 m draw.
                candidates.Add(
                    new Candidate(position + right * NextFloat(rng, .7f, 1.8f), right, false));
                candidates.Add(
                    new Candidate(position - right * NextFloat(rng, .7f, 1.8f), right, false));
            }

            // Every pair of path points closer than 4 m in 3D adds its midpoint, flagged as a
            // doorway; this pair loop grows quadratically with the number of path points.
            for (int i = 0; i < pathPoints.Count; i++)
            {
                for (int other = i + 1; other < pathPoints.Count; other++)
                {
                    Vector3 a = pathPoints[i].transform.position;
                    Vector3 b = pathPoints[other].transform.position;
                    if (Vector3.Distance(a, b) > 4f)
                    {
                        continue;
                    }

                    Vector3 middle = (a + b) * .5f;
                    candidates.Add(new Candidate(middle, pathPoints[i].transform.right, true));
                }
            }

            List<Component> rooms = GlassReflection.FindComponents("RoomVolume");
            rooms.Sort(CompareComponent);
            foreach (Component room in rooms)
            {
                Bounds bounds = GetRoomBounds(room);
                for (int sample = 0; sample < 6; sample++)
                {
                    float x = NextFloat(rng, bounds.min.x, bounds.max.x);
                    float z = NextFloat(rng, bounds.min.z, bounds.max.z);
                    // Samples sit 0.2 m above the bottom of the room bounds; TryValidate later
                    // casts downward from 1.5 m above that point.
                    float y = bounds.min.y + .2f;
                    candidates.Add(new Candidate(new Vector3(x, y, z), room.transform.right, false));
                }
            }

            return Deduplicate(candidates);
        }

        static Bounds GetRoomBounds(Component room)
        {
            // Includes inactive child colliders; a room with no colliders gets an 8 by 3 by 8 box
            // around its transform.
            Collider[] colliders = room.GetComponentsInChildren<Collider>(true);
            if (colliders.Length == 0)
            {
                return new Bounds(room.transform.position, new Vector3(8f, 3f, 8f));
            }

            Bounds bounds = colliders[0].bounds;
            for (int i = 1; i < colliders.Length; i++)
            {
                bounds.Encapsulate(colliders[i].bounds);
            }

            return bounds;
        }

        static List<Candidate> Deduplicate(List<Candidate> candidates)
        {
            List<Candidate> result = new List<Candidate>(candidates.Count);
            HashSet<string> seen = new HashSet<string>();
            foreach (Candidate candidate in candidates)
            {
                // Rounds each axis to whole centimetres, e.g. (1.234, 0, 2.0) becomes "123,0,200";
                // only the first candidate with a given key survives.
                string key = $"{Mathf.RoundToInt(candidate.Position.x * 100f)}," +
                             $"{Mathf.RoundToInt(candidate.Position.y * 100f)}," +
                             $"{Mathf.RoundToInt(candidate.Position.z * 100f)}";
                if (seen.Add(key))
                {
                    result.Add(candidate);
                }
            }

            return result;
        }

        public static List<Placement> Place(List<Candidate> candidates, System.Random rng)
        {
            // Sorting before the shuffle makes the shuffled order depend only on the candidate set
            // and the random generator, not on the order in which collection produced the
            // candidates.
            candidates.Sort((a, b) => CompareQuantized(a.Position, b.Position));
            Shuffle(candidates, rng);

            int roomCount = GlassReflection.FindComponents("RoomVolume").Count;
            // The target grows with half the room count and is clamped between 6 and MaxPatches,
            // e.g. 8 per level and 6 rooms gives 8 + 3 = 11 if MaxPatches allows it.
            int limit = Mathf.Clamp(
                GlassConfig.PatchesPerLevel.Value + Mathf.RoundToInt(roomCount * .5f),
                6,
                GlassConfig.MaxPatches.Value);
            List<Vector3> extractions = GlassReflection.GetExtractionPositions();
            Vector3? truck = GlassReflection.GetTruckPosition();
            List<Placement> placements = new List<Placement>();

            foreach (Candidate candidate in candidates)
            {
                if (placements.Count >= limit)
                {
                    break;
                }

                if (TryValidate(candidate, placements, extractions, truck, rng, false, out Placement placement))
                {
                    placements.Add(placement);
                }
            }

            // If the strict pass found fewer than 6 spots, or fewer than the limit when that is
            // lower, a second pass over the same candidates allows tighter spacing. Spots accepted
            // in the first pass fail again here because they sit at zero distance from a
            // placement, provided the spacing is positive.
            if (placements.Count < Mathf.Min(6, limit))
            {
                foreach (Candidate candidate in candidates)
                {
                    if (placements.Count >= limit)
                    {
                        break;
                    }

                    if (TryValidate(candidate, placements, extractions, truck, rng, true,
                            out Placement placement))
                    {
                        placements.Add(placement);
                    }
                }
            }

            return placements;
        }

        static bool TryValidate(Candidate candidate, List<Placement> placed, List<Vector3> extractions,
            Vector3? truck, System.Random rng, bool relaxed, out Placement placement)
        {
            placement = default;

            // The cast starts 1.5 m above the candidate and reaches 3 m down, so the floor must
            // lie within 1.5 m below the candidate.
            if (!TryGetFloorHit(candidate.Position + Vector3.up * 1.5f, out RaycastHit hit))
            {
                return false;
            }

            if (HasBlockingComponent(hit.collider))
            {
                return false;
            }

            // Compares the normal's vertical part with the cosine of the limit, e.g. 30 degrees
            // gives about 0.866, so any steeper surface fails.
            if (hit.normal.y < Mathf.Cos(GlassConfig.MaxFloorSlope.Value * Mathf.Deg2Rad))
            {
                return false;
            }

            // The floor point must be within 1 m of the navmesh, and no more than 0.30 m above or
            // below the navmesh point found.
            if (!NavMesh.SamplePosition(hit.point, out NavMeshHit navHit, 1f, NavMesh.AllAreas))
            {
                return false;
            }

            if (Mathf.Abs(navHit.position.y - hit.point.y) > .30f)
            {
                return false;
            }

            // The box spans 1.6 m by 1.6 m horizontally and runs from 0.1 m below to 0.3 m above
            // the hit point. The floor collider itself, players and colliders whose type name
            // contains Player or Glass are ignored, and any other collider under a blocking type
            // rejects the spot.
            Collider[] overlaps = Physics.OverlapBox(hit.point + Vector3.up * .10f,
                new Vector3(.8f, .2f, .8f), Quaternion.identity, ~0, QueryTriggerInteraction.Ignore);
            Type playerType = GlassReflection.FindType("PlayerAvatar");
            foreach (Collider collider in overlaps)
            {
                if (collider == hit.collider)
                {
                    continue;
                }

                if (playerType != null && collider.GetComponentInParent(playerType) != null)
                {
                    continue;
                }

                string typeName = collider.GetType().Name;
                if (typeName.Contains("Player") || typeName.Contains("Glass"))
                {
                    continue;
                }

                if (HasBlockingComponent(collider))
                {
                    return false;
                }
            }

            foreach (Vector3 extraction in extractions)
            {
                if (Vector3.Distance(extraction, hit.point) < GlassConfig.ExtractionClearance.Value)
                {
                    return false;
                }
            }

            if (truck.HasValue && Vector3.Distance(truck.Value, hit.point) < GlassConfig.TruckClearance.Value)
            {
                return false;
            }

            // The relaxed pass never uses more than 1.4 m of spacing, and it keeps the configured
            // value when that is already smaller.
            float spacing = relaxed
                ? Mathf.Min(1.4f, GlassConfig.MinPatchSpacing.Value)
                : GlassConfig.MinPatchSpacing.Value;
            foreach (Placement existing in placed)
            {
                if (Vector3.Distance(existing.Position, hit.point) < spacing)
                {
                    return false;
                }
            }

            // At least one side of the patch must have walkable ground next to it.
            if (!HasSafeSide(hit.point, candidate.Right))
            {
                return false;
            }

            // Random draws happen only on success, in the order radius, variant, yaw. The 5 mm
            // lift puts the disc just above the hit surface.
            placement = new Placement(
                hit.point + Vector3.up * .005f,
                hit.normal,
                NextFloat(rng, .75f, 1.25f),
                rng.Next(0, 3),
                NextFloat(rng, 0f, 360f));
            return true;
        }

        /// <summary>
        /// Type names are resolved on every call; a name that resolves to no type is skipped, and a
        /// match on the collider's object or any parent counts.
        /// </summary>
        static bool HasBlockingComponent(Collider collider)
        {
            string[] blockingTypes =
                { "PhysGrabObject", "ValuableObject", "Door", "Item", "Cart", "Mine" };
            foreach (string typeName in blockingTypes)
            {
                Type type = GlassReflection.FindType(typeName);
                if (type != null && collider.GetComponentInParent(type) != null)
                {
                    return true;
                }
            }

            return false;
        }

        static bool TryGetFloorHit(Vector3 origin, out RaycastHit hit)
        {
            hit = default;
            // RaycastAll returns hits in no set order, so they are sorted by distance and the
            // nearest solid, non-player collider wins. Triggers are excluded both by the query and
            // by the loop.
            RaycastHit[] hits = Physics.RaycastAll(origin, Vector3.down, 3f, ~0,
                QueryTriggerInteraction.Ignore);
            if (hits.Length == 0)
            {
                return false;
            }

            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            Type playerType = GlassReflection.FindType("PlayerAvatar");
            foreach (RaycastHit candidate in hits)
            {
                if (candidate.collider == null || candidate.collider.isTrigger)
                {
                    continue;
                }

                if (playerType != null && candidate.collider.GetComponentInParent(playerType) != null)
                {
                    continue;
                }

                hit = candidate;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Probes 0.9 m to each side, casting from 0.8 m above the floor point down 1.6 m. A side
        /// counts when it hits a surface whose normal is tilted less than 60 degrees from up.
        /// </summary>
        static bool HasSafeSide(Vector3 center, Vector3 right)
        {
            bool leftSafe = Physics.Raycast(center - right * .9f + Vector3.up * .8f, Vector3.down,
                out RaycastHit leftHit, 1.6f, ~0, QueryTriggerInteraction.Ignore) &&
                            leftHit.normal.y > .5f;
            bool rightSafe = Physics.Raycast(center + right * .9f + Vector3.up * .8f, Vector3.down,
                out RaycastHit rightHit, 1.6f, ~0, QueryTriggerInteraction.Ignore) &&
                             rightHit.normal.y > .5f;
            return leftSafe || rightSafe;
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: walking from the end, each slot swaps with a random slot
        /// at or before it, using one draw per slot.
        /// </summary>
        static void Shuffle<T>(IList<T> list, System.Random rng)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// Ties on quantized position fall back to the right axis and then the forward axis, so
        /// components at the same spot still sort consistently.
        /// </summary>
        static int CompareComponent(Component a, Component b)
        {
            int result = CompareQuantized(a.transform.position, b.transform.position);
            if (result != 0)
            {
                return result;
            }

            result = CompareQuantized(a.transform.right, b.transform.right);
            return result != 0 ? result : CompareQuantized(a.transform.forward, b.transform.forward);
        }

        /// <summary>
        /// Orders by x, then y, then z, each rounded to centimetres; e.g. x values 1.004 and 1.001
        /// both round to 100, so the comparison falls through to y.
        /// </summary>
        static int CompareQuantized(Vector3 a, Vector3 b)
        {
            int ax = Mathf.RoundToInt(a.x * 100f);
            int bx = Mathf.RoundToInt(b.x * 100f);
            if (ax != bx)
            {
                return ax.CompareTo(bx);
            }

            int ay = Mathf.RoundToInt(a.y * 100f);
            int by = Mathf.RoundToInt(b.y * 100f);
            if (ay != by)
            {
                return ay.CompareTo(by);
            }

            return Mathf.RoundToInt(a.z * 100f).CompareTo(Mathf.RoundToInt(b.z * 100f));
        }

        /// <summary>
        /// Returns a uniform value from minimum up to, but not including, maximum.
        /// </summary>
        static float NextFloat(System.Random rng, float minimum, float maximum)
        {
            return minimum + (float)rng.NextDouble() * (maximum - minimum);
        }
    }
}
