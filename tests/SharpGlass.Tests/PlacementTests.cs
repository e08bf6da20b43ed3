/*
 * Checks where and how many glass patches the master places on a run level, that the shop clears
 * them, that the Enabled setting stops placement, and that the DrawGizmos setting controls
 * scene-view drawing. Settings changed by a test are reset in finally, so later tests see the
 * defaults again.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace SharpGlass.Tests;

public class PlacementTests
{
    [Fact]
    public void MasterPlacesLoggedPatchesSpacedAndClearOfExtractionTruckAndValuable()
    {
        var log = Loaded.Capture(() => Host.PlayRunLevel(4));

        var patches = Host.Patches();
        // The log line reports the patch count, the level, the seed and the layout hash. Count and
        // level are checked against the scene.
        var logged = Regex.Match(log, @"(\d+) patches on level (\d+), seed \d+, hash=0x[0-9A-F]{16}");
        Assert.True(logged.Success, log);
        Assert.Equal(patches.Length, int.Parse(logged.Groups[1].Value));
        Assert.Equal(RunManager.instance!.levelsCompleted, int.Parse(logged.Groups[2].Value));
        Assert.NotEmpty(patches);
        var extraction = UnityEngine.Object.FindObjectsOfType<ExtractionPoint>().Single().transform.position;
        var truck = UnityEngine.Object.FindObjectsOfType<LevelPoint>().Single(p => p.Truck).transform.position;
        // The valuable stands beside a path point, where the plug-in's candidates always fall.
        var valuable = UnityEngine.Object.FindObjectsOfType<ValuableObject>().Single().GetComponent<BoxCollider>()!.bounds;
        foreach (var patch in patches)
        {
            var at = patch.transform.position;
            Assert.True(Vector3.Distance(at, extraction) >= GlassConfig.ExtractionClearance.Value);
            Assert.True(Vector3.Distance(at, truck) >= GlassConfig.TruckClearance.Value);
            // The patch may not fall inside a 1.05 square on x and z around the valuable's
            // collider centre.
            Assert.False(Math.Abs(at.x - valuable.center.x) < 1.05f && Math.Abs(at.z - valuable.center.z) < 1.05f);
            Assert.All(patches.Where(other => other != patch),
                other => Assert.True(Vector3.Distance(at, other.transform.position) >= GlassConfig.MinPatchSpacing.Value));
            // Each patch needs a built mesh with triangles, not just a transform.
            Assert.NotEmpty(patch.GetComponent<MeshFilter>()!.sharedMesh!.triangles);
        }
    }

    [Theory]
    [InlineData(5, 6, 30, 8)] // 6 + RoundToInt(2.5), which rounds to even
    [InlineData(8, 18, 10, 10)] // 18 + 4, capped
    public void PatchCountIsPerLevelPlusHalfTheRoomsUpToTheCap(int rooms, int perLevel, int max, int expected)
    {
        _ = Loaded.Output;
        GlassConfig.PatchesPerLevel.Value = perLevel;
        GlassConfig.MaxPatches.Value = max;
        try
        {
            Host.PlayRunLevel(rooms);
            Assert.Equal(expected, Host.Patches().Length);
        }
        finally
        {
            // These are the defaults the other tests expect.
            GlassConfig.PatchesPerLevel.Value = 18;
            GlassConfig.MaxPatches.Value = 30;
        }
    }

    [Fact]
    public void ShopClearsThePatchesTheNextRunLevelPlacesNewOnesAndDisabledPlacesNone()
    {
        _ = Loaded.Output;
        Host.PlayRunLevel(4);
        var first = Host.Patches().Select(p => p.transform.position).ToList();
        Assert.NotEmpty(first);

        Host.LoadShop();
        Assert.Empty(Host.Patches());

        Host.PlayRunLevel(4);
        var next = Host.Patches().Select(p => p.transform.position).ToList();
        Assert.NotEmpty(next);
        // The second run level lays patches in different spots from the first.
        Assert.NotEqual(first, next);

        GlassConfig.Enabled.Value = false;
        try
        {
            Host.PlayRunLevel(4);
            Assert.Empty(Host.Patches());
        }
        finally
        {
            GlassConfig.Enabled.Value = true;
        }
    }

    [Fact]
    public void SceneViewDrawsOneWireSpherePerPatchOnlyWithDrawGizmos()
    {
        _ = Loaded.Output;
        Host.PlayRunLevel(4);
        EngineLoop.DrawSceneView();
        // DrawGizmos is off by default, so nothing is drawn.
        Assert.Empty(Gizmos.Drawn);

        GlassConfig.DrawGizmos.Value = true;
        try
        {
            EngineLoop.DrawSceneView();
            var patches = Host.Patches();
            Assert.Equal(patches.Length, Gizmos.Drawn.Count);
            Assert.All(patches, patch => Assert.Contains(Gizmos.Drawn,
                drawn => drawn.Center.Equals(patch.transform.position) && drawn.Radius == patch.Radius));
        }
        finally
        {
            GlassConfig.DrawGizmos.Value = false;
        }
    }
}
