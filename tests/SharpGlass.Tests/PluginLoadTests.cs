using System;
using System.IO;
using SharpGlass;
using UnityEngine;
using Xunit;

// The engine's state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharpGlass.Tests;

public class PluginLoadTests
{
    [Fact]
    public void LoadingThePluginWritesDefaultsLoadsClipsAndCreatesTheManager()
    {
        var settings = Path.Combine("BepInEx", "config", "SharpGlass.cfg");
        if (File.Exists(settings))
        {
            File.Delete(settings);
        }
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains("loaded 3 crunch clip(s)", log.ToString());
        Assert.NotNull(GlassManager.Instance);
        var text = File.ReadAllText(settings);
        Assert.Contains("[Noise]", text);
        Assert.Contains("WalkRadius = 12", text);
        Assert.Contains("NoiseCooldown = 0.6", text);
        Assert.Contains("Enabled = true", text);
    }
}
