// The stand-in game: the host's part around the plug-in. As BepInEx does, it adds the Plugin component
// to a GameObject; as the game does, it builds run levels of N rooms in a row, and the shop, and calls
// LevelGenerator.GenerateDone; as a player does, it walks the local player over the glass. It prints
// what the game sees: the patches, each crunch an AudioSource starts and each investigate point.
using System;
using System.Linq;
using Photon.Pun;
using SharpGlass;
using UnityEngine;
using UnityEngine.AI;

public static class Host
{
    public const float Step = .02f;
    public const float RoomSize = 10f;

    private static int _printedSounds;
    private static int _printedInvestigations;

    public enum Move
    {
        Walk,
        Sprint,
        Crouch,
        Jump
    }

    public static void Main(string[] args)
    {
        var rooms = args.Length > 0 ? int.Parse(args[0]) : 4;
        LoadPlugin();
        PlayRunLevel(rooms);
        foreach (var patch in Patches().OrderBy(p => p.Index))
        {
            var move = (Move)(patch.Index % 4);
            Console.WriteLine($"{move} over patch {patch.Index}:");
            Cross(patch, move);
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

    public static void PlayRunLevel(int rooms) => PlayLevel(rooms, true);

    public static void LoadShop() => PlayLevel(1, false);

    public static GlassPatch[] Patches() => UnityEngine.Object.FindObjectsOfType<GlassPatch>();

    /// <summary>
    /// Loads a level: rooms in a row along x, each a floor with its NavMesh area, a room volume and a
    /// level point, with doorway points between them; the truck's point in the first room, the
    /// extraction in the last and a valuable in the middle one. Then generation is done and a second
    /// passes.
    /// </summary>
    private static void PlayLevel(int rooms, bool run)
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
        Add<PlayerAvatar>("Player", Vector3.zero).gameObject.AddComponent<PhotonView>().OwnerActorNr =
            PhotonNetwork.LocalPlayer.ActorNumber;

        Console.WriteLine($"{(run ? "run level" : "shop")} {RunManager.instance.levelsCompleted}: {rooms} room(s)");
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

    /// <summary>One frame, then what the frame made heard: crunches, then investigate points.</summary>
    public static void Frame()
    {
        EngineLoop.Frame(Step);
        foreach (var sound in AudioSource.Played.Skip(_printedSounds))
        {
            Console.WriteLine($"  crunch {sound.Clip?.name} at {sound.Position}, volume {sound.Volume:0.00}");
        }
        _printedSounds = AudioSource.Played.Count;
        var investigations = EnemyDirector.instance!.Investigations;
        foreach (var (position, radius, _) in investigations.Skip(_printedInvestigations))
        {
            Console.WriteLine($"  enemies investigate {position}, radius {radius}");
        }
        _printedInvestigations = investigations.Count;
    }

    private static T Add<T>(string name, Vector3 position) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = position;
        return go.AddComponent<T>();
    }
}
