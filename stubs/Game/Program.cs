// The stand-in game: the host's part around the plug-in. As BepInEx does, it adds the Plugin component
// to a GameObject; as the game does, it builds run levels of N rooms in a row, and the shop, and calls
// LevelGenerator.GenerateDone; as a player does, it walks the local player over the glass. It prints
// what the game sees: the patches, each crunch an AudioSource starts and each investigate point.
// With --client it joins a room as actor 2 and plays the master, actor 1: it answers the plug-in's
// requests with a patch at each room's centre, prints what the plug-in sends to the others, and
// sends one crunch of its own.
using System;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using REPOLib.Modules;
using SharpGlass;
using UnityEngine;
using UnityEngine.AI;

public static class Host
{
    public const float Step = .02f;
    public const float RoomSize = 10f;

    /// <summary>In a room as a client: the stand-in master answers each request for placements.</summary>
    public static bool MasterAnswers = true;

    private static int _printedSounds;
    private static int _printedInvestigations;
    private static int _printedSent;

    public enum Move
    {
        Walk,
        Sprint,
        Crouch,
        Jump
    }

    public static void Main(string[] args)
    {
        var rooms = args.Length > 0 && args[0] != "--client" ? int.Parse(args[0]) : 4;
        var client = args.Contains("--client");
        LoadPlugin();
        if (client)
        {
            PhotonNetwork.JoinRoom(2, 1);
        }
        PlayRunLevel(rooms);
        foreach (var patch in Patches().OrderBy(p => p.Index))
        {
            var move = (Move)(patch.Index % 4);
            Console.WriteLine($"{move} over patch {patch.Index}:");
            Cross(patch, move);
        }
        if (client)
        {
            Console.WriteLine("master sends Crunch for patch 0:");
            NetworkedEvent.Receive("SharpGlass Crunch", new Hashtable { { "index", 0 }, { "variant", 1 } }, 1);
            Frame();
        }
        LoadShop();
        Console.WriteLine($"shop: {Patches().Length} glass patch(es) left");
        PlayRunLevel(rooms);
    }

    public static void LoadPlugin()
    {
        var manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        manager.AddComponent<Plugin>();
    }

    public static void PlayRunLevel(int rooms)
    {
        StartLevel(rooms, true);
        FinishLevel();
    }

    public static void LoadShop()
    {
        StartLevel(1, false);
        FinishLevel();
    }

    public static GlassPatch[] Patches() => UnityEngine.Object.FindObjectsOfType<GlassPatch>();

    /// <summary>
    /// Loads a level and generates it for 2.5 s: rooms in a row along x, each a floor with its NavMesh
    /// area, a room volume and a level point, with doorway points between them; the truck's point in
    /// the first room, the extraction in the last and a valuable in the middle one.
    /// </summary>
    public static void StartLevel(int rooms, bool run)
    {
        EngineLoop.LoadScene();
        if (RunManager.instance == null)
        {
            var go = new GameObject("RunManager");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<RunManager>();
        }
        else
        {
            RunManager.instance.levelsCompleted++;
        }
        RunManager.instance!.levelIsRun = run;

        for (var i = 0; i < rooms; i++)
        {
            var centre = new Vector3(i * RoomSize, 0f, 0f);
            Add<BoxCollider>("Floor", centre + Vector3.down * .5f).size = new Vector3(RoomSize, 1f, RoomSize);
            NavMesh.AddArea(new Bounds(centre, new Vector3(RoomSize, 0f, RoomSize)));
            var volume = Add<RoomVolume>("Room", centre + Vector3.up * 1.5f).gameObject.AddComponent<BoxCollider>();
            volume.isTrigger = true;
            volume.size = new Vector3(RoomSize, 3f, RoomSize);
            Add<LevelPoint>("LevelPoint", centre).Truck = i == 0;
            if (i + 1 < rooms)
            {
                Add<LevelPoint>("Doorway", centre + Vector3.right * (RoomSize / 2f));
            }
        }
        Add<ExtractionPoint>("ExtractionPoint", new Vector3((rooms - 1) * RoomSize, 0f, 0f));
        Add<ValuableObject>("Valuable", new Vector3(rooms / 2 * RoomSize + 1.2f, .25f, 0f))
            .gameObject.AddComponent<BoxCollider>().size = Vector3.one * .5f;
        Add<EnemyDirector>("EnemyDirector", Vector3.zero);
        _printedInvestigations = 0;
        Console.WriteLine($"{(run ? "run level" : "shop")} {RunManager.instance.levelsCompleted}: {rooms} room(s)");
        Wait(2.5f);
    }

