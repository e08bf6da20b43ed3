/*
 * Collects embedded WAV resources that carry the crunch prefix, decodes them through GlassWav.Load
 * into a clip array, and builds a pool of eight fully 3D AudioSources under a root object that
 * survives scene loads. Init must run once before Play. Until then Play returns at once, because
 * both the clip array and the source pool are empty. Play hands out sources round-robin, so a
 * ninth overlapping crunch reuses the oldest source and cuts it off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace SharpGlass;

/// <summary>
/// Loads the crunch clips out of the assembly's embedded resources.
/// </summary>
internal static class GlassAudio
{
    private static readonly List<AudioSource> Sources = new();
    private static AudioClip[] _clips = Array.Empty<AudioClip>();
    private static int _nextSource;

    public static int ClipCount => _clips.Length;

    public static void Init()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var names = new List<string>();

        foreach (var resource in assembly.GetManifestResourceNames())
        {
            if (resource.StartsWith("SharpGlass.Assets.glass_crunch_", StringComparison.Ordinal) &&
                resource.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
            {
                names.Add(resource);
            }
        }

        // Ordinal sorting gives a stable clip order. A variant index received over the network
        // then picks the same clip on every peer running this assembly.
        names.Sort(StringComparer.Ordinal);
        var clips = new List<AudioClip>();

        foreach (var name in names)
        {
            using var stream = assembly.GetManifestResourceStream(name);
            if (stream == null)
            {
                continue;
            }
            var clip = GlassWav.Load(stream, Path.GetFileNameWithoutExtension(name));
            // Resources that cannot be opened or decoded are skipped, so ClipCount can be lower
            // than the number of matching names.
            if (clip != null)
            {
                clips.Add(clip);
            }
        }

        _clips = clips.ToArray();

        var root = new GameObject("SharpGlassAudio");
        UnityEngine.Object.DontDestroyOnLoad(root);

        for (var i = 0; i < 8; i++)
        {
            var go = new GameObject($"SharpGlassAudio_{i}");
            go.transform.SetParent(root.transform, false);
            var source = go.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.spatialBlend = 1f;
            source.dopplerLevel = 0f;
            source.rolloffMode = AudioRolloffMode.Logarithmic;
            source.minDistance = 1.5f;
            source.maxDistance = GlassConfig.AudioMaxDistance.Value;
            Sources.Add(source);
        }

        Plugin.Log?.LogInfo($"SOLVEREN: loaded {_clips.Length} crunch clip(s).");
    }

    public static void Play(Vector3 position, int variant, float volume)
    {
        if (_clips.Length == 0 || Sources.Count == 0)
        {
            return;
        }

        var source = Sources[_nextSource];
        _nextSource = (_nextSource + 1) % Sources.Count;
        source.transform.position = position;
        // Example: variant 7 with 3 clips plays clip 1. Abs keeps negative variants inside the
        // array.
        source.clip = _clips[Mathf.Abs(variant) % _clips.Length];
        source.volume = Mathf.Clamp01(volume);
        source.pitch = UnityEngine.Random.Range(0.92f, 1.08f);
        source.maxDistance = GlassConfig.AudioMaxDistance.Value;
        source.Play();
    }
}
