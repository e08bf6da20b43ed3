/*
 * Checks that loading the plug-in logs three crunch clips, creates GlassManager.Instance and
 * writes the default settings, including the Noise section, to the settings file.
 */
using System.IO;
using Xunit;

namespace SharpGlass.Tests;

public class PluginLoadTests
{
    [Fact]
    public void LoadingThePluginWritesDefaultsLoadsClipsAndCreatesTheManager()
    {
        Assert.Contains("loaded 3 crunch clip(s)", Loaded.Output);
        Assert.NotNull(GlassManager.Instance);
        var text = File.ReadAllText(Loaded.SettingsFile);
        Assert.Contains("[Noise]", text);
        Assert.Contains("WalkRadius = 12", text);
        Assert.Contains("NoiseCooldown = 0.6", text);
        Assert.Contains("Enabled = true", text);
    }
}
