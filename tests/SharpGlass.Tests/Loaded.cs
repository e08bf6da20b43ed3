using System;
using System.IO;

// The engine's state is static, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SharpGlass.Tests;

/// <summary>
/// The plug-in as the stand-in game loads it, once per test run as BepInEx does once per game, from a
/// working folder with no settings file yet.
/// </summary>
internal static class Loaded
{
    public static readonly string SettingsFile = Path.Combine("BepInEx", "config", "SharpGlass.cfg");
    public static readonly string Output = Load();

    private static string Load()
    {
        if (File.Exists(SettingsFile))
        {
            File.Delete(SettingsFile);
        }
        return Capture(Host.LoadPlugin);
    }

    /// <summary>What the action printed to the console.</summary>
    public static string Capture(Action action)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
