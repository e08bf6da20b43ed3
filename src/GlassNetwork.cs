/*
 * Carries four Sharp Glass messages over named REPOLib networked events: full placement lists,
 * requests for them, client footstep noise, and crunch sounds keyed by patch index. Sends go
 * through fields set in Init and are skipped by the null-conditional calls until Init runs.
 * Receive handlers unpack a Photon Hashtable and forward to GlassManager.Instance if one exists.
 * Placements, requests and noise are sent reliably and crunches unreliably, so a lost crunch only
 * drops a sound.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;

namespace SharpGlass;

/// <summary>
/// Small event-based protocol over NetworkingEvents.
/// </summary>
internal static class GlassNetwork
{
    private static NetworkedEvent? _placementsEvent;
    private static NetworkedEvent? _requestPlacementsEvent;
    private static NetworkedEvent? _noiseEvent;
    private static NetworkedEvent? _crunchEvent;

    /// <summary>
    /// Outside a Photon room the local game counts as host, so single-player generates patches and
    /// applies noise itself.
    /// </summary>
    public static bool IsHost => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

    public static void Init()
    {
        _placementsEvent = new NetworkedEvent("SharpGlass Placements", OnPlacements);
        _requestPlacementsEvent = new NetworkedEvent("SharpGlass RequestPlacements", OnRequestPlacements);
        _noiseEvent = new NetworkedEvent("SharpGlass Noise", OnNoise);
        _crunchEvent = new NetworkedEvent("SharpGlass Crunch", OnCrunch);
    }

    public static void BroadcastPlacements(int levelIndex, List<Placement> placements)
    {
        // Nine floats per placement: position xyz, normal xyz, radius, variant and yaw, read back
        // in the same order by GlassManager.ParsePlacements.
        var flat = new float[placements.Count * 9];
        for (var i = 0; i < placements.Count; i++)
        {
            var p = placements[i];
            var o = i * 9;
            flat[o] = p.Position.x;
            flat[o + 1] = p.Position.y;
            flat[o + 2] = p.Position.z;
            flat[o + 3] = p.Normal.x;
            flat[o + 4] = p.Normal.y;
            flat[o + 5] = p.Normal.z;
            flat[o + 6] = p.Radius;
            flat[o + 7] = p.Variant;
            flat[o + 8] = p.Yaw;
        }

        // The list is sent to everyone, both peers that asked for it and peers that did not.
        // Receivers that already hold placements for the level drop duplicates.
        _placementsEvent?.RaiseEvent(new Hashtable { { "level", levelIndex }, { "data", flat } },
            NetworkingEvents.RaiseAll, SendOptions.SendReliable);
    }

    public static void RequestPlacements(int levelIndex)
    {
        _requestPlacementsEvent?.RaiseEvent(new Hashtable { { "level", levelIndex } },
            NetworkingEvents.RaiseMasterClient, SendOptions.SendReliable);
    }

    public static void SendNoise(Vector3 position, int action)
    {
        _noiseEvent?.RaiseEvent(new Hashtable { { "x", position.x }, { "y", position.y }, { "z", position.z }, { "action", action } },
            NetworkingEvents.RaiseMasterClient, SendOptions.SendReliable);
    }

    public static void SendCrunch(int patchIndex, int variant)
    {
        _crunchEvent?.RaiseEvent(new Hashtable { { "index", patchIndex }, { "variant", variant } },
            NetworkingEvents.RaiseOthers, SendOptions.SendUnreliable);
    }

    private static void OnPlacements(EventData data)
    {
        if (data.CustomData is not Hashtable table || table["data"] is not float[] flat)
        {
            return;
        }

        // Placements are decided by the master client; ignore them from anyone else.
        if (PhotonNetwork.InRoom &&
            (PhotonNetwork.MasterClient == null || data.Sender != PhotonNetwork.MasterClient.ActorNumber))
        {
            return;
        }

        var level = ToInt(table, "level");
        GlassManager.Instance?.OnPlacementsReceived(level, flat);
    }

    private static void OnRequestPlacements(EventData data)
    {
        if (data.CustomData is not Hashtable table)
        {
            return;
        }

        GlassManager.Instance?.OnPlacementsRequested(ToInt(table, "level"));
    }

    private static void OnNoise(EventData data)
    {
        if (data.CustomData is not Hashtable table)
        {
            return;
        }

        var position = new Vector3(ToFloat(table, "x"), ToFloat(table, "y"), ToFloat(table, "z"));
        // data.Sender is the actor number HandleNoise uses to look up the sending player for its
        // distance check.
        GlassManager.Instance?.HandleNoise(position, ToInt(table, "action"), data.Sender);
    }

    private static void OnCrunch(EventData data)
    {
        if (data.CustomData is not Hashtable table)
        {
            return;
        }

        GlassManager.Instance?.HandleCrunch(ToInt(table, "index"), ToInt(table, "variant"));
    }

    /// <summary>
    /// The non-generic Hashtable returns null for a missing key, which gives 0. Convert accepts any
    /// boxed numeric type, such as a byte or long, and converts it to int.
    /// </summary>
    private static int ToInt(Hashtable table, string key) =>
        table[key] == null ? 0 : System.Convert.ToInt32(table[key]);

    private static float ToFloat(Hashtable table, string key) =>
        table[key] == null ? 0f : System.Convert.ToSingle(table[key]);
}
