/*
 * Keeps one persistent manager that builds glass patches for each run level and turns the local
 * player's footsteps on them into crunch sounds and enemy investigate points. The host places
 * patches from a fresh seed and broadcasts them. Clients apply the data they receive, holding it
 * if it arrives before their level is ready and re-requesting it each second. Update polls the
 * level index every two seconds and, every 0.1 s, tests whether the moving local player stands on
 * a patch. A triggered step plays locally, tells other peers the patch index, and either raises
 * the investigate point on the host or sends a noise event for the host to check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SharpGlass;

/// <summary>
/// Owns the glass patches for the current level and spreads footstep noise.
/// </summary>
public sealed class GlassManager : MonoBehaviour
{
    /// <summary>
    /// AddComponent runs Awake, which sets this before Create's own assignment. OnDestroy clears it
    /// only while it still points at this instance.
    /// </summary>
    public static GlassManager? Instance { get; private set; }

    private readonly List<GlassPatch> _patches = new();
    private readonly List<Placement> _placements = new();
    private GameObject? _root;
    private int _seed;
    private int _levelIndex;
    private bool _levelReady;
    private bool _hasPlacements;
    private int _lastGenerateFrame = -1;
    private float[]? _pendingPlacementData;
    private float _nextCheck;
    private float _nextLevelCheck;
    private float _lastStepTime;
    private GlassPatch? _lastPatch;

    public static void Create()
    {
        if (Instance != null)
        {
            return;
        }

        var go = new GameObject("SharpGlassManager");
        DontDestroyOnLoad(go);
        Instance = go.AddComponent<GlassManager>();
    }

    private void Awake() => Instance = this;

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void OnLevelGenerated()
    {
        if (Time.frameCount == _lastGenerateFrame)
        {
            return;
        }

        var index = GlassReflection.GetLevelIndex();
        if (_hasPlacements && _levelIndex == index)
        {
            return;
        }

        _lastGenerateFrame = Time.frameCount;
        ClearPatches();
        _hasPlacements = false;
        _placements.Clear();
        _levelIndex = index;
        // The level is marked ready even when disabled or not a run level. This stops Update from
        // calling this method again until the level index changes.
        _levelReady = true;

        if (!GlassConfig.Enabled.Value || !GlassReflection.IsRunLevel())
        {
            return;
        }

        StartCoroutine(GenerateWhenReady());
    }

    private IEnumerator GenerateWhenReady()
    {
        if (GlassNetwork.IsHost)
        {
            // Give the navmesh a moment to be available after generation.
            var timeout = Time.time + 10f;
            while (Time.time < timeout && !NavMeshReady())
            {
                yield return new WaitForSeconds(0.25f);
            }

            // Random.Range with ints excludes the maximum, so the seed lies in 1..int.MaxValue-1.
            // The same System.Random feeds both candidate collection and placement.
            var seed = UnityEngine.Random.Range(1, int.MaxValue);
            var rng = new System.Random(seed);
            var candidates = GlassPlacer.CollectCandidates(rng);
            var placements = GlassPlacer.Place(candidates, rng);
            ApplyPlacements(placements, seed);
            // If the broadcast also reaches the host, OnPlacementsReceived ignores it because
            // _hasPlacements is already true.
            GlassNetwork.BroadcastPlacements(_levelIndex, placements);
        }
        else
        {
            // Apply placements that arrived before level generation finished.
            if (_pendingPlacementData != null)
            {
                var data = _pendingPlacementData;
                _pendingPlacementData = null;
                ApplyPlacementData(data);
                yield break;
            }

            // Wait for placements from the host, asking again each second.
            for (var attempt = 0; attempt < 10 && !_hasPlacements; attempt++)
            {
                if (_pendingPlacementData != null)
                {
                    var data = _pendingPlacementData;
                    _pendingPlacementData = null;
                    ApplyPlacementData(data);
                    yield break;
                }

                if (_hasPlacements)
                {
                    yield break;
                }

                GlassNetwork.RequestPlacements(_levelIndex);
                yield return new WaitForSeconds(1f);
            }
        }
    }

    public void OnPlacementsReceived(int levelIndex, float[] data)
    {
        if (levelIndex != _levelIndex || _hasPlacements)
        {
            return;
        }

        if (!_levelReady)
        {
            _pendingPlacementData = data;
            return;
        }

        ApplyPlacementData(data);
    }

    public void OnPlacementsRequested(int levelIndex)
    {
        if (!GlassNetwork.IsHost || !_hasPlacements || levelIndex != _levelIndex)
        {
            return;
        }

        GlassNetwork.BroadcastPlacements(_levelIndex, _placements);
    }

    private void ApplyPlacementData(float[] data)
    {
        ApplyPlacements(ParsePlacements(data), 0);
    }

    private static List<Placement> ParsePlacements(float[] data)
    {
        var list = new List<Placement>();
        // Each placement is nine floats in the order written by BroadcastPlacements. A length not
        // divisible by nine yields an empty list, which ApplyPlacements still records as
        // placements with zero patches.
        if (data == null || data.Length % 9 != 0)
        {
            return list;
        }

        for (var i = 0; i < data.Length; i += 9)
        {
            var position = new Vector3(data[i], data[i + 1], data[i + 2]);
            var normal = new Vector3(data[i + 3], data[i + 4], data[i + 5]);
            // The variant travels as a float and is rounded back to an int. Example: 18 floats
            // give two placements, starting at indices 0 and 9.
            list.Add(new Placement(position, normal, data[i + 6], Mathf.RoundToInt(data[i + 7]), data[i + 8]));
        }

        return list;
    }

    private void ApplyPlacements(List<Placement> placements, int seed)
    {
        _hasPlacements = true;
        _seed = seed;
        _placements.Clear();
        _placements.AddRange(placements);
        ClearPatches();

        _root = new GameObject("SharpGlassRoot");
        _root.transform.SetParent(transform, false);

        for (var i = 0; i < placements.Count; i++)
        {
            // The list index becomes the patch index used by crunch events, so peers must build
            // patches in the same order for an index to mean the same patch.
            var patch = GlassPatch.Create(_root.transform, placements[i], i);
            _patches.Add(patch);
        }

        // Clients pass seed 0, so the logged hash, not the seed, shows whether host and client
        // ended up with the same positions.
        var hash = ComputeHash(placements);
        Plugin.Log?.LogInfo($"SOLVEREN: {_patches.Count} patches on level {_levelIndex}, seed {seed}, hash=0x{hash:X16}.");
    }

    private static bool NavMeshReady()
    {
        var points = GlassReflection.GetPathPoints();
        // With no path points there is nothing to test, so the host does not wait. Otherwise, one
        // point with navmesh within 2 m is enough.
        if (points.Count == 0)
        {
            return true;
        }

        foreach (var point in points)
        {
            if (UnityEngine.AI.NavMesh.SamplePosition(point.transform.position, out _, 2f, UnityEngine.AI.NavMesh.AllAreas))
            {
                return true;
            }
        }

        return false;
    }

    private void Update()
    {
        if (Time.time >= _nextLevelCheck)
        {
            _nextLevelCheck = Time.time + 2f;
            // A changed index clears readiness and placements. The check below then starts
            // generation for the new level once a local player exists and it is a run level.
            if (GlassReflection.GetLevelIndex() != _levelIndex)
            {
                _levelIndex = GlassReflection.GetLevelIndex();
                _levelReady = false;
                _hasPlacements = false;
            }

            if (!_levelReady && GlassReflection.GetLocalPlayer() != null && GlassReflection.IsRunLevel())
            {
                OnLevelGenerated();
            }
        }

        if (!GlassConfig.Enabled.Value || _patches.Count == 0)
        {
            return;
        }

        if (Time.time < _nextCheck)
        {
            return;
        }

        _nextCheck = Time.time + 0.1f;

        var player = GlassReflection.GetLocalPlayer();
        if (player == null)
        {
            return;
        }

        var state = GlassReflection.GetPlayerState(player);
        if (state.Speed < 0.4f)
        {
            _lastPatch = null;
            return;
        }

        if (state.IsCrouching && !state.IsSprinting && GlassConfig.CrouchSilent.Value)
        {
            _lastPatch = null;
            return;
        }

        var patch = FindPatch(player.transform.position);
        if (patch == null)
        {
            _lastPatch = null;
            return;
        }

        // The cooldown is checked after the patch lookup, so a skipped step still leaves the
        // player on glass, and the next 0.1 s tick tries again.
        if (Time.time - _lastStepTime < GlassConfig.NoiseCooldown.Value)
        {
            return;
        }

        _lastPatch = patch;
        TriggerStep(patch, state);
    }

    private GlassPatch? FindPatch(Vector3 playerPosition)
    {
        GlassPatch? best = null;
        var bestDistance = float.MaxValue;

        foreach (var patch in _patches)
        {
            var delta = patch.transform.position - playerPosition;
            if (Mathf.Abs(delta.y) > 1.5f)
            {
                continue;
            }

            var horizontal = new Vector2(delta.x, delta.z).magnitude;
            // A 0.35 m margin widens each patch. Example: with radius 1, a player 1.2 m away
            // horizontally still matches because 1.2 <= 1.35. Among matches, the horizontally
            // nearest patch wins, and patches more than 1.5 m above or below are ignored.
            if (horizontal > patch.Radius + 0.35f)
            {
                continue;
            }

            if (horizontal < bestDistance)
            {
                bestDistance = horizontal;
                best = patch;
            }
        }

        return best;
    }

    private void TriggerStep(GlassPatch patch, PlayerState state)
    {
        _lastStepTime = Time.time;
        var variant = UnityEngine.Random.Range(0, Mathf.Max(1, GlassAudio.ClipCount));
        GlassAudio.Play(patch.transform.position, variant, GlassConfig.AudioVolume.Value);
        GlassNetwork.SendCrunch(patch.Index, variant);

        // Landing outranks sprinting, which outranks walking. The code picks the radius in
        // RadiusForAction and is sent unchanged in noise events.
        var action = state.JustLanded ? 2 : (state.IsSprinting ? 1 : 0);

        if (GlassNetwork.IsHost)
        {
            GlassReflection.SetInvestigate(patch.transform.position, RadiusForAction(action));
        }
        else
        {
            GlassNetwork.SendNoise(patch.transform.position, action);
        }
    }

    private static float RadiusForAction(int action)
    {
        return action switch
        {
            1 => GlassConfig.SprintRadius.Value,
            2 => GlassConfig.LandingRadius.Value,
            _ => GlassConfig.WalkRadius.Value
        };
    }

    public void HandleNoise(Vector3 position, int action, int senderActor)
    {
        if (!GlassNetwork.IsHost)
        {
            return;
        }

        // Reject obviously bogus positions from clients.
        var sender = GlassReflection.GetPlayerByActor(senderActor);
        // An unknown sender skips the distance test. A known sender must be within 4 m of the
        // reported position.
        if (sender != null && Vector3.Distance(sender.transform.position, position) > 4f)
        {
            Plugin.Log?.LogDebug($"SOLVEREN: rejected noise from actor {senderActor} (too far from reported position).");
            return;
        }

        GlassReflection.SetInvestigate(position, Mathf.Clamp(RadiusForAction(action), 0f, 25f));
    }

    public void HandleCrunch(int patchIndex, int variant)
    {
        // Indices come from the network and may exceed the local patch count, for example before
        // this peer has applied placements, when the count is 0.
        if (patchIndex < 0 || patchIndex >= _patches.Count)
        {
            return;
        }

        GlassAudio.Play(_patches[patchIndex].transform.position, variant, GlassConfig.AudioVolume.Value);
    }

    private void ClearPatches()
    {
        if (_root != null)
        {
            // Destroying the root also destroys every patch parented under it. Unity defers the
            // destruction to the end of the frame.
            Destroy(_root);
            _root = null;
        }

        _patches.Clear();
        _lastPatch = null;
        _lastStepTime = 0f;
    }

    private static ulong ComputeHash(List<Placement> placements)
    {
        // FNV-1a style 64-bit hash over positions rounded to centimetres, used only in the log
        // line. Example: x = 12.3456 contributes 1235.
        ulong hash = 1469598103934665603UL;
        foreach (var placement in placements)
        {
            hash = Mix(hash, Mathf.RoundToInt(placement.Position.x * 100f));
            hash = Mix(hash, Mathf.RoundToInt(placement.Position.y * 100f));
            hash = Mix(hash, Mathf.RoundToInt(placement.Position.z * 100f));
        }
        return hash;
    }

    private static ulong Mix(ulong hash, int value)
    {
        hash ^= (uint)value;
        hash *= 1099511628211UL;
        return hash;
    }
}
