using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace SharpGlass;

/// <summary>
/// Entry point that BepInEx loads: binds the settings, loads the clips, registers the network events,
/// creates the manager and hooks the game's level generation.
/// </summary>
[BepInPlugin(Guid, "Sharp Glass", "1.0.0")]
public sealed class Plugin : BaseUnityPlugin
{
    private const string Guid = "SharpGlass";

    internal static ManualLogSource? Log;

    private void Awake()
    {
        Log = Logger;
        GlassConfig.Init(Config);
        GlassAudio.Init();
        GlassNetwork.Init();
        GlassManager.Create();

        // GenerateDone runs when any level finishes generating, so a shop or lobby also reaches
        // OnLevelGenerated and clears the last level's patches.
        var generateDone = GlassReflection.FindType("LevelGenerator")?.GetMethod("GenerateDone",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (generateDone == null)
        {
            Log.LogError("SOLVEREN: LevelGenerator.GenerateDone not found; levels are found by the manager's poll alone.");
            return;
        }

        new Harmony(Guid).Patch(generateDone, postfix: new HarmonyMethod(typeof(Plugin), nameof(GenerateDonePostfix)));
    }

    private static void GenerateDonePostfix() => GlassManager.Instance?.OnLevelGenerated();
}
