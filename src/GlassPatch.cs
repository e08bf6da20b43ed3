/*
 * Builds one flat, jagged shard-of-glass decal on a floor. Create positions, orients and scales a
 * new GameObject from a Placement, then Build generates a ragged disc with small raised shards.
 * The shape comes from a seed made of the patch's index and variant, so the same pair always gives
 * the same shape. Materials are cached per variant in a static array shared by every patch, while
 * each patch owns its mesh and destroys it along with the object.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;

namespace SharpGlass
{
    public sealed class GlassPatch : MonoBehaviour
    {
        /// <summary>
        /// Shared material cache with one slot per variant; GetMaterial fills a slot the first time
        /// that variant is requested and reuses it afterwards.
        /// </summary>
        static readonly Material[] Materials = new Material[3];

        public int Index;
        public int Variant;
        public float Radius;
        Mesh _mesh;

        internal static GlassPatch Create(Transform parent, Placement placement, int index)
        {
            GameObject patch = new GameObject($"GlassPatch_{index}");
            patch.transform.SetParent(parent, false);
            patch.transform.position = placement.Position;
            // First tilts local up onto the surface normal, then yaws about that tilted up axis,
            // so the yaw spins the patch within the floor plane.
            patch.transform.rotation = Quaternion.FromToRotation(Vector3.up, placement.Normal) *
                                       Quaternion.Euler(0f, placement.Yaw, 0f);
            // Stretches the unit-radius mesh to placement.Radius on x and z only; y stays 1, so
            // shard heights are not scaled with the radius.
            patch.transform.localScale = new Vector3(placement.Radius, 1f, placement.Radius);
            GlassPatch result = patch.AddComponent<GlassPatch>();
            result.Index = index;
            result.Variant = placement.Variant;
            result.Radius = placement.Radius;
            // Build reads Index and Variant for its seed and material, so both must be set before
            // this call.
            result.Build();
            return result;
        }

        void Build()
        {
            // Seed example: index 2 and variant 1 give 2*7919 + 1*104729 = 120567; the same pair
            // always yields the same rim jitter and shards.
            System.Random rng = new System.Random(Index * 7919 + Variant * 104729);
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector2> uvs = new List<Vector2>();
            const int segments = 14;
            vertices.Add(Vector3.zero);
            uvs.Add(new Vector2(.5f, .5f));
            for (int i = 0; i < segments; i++)
            {
                float angle = (float)(i / (double)segments * Mathf.PI * 2d);
                // Each rim vertex sits between 0.74 and 1.0 of the unit radius, which gives the
                // ragged edge; its UV below still uses the unjittered circle.
                float scale = .74f + (float)rng.NextDouble() * .26f;
                vertices.Add(new Vector3(Mathf.Cos(angle) * scale, 0f, Mathf.Sin(angle) * scale));
                uvs.Add(new Vector2(.5f + Mathf.Cos(angle) * .5f, .5f + Mathf.Sin(angle) * .5f));
            }

            // Fan of 14 triangles around centre vertex 0; the modulo wraps the last triangle back
            // to rim vertex 1.
            for (int i = 0; i < segments; i++)
            {
                int a = 1 + i;
                int b = 1 + ((i + 1) % segments);
                AddTriangle(vertices, triangles, 0, b, a);
            }

            // Nine loose triangles, each placed 0.16 to 0.72 from the centre, raised 0.004 to
            // 0.034 and 0.035 to 0.11 across, with their two far corners lifted a little more; all
            // their UVs point at the texture centre.
            int shards = 9;
            for (int i = 0; i < shards; i++)
            {
                float angle = (float)rng.NextDouble() * Mathf.PI * 2f;
                float distance = .16f + (float)rng.NextDouble() * .56f;
                Vector3 origin = new Vector3(Mathf.Cos(angle) * distance, 0.004f + (float)rng.NextDouble() * .030f,
                    Mathf.Sin(angle) * distance);
                float shardSize = .035f + (float)rng.NextDouble() * .075f;
                Vector3 rightCorner = origin + new Vector3(shardSize, .012f, 0f);
                Vector3 forwardCorner = origin + new Vector3(0f, .008f, shardSize);
                int baseIndex = vertices.Count;
                vertices.Add(origin);
                vertices.Add(rightCorner);
                vertices.Add(forwardCorner);
                uvs.Add(new Vector2(.5f, .5f));
                uvs.Add(new Vector2(.5f, .5f));
                uvs.Add(new Vector2(.5f, .5f));
                AddTriangle(vertices, triangles, baseIndex, baseIndex + 1, baseIndex + 2);
            }

            _mesh = new Mesh { name = $"SharpGlass_{Index}" };
            _mesh.SetVertices(vertices);
            _mesh.SetTriangles(triangles, 0);
            _mesh.SetUVs(0, uvs);
            _mesh.RecalculateNormals();
            _mesh.RecalculateBounds();

            MeshFilter filter = gameObject.AddComponent<MeshFilter>();
            filter.sharedMesh = _mesh;
            MeshRenderer renderer = gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = GetMaterial(Variant);
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = true;
        }

        /// <summary>
        /// Keeps the given order when the edge cross product has a non-negative y and swaps b and c
        /// otherwise, so every triangle ends up with the same winding relative to local up,
        /// whatever order the caller passes.
        /// </summary>
        static void AddTriangle(List<Vector3> vertices, List<int> triangles, int a, int b, int c)
        {
            Vector3 normal = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
            if (normal.y < 0f)
            {
                int swap = b;
                b = c;
                c = swap;
            }

            triangles.Add(a);
            triangles.Add(b);
            triangles.Add(c);
        }

        static Material GetMaterial(int variant)
        {
            // Folds any variant into 0..2, e.g. -4 becomes 4 % 3 = 1.
            variant = Mathf.Abs(variant) % Materials.Length;
            if (Materials[variant] != null)
            {
                return Materials[variant];
            }

            // Tries shaders from most to least featured; the internal error shader is the last
            // resort, and choosing it is logged as an error.
            Shader shader = Shader.Find("Standard");
            if (shader == null)
            {
                shader = Shader.Find("Legacy Shaders/Diffuse");
            }

            if (shader == null)
            {
                shader = Shader.Find("Unlit/Color");
            }

            if (shader == null)
            {
                Plugin.Log?.LogError("REPOLAST: no usable shader found; glass will use the error shader.");
                shader = Shader.Find("Hidden/InternalErrorShader");
            }

            Material material = new Material(shader) { name = $"SharpGlass_{variant}" };
            material.color = variant switch
            {
                0 => new Color(.62f, .78f, .74f, 1f),
                1 => new Color(.48f, .62f, .55f, 1f),
                _ => new Color(.72f, .78f, .82f, 1f)
            };
            // These Standard-shader properties are set only when the chosen shader has them, so
            // the fallback shaders still get a valid material.
            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", .15f);
            }

            if (material.HasProperty("_Glossiness"))
            {
                material.SetFloat("_Glossiness", .85f);
            }

            Materials[variant] = material;
            return material;
        }

        /// <summary>
        /// Only the per-patch mesh is destroyed; the cached materials are shared by all patches and
        /// stay alive.
        /// </summary>
        void OnDestroy()
        {
            if (_mesh != null)
            {
                Destroy(_mesh);
            }
        }

        void OnDrawGizmos()
        {
            // The config entry may be unbound, in which case nothing is drawn.
            if (GlassConfig.DrawGizmos == null || !GlassConfig.DrawGizmos.Value)
            {
                return;
            }

            Gizmos.color = new Color(.6f, .9f, 1f, .45f);
            // Uses the stored Radius, which matches the x/z scale set in Create.
            Gizmos.DrawWireSphere(transform.position, Radius);
        }
    }
}
