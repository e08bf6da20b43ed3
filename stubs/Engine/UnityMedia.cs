// Stand-in for UnityEngine's audio and rendering: nothing is heard or drawn. AudioSource.Played records
// each Play and Gizmos.Drawn each wire sphere, for the host's part to read; meshes and materials take
// what they are given and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public sealed class AudioClip : Object
    {
        private float[] _data = Array.Empty<float>();

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        /// <summary>
        /// The stream flag is ignored here; in Unity it makes a streamed clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new()
        {
            name = name,
            samples = lengthSamples,
            channels = channels,
            frequency = frequency,
            _data = new float[lengthSamples * channels]
        };

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _data, offsetSamples * channels, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(_data, offsetSamples * channels, data, 0, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>Stand-in only: every Play, in order.</summary>
        public static readonly List<(AudioClip? Clip, Vector3 Position, float Volume, float Pitch)> Played = new();

        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioClip? clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;

        public void Play() => Played.Add((clip, transform.position, volume, pitch));
    }

    /// <summary>Holds what it is given; nothing is rendered, so the Recalculate calls have nothing to do.</summary>
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; private set; } = Array.Empty<Vector3>();
        public int[] triangles { get; private set; } = Array.Empty<int>();

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();
        /// <summary>
        /// The UVs are dropped here, unlike Unity, which stores them on the mesh.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { }
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh? sharedMesh { get; set; }
    }

    public sealed class MeshRenderer : Behaviour
    {
        public Material? sharedMaterial { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
    }

    public sealed class Shader : Object
    {
        /// <summary>Every shader name is found: nothing is rendered.</summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public sealed class Material : Object
    {
        /// <summary>
        /// The shader is ignored and kept nowhere, unlike Unity, where the material takes that
        /// shader.
        /// </summary>
        public Material(Shader shader)
        {
        }

        public Color color { get; set; }

        /// <summary>
        /// This is always true here, unlike Unity, where it is false for a property that the
        /// material's shader lacks.
        /// </summary>
        public bool HasProperty(string name) => true;
        public void SetFloat(string name, float value) { }
    }

    public static class Gizmos
    {
        /// <summary>Stand-in only: the wire spheres drawn in the last scene-view pass.</summary>
        public static readonly List<(Vector3 Center, float Radius, Color Color)> Drawn = new();

        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius) => Drawn.Add((center, radius, color));
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
