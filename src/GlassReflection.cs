using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using UnityEngine;

namespace SharpGlass;

/// <summary>
/// Reaches the game's own types by name. A type or member that isn't there reads as none and never
/// throws, so a game update degrades the mod instead of breaking it.
/// </summary>
internal static class GlassReflection
{
    private const BindingFlags AnyMember =
        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    private static Component? _statePlayer;
    private static Vector3 _statePosition;
    private static float _stateTime;
    private static bool _stateGrounded;

    /// <summary>
    /// The game's types sit in the global namespace of its assembly, so the plain name finds them.
    /// </summary>
    public static Type? FindType(string name)
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            var type = assembly.GetType(name, false);
            if (type != null)
            {
                return type;
            }
        }

        return null;
    }

    public static List<Component> FindComponents(string name)
    {
        var components = new List<Component>();
        var type = FindType(name);
        if (type == null)
        {
            return components;
        }

        foreach (var found in UnityEngine.Object.FindObjectsOfType(type))
        {
            if (found is Component component)
            {
                components.Add(component);
            }
        }

        return components;
    }

    /// <summary>
    /// RunManager.instance.levelsCompleted, or -1 without a RunManager.
    /// </summary>
    public static int GetLevelIndex()
    {
        var runManager = ReadStatic("RunManager", "instance");
        return runManager == null ? -1 : Read(runManager, "levelsCompleted") is int index ? index : -1;
    }

    public static bool IsRunLevel() =>
        FindType("SemiFunc")?.GetMethod("RunIsLevel", AnyMember, null, Type.EmptyTypes, null)?.Invoke(null, null) is true;

    public static List<Component> GetPathPoints() => FindComponents("LevelPoint");

    public static List<Vector3> GetExtractionPositions() =>
        FindComponents("ExtractionPoint").ConvertAll(point => point.transform.position);

    /// <summary>
    /// The position of the LevelPoint marked as the truck's, or null when none is.
    /// </summary>
    public static Vector3? GetTruckPosition()
    {
        foreach (var point in GetPathPoints())
        {
            if (Read(point, "Truck") is true)
            {
                return point.transform.position;
            }
        }

        return null;
    }

    public static Component? GetLocalPlayer() => ReadStatic("PlayerAvatar", "instance") as Component;

    /// <summary>
    /// The PlayerAvatar whose PhotonView belongs to that actor, or null.
    /// </summary>
    public static Component? GetPlayerByActor(int actor)
    {
        foreach (var player in FindComponents("PlayerAvatar"))
        {
            var view = player.GetComponent<PhotonView>();
            if (view != null && view.OwnerActorNr == actor)
            {
                return player;
            }
        }

        return null;
    }

    /// <summary>
    /// Speed is the movement since the previous call over the time since then; JustLanded is true
    /// when isGrounded has turned true since the previous call.
    /// </summary>
    public static PlayerState GetPlayerState(Component player)
    {
        var position = player.transform.position;
        var elapsed = Time.time - _stateTime;
        // A player seen for the first time has no previous call to compare with.
        var known = player == _statePlayer && elapsed > 0f;
        var speed = known ? Vector3.Distance(position, _statePosition) / elapsed : 0f;
        var grounded = Read(player, "isGrounded") is true;
        var justLanded = known && grounded && !_stateGrounded;

        _statePlayer = player;
        _statePosition = position;
        _stateTime = Time.time;
        _stateGrounded = grounded;
        return new PlayerState(speed, Read(player, "isCrouching") is true, Read(player, "isSprinting") is true, justLanded);
    }

    public static void SetInvestigate(Vector3 position, float radius)
    {
        var director = ReadStatic("EnemyDirector", "instance");
        director?.GetType().GetMethod("SetInvestigate", AnyMember)?.Invoke(director, new object[] { position, radius });
    }

    private static object? ReadStatic(string typeName, string member)
    {
        var type = FindType(typeName);
        return type == null ? null : Read(type, null, member);
    }

    private static object? Read(object target, string member) => Read(target.GetType(), target, member);

    private static object? Read(Type type, object? target, string member)
    {
        var field = type.GetField(member, AnyMember);
        if (field != null)
        {
            return field.GetValue(target);
        }

        return type.GetProperty(member, AnyMember)?.GetValue(target);
    }
}