    /// <summary>Places the local player at the truck, ends generation and lets a second pass.</summary>
    public static void FinishLevel()
    {
        PlayerAvatar.instance = AddPlayer(PhotonNetwork.LocalPlayer.ActorNumber, Vector3.zero);
        Add<LevelGenerator>("LevelGenerator", Vector3.zero).GenerateDone();
        Wait(1f);
        foreach (var patch in Patches().OrderBy(p => p.Index))
        {
            Console.WriteLine($"  patch {patch.Index} at {patch.transform.position}, radius {patch.Radius:0.00}");
        }
    }

    /// <summary>
    /// Crouch-walks to 2 m before the patch's edge, then crosses it to 1 m beyond with the given move;
    /// a jump lands just inside the edge. Then the player stands still for a second.
    /// </summary>
    public static void Cross(GlassPatch patch, Move move)
    {
        var player = PlayerAvatar.instance!;
        var centre = patch.transform.position;
        // The plug-in hears a step up to 0.35 m beyond the radius.
        var edge = patch.Radius + .35f;
        player.isCrouching = true;
        Walk(centre - Vector3.right * (edge + 2f), 1f);
        player.isCrouching = move == Move.Crouch;
        player.isSprinting = move == Move.Sprint;
        if (move == Move.Jump)
        {
            Jump(centre - Vector3.right * (edge - .03f));
        }
        Walk(centre + Vector3.right * (edge + 1f), move == Move.Sprint ? 5f : move == Move.Crouch ? 1f : 2f);
        player.isCrouching = player.isSprinting = false;
        Wait(1f);
    }

    public static PlayerAvatar AddPlayer(int actor, Vector3 position)
    {
        var player = Add<PlayerAvatar>($"Player {actor}", position);
        player.gameObject.AddComponent<PhotonView>().OwnerActorNr = actor;
        return player;
    }

    /// <summary>The stand-in master's layout: a patch of radius 1 at each room's centre, nine floats each.</summary>
    public static float[] MasterLayout() => UnityEngine.Object.FindObjectsOfType<RoomVolume>()
        .OrderBy(room => room.transform.position.x)
        .SelectMany((room, i) => new[] { room.transform.position.x, 0f, room.transform.position.z, 0f, 1f, 0f, 1f, i % 3, 0f })
        .ToArray();

    public static void Walk(Vector3 to, float speed)
    {
        var player = PlayerAvatar.instance!.transform;
        for (var arrived = false; !arrived; Frame())
        {
            var left = to - player.position;
            arrived = left.magnitude <= speed * Step;
            player.position = arrived ? to : player.position + left.normalized * speed * Step;
        }
    }

    /// <summary>An arc 1 m high at 3 m/s; the player is grounded again on the last frame.</summary>
    public static void Jump(Vector3 to)
    {
        var player = PlayerAvatar.instance!;
        var from = player.transform.position;
        var frames = (int)Math.Ceiling(Vector3.Distance(from, to) / (3f * Step));
        player.isGrounded = false;
        for (var k = 1; k <= frames; k++)
        {
            var t = k / (float)frames;
            player.transform.position = from + (to - from) * t + Vector3.up * (4f * t * (1f - t));
            player.isGrounded = k == frames;
            Frame();
        }
    }

    public static void Wait(float seconds)
    {
        for (var elapsed = 0f; elapsed < seconds; elapsed += Step)
        {
            Frame();
        }
    }

    /// <summary>
    /// One frame, then what it made heard: crunches, investigate points, and what was sent to the
    /// others, which the stand-in master answers.
    /// </summary>
    public static void Frame()
    {
        EngineLoop.Frame(Step);
        foreach (var sound in AudioSource.Played.Skip(_printedSounds))
        {
            Console.WriteLine($"  crunch {sound.Clip?.name} at {sound.Position}, volume {sound.Volume:0.00}");
        }
        _printedSounds = AudioSource.Played.Count;
        var investigations = EnemyDirector.instance != null ? EnemyDirector.instance.Investigations : new();
        foreach (var (position, radius, _) in investigations.Skip(_printedInvestigations))
        {
            Console.WriteLine($"  enemies investigate {position}, radius {radius}");
        }
        _printedInvestigations = investigations.Count;
        foreach (var (name, content, receivers, reliable) in NetworkedEvent.Sent.Skip(_printedSent).ToList())
        {
            var fields = ((Hashtable)content).Select(f => $"{f.Key}={(f.Value is float[] data ? $"{data.Length} floats" : f.Value)}");
            Console.WriteLine($"  sent {name} to {receivers}{(reliable ? "" : ", unreliable")}: {string.Join(", ", fields)}");
            if (MasterAnswers && name == "SharpGlass RequestPlacements")
            {
                NetworkedEvent.Receive("SharpGlass Placements",
                    new Hashtable { { "level", RunManager.instance!.levelsCompleted }, { "data", MasterLayout() } }, 1);
            }
        }
        _printedSent = NetworkedEvent.Sent.Count;
    }

    private static T Add<T>(string name, Vector3 position) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = position;
        return go.AddComponent<T>();
    }
}
