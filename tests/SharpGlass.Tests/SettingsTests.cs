/*
 * Starts the game as a separate dotnet process in a fresh temporary folder and checks that the
 * first start writes SharpGlass.cfg with WalkRadius 12 and reports radius 12. After the file is
 * edited to 5, the next start in the same folder reports radius 5 only.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SharpGlass.Tests;

public class SettingsTests
{
    /// <summary>The start command's run, in its own working folder.</summary>
    private static string StartGame(string folder)
    {
        // The argument 4 is passed to Game.dll. The working folder decides where the BepInEx
        // config folder is created.
        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Game.dll")}\" 4")
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true
        };
        using var game = Process.Start(start)!;
        // Output is read to the end before WaitForExit, so a full redirected output buffer cannot
        // block the child process.
        var output = game.StandardOutput.ReadToEnd();
        game.WaitForExit();
        Assert.Equal(0, game.ExitCode);
        return output;
    }

    [Fact]
    public void FirstStartWritesTheDefaultsAndAnEditedWalkRadiusSetsTheRadiusOfAWalk()
    {
        var folder = Directory.CreateTempSubdirectory("sharpglass").FullName;
        var first = StartGame(folder);
        var settings = Path.Combine(folder, "BepInEx", "config", "SharpGlass.cfg");
        Assert.Contains("WalkRadius = 12", File.ReadAllText(settings));
        Assert.Contains("radius 12", first);

        File.WriteAllText(settings, File.ReadAllText(settings).Replace("WalkRadius = 12", "WalkRadius = 5"));
        var second = StartGame(folder);
        Assert.Contains("radius 5", second);
        Assert.DoesNotContain("radius 12", second);
        // Runs only if every assertion passed; a failing run leaves its folder behind.
        Directory.Delete(folder, true);
    }
}
