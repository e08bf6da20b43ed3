using System.Linq;
using UnityEngine;
using Xunit;

namespace SharpGlass.Tests;

public class FootstepTests
{
    /// <summary>
    /// A patch of a new run level whose crossing, from 2 m before it to 1 m beyond, passes no other
    /// patch.
    /// </summary>
    private static GlassPatch LonePatch()
    {
        // Reading Loaded.Output runs its static initializer, so the plug-in is loaded once before
        // any level is built.
        _ = Loaded.Output;
        while (true)
        {
            Host.PlayRunLevel(4);
            var patches = Host.Patches();
            // Another patch is out of the way when its z is more than its radius plus 0.5 m off
            // this patch's line, or its x is more than both radii plus 4 m away.
            var lone = patches.FirstOrDefault(patch => patches.All(other => other == patch ||
                Mathf.Abs(other.transform.position.z - patch.transform.position.z) > other.Radius + .5f ||
                Mathf.Abs(other.transform.position.x - patch.transform.position.x) > patch.Radius + other.Radius + 4f));
            if (lone != null)
            {
                return lone;
            }
        }
    }

    [Theory]
    [InlineData(Host.Move.Walk, 12f)]
    [InlineData(Host.Move.Sprint, 18f)]
    [InlineData(Host.Move.Jump, 20f)]
    [InlineData(Host.Move.Crouch, 0f)]
    public void CrossingAPatchCrunchesThereAndSendsEnemiesWithTheMovesRadius(Host.Move move, float radius)
    {
        var patch = LonePatch();
        var sounds = AudioSource.Played.Count;

        Host.Cross(patch, move);

        var investigations = EnemyDirector.instance!.Investigations;
        var crunches = AudioSource.Played.Skip(sounds).ToList();
        if (radius == 0f)
        {
            Assert.Empty(investigations);
            Assert.Empty(crunches);
            return;
        }
        // Only the first radius is checked; every investigation must still sit at the patch's
        // centre, one per crunch.
        Assert.Equal(radius, investigations[0].Radius);
        Assert.All(investigations, i => Assert.Equal(patch.transform.position, i.Position));
        Assert.Equal(investigations.Count, crunches.Count);
        Assert.All(crunches, c => Assert.Equal(patch.transform.position, c.Position));
    }

    [Fact]
    public void StepsWithinTheCooldownAndStandingStillMakeNoSound()
    {
        var patch = LonePatch();
        Host.Cross(patch, Host.Move.Walk);
        var times = EnemyDirector.instance!.Investigations.Select(i => i.Time).ToList();
        Assert.True(times.Count >= 2);
        for (var i = 1; i < times.Count; i++)
        {
            Assert.True(times[i] - times[i - 1] >= GlassConfig.NoiseCooldown.Value);
        }

        Host.Walk(patch.transform.position, 2f);
        Host.Wait(.2f);
        var heard = AudioSource.Played.Count;
        Host.Wait(2f);
        Assert.Equal(heard, AudioSource.Played.Count);
    }
}
