/*
 * Tests the placement sync and footstep messages between master and clients by driving rooms
 * through PhotonNetwork and injecting events with NetworkedEvent.Receive. Every event the code
 * under test sends is recorded in NetworkedEvent.Sent. The tests take that list's count before
 * acting and look only at later entries named "SharpGlass " plus the event name. A placement
 * payload is a table of the completed-level count and a float array with nine floats per patch,
 * the first three being its position. Host drives level loading, waiting, player moves and whether
 * the master answers requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using REPOLib.Modules;
using UnityEngine;
using Xunit;

namespace SharpGlass.Tests;

public class NetworkTests
{
    /// <summary>
    /// Plays in a room as that actor, with actor 1 as master, once an earlier level's requests for
    /// placements, which go on for up to 10 s, are over.
    /// </summary>
    private static void InRoom(int actor, Action play)
    {
        // The value is discarded; the read runs only for its side effect before the room is
        // joined.
        _ = Loaded.Output;
        Host.Wait(10f);
        PhotonNetwork.JoinRoom(actor, 1);
        try
        {
            play();
        }
        finally
        {
            PhotonNetwork.LeaveRoom();
            // Restored in finally because several tests turn answering off. An assertion failing
            // inside the room would otherwise leave it off for the next test.
            Host.MasterAnswers = true;
        }
    }

    /// <summary>
    /// The prefix match keeps other plug-ins' events out. Skipping the first count entries limits
    /// the result to events sent during the current step.
    /// </summary>
    private static List<(string Name, object Content, ReceiverGroup Receivers, bool Reliable)> SentSince(int count, string name) =>
        NetworkedEvent.Sent.Skip(count).Where(sent => sent.Name == "SharpGlass " + name).ToList();

    private static Hashtable Table(object content) => (Hashtable)content;

    /// <summary>
    /// The level is read at call time, so the payload matches the level that is loaded when it is
    /// built.
    /// </summary>
    private static Hashtable Placements(float[] data) =>
        new() { { "level", RunManager.instance!.levelsCompleted }, { "data", data } };

    [Fact]
    public void ClientAsksTheMasterOnceASecondTenTimesAtMostAndStopsWhenPlacementsArrive()
    {
        InRoom(2, () =>
        {
            Host.MasterAnswers = false;
            var sent = NetworkedEvent.Sent.Count;
            // With the master silent, the request count grows with waiting time. After 2.5 s there
            // are 4 requests, and after 14.5 s in all the count has stopped at 10.
            Host.PlayRunLevel(4);
            Host.Wait(2.5f);
            Assert.Equal(4, SentSince(sent, "RequestPlacements").Count);
            Host.Wait(12f);
            var requests = SentSince(sent, "RequestPlacements");
            Assert.Equal(10, requests.Count);
            Assert.All(requests, request =>
            {
                Assert.Equal((ReceiverGroup.MasterClient, true), (request.Receivers, request.Reliable));
                Assert.Equal(RunManager.instance!.levelsCompleted, Table(request.Content)["level"]);
            });
            // No answer ever came, so the client has placed nothing of its own.
            Assert.Empty(Host.Patches());

            Host.PlayRunLevel(4);
            // Sender 1 is the master, so these placements are accepted. After that, three more
            // seconds pass without a single new request.
            NetworkedEvent.Receive("SharpGlass Placements", Placements(Host.MasterLayout()), 1);
            sent = NetworkedEvent.Sent.Count;
            Host.Wait(3f);
            Assert.Empty(SentSince(sent, "RequestPlacements"));
            Assert.Equal(4, Host.Patches().Length);
        });
    }

    [Fact]
    public void ClientAppliesOnlyTheMastersPlacementsInTheirOrderWithTheMastersHash()
    {
        var masterLog = "";
        var data = Array.Empty<float>();
        InRoom(1, () =>
        {
            var sent = NetworkedEvent.Sent.Count;
            masterLog = Loaded.Capture(() => Host.PlayRunLevel(4));
            data = (float[])Table(SentSince(sent, "Placements").Single().Content)["data"]!;
        });

        InRoom(2, () =>
        {
            Host.MasterAnswers = false;
            Host.PlayRunLevel(4);
            // Actor 3 is not the master, so identical data from it is dropped.
            NetworkedEvent.Receive("SharpGlass Placements", Placements(data), 3);
            Assert.Empty(Host.Patches());

            var clientLog = Loaded.Capture(() =>
                NetworkedEvent.Receive("SharpGlass Placements", Placements(data), 1));
            var patches = Host.Patches().OrderBy(p => p.Index).ToArray();
            Assert.Equal(data.Length / 9, patches.Length);
            for (var i = 0; i < patches.Length; i++)
            {
                // Sorting by Index lines each patch up with its nine-float block, whose first
                // three floats give the position.
                Assert.Equal(new Vector3(data[9 * i], data[9 * i + 1], data[9 * i + 2]), patches[i].transform.position);
            }
            var hash = @"hash=(0x[0-9A-F]{16})";
            // Both logs print the same 16-hex-digit hash, so the client's result matches the
            // master's layout.
            Assert.Equal(Regex.Match(masterLog, hash).Groups[1].Value, Regex.Match(clientLog, hash).Groups[1].Value);

            Host.PlayRunLevel(4);
            // Ten floats are not a multiple of nine, and such a payload leaves the level without
            // patches.
            NetworkedEvent.Receive("SharpGlass Placements", Placements(data.Take(10).ToArray()), 1);
            Host.Wait(.1f);
            Assert.Empty(Host.Patches());
        });
    }

    [Fact]
    public void PlacementsThatArriveBeforeTheLevelIsReadyAreAppliedWhenItIs()
    {
        // A level before, so that the level index changes.
        _ = Loaded.Output;
        Host.PlayRunLevel(4);
        InRoom(2, () =>
        {
            Host.MasterAnswers = false;
            // Starts a level without finishing it, then delivers placements before it is ready.
            // Applying them has to wait until FinishLevel.
            Host.StartLevel(4, true);
            var layout = Host.MasterLayout();
            NetworkedEvent.Receive("SharpGlass Placements", Placements(layout), 1);

            var sent = NetworkedEvent.Sent.Count;
            Host.FinishLevel();
            Assert.Equal(Enumerable.Range(0, layout.Length / 9).Select(i => layout[9 * i]),
                Host.Patches().OrderBy(p => p.Index).Select(p => p.transform.position.x));
            // The placements already held are used, so finishing the level sends no request.
            Assert.Empty(SentSince(sent, "RequestPlacements"));
        });
    }

    [Fact]
    public void MasterAnswersARequestForItsLevelByBroadcastingAndIgnoresOtherLevels()
    {
        InRoom(1, () =>
        {
            Host.PlayRunLevel(4);
            var level = RunManager.instance!.levelsCompleted;
            var sent = NetworkedEvent.Sent.Count;
            // A request naming a different level sends nothing at all.
            NetworkedEvent.Receive("SharpGlass RequestPlacements", new Hashtable { { "level", level + 1 } }, 2);
            Assert.Equal(sent, NetworkedEvent.Sent.Count);

            NetworkedEvent.Receive("SharpGlass RequestPlacements", new Hashtable { { "level", level } }, 2);
            var answer = NetworkedEvent.Sent.Skip(sent).Single();
            // The answer goes to every player, reliably, and carries nine floats for each of the
            // master's patches.
            Assert.Equal(("SharpGlass Placements", ReceiverGroup.All, true), (answer.Name, answer.Receivers, answer.Reliable));
            Assert.Equal(Host.Patches().Length * 9, ((float[])Table(answer.Content)["data"]!).Length);
        });
    }

    [Fact]
    public void ClientFootstepPlaysLocallyAndSendsTheCrunchToOthersAndTheNoiseToTheMaster()
    {
        InRoom(2, () =>
        {
            Host.PlayRunLevel(4);
            var patch = Host.Patches().Single(p => p.Index == 1);
            var sent = NetworkedEvent.Sent.Count;
            var sounds = AudioSource.Played.Count;

            // A sprint over the patch with Index 1 plays its sound locally. It also sends two
            // separate messages: the crunch to others and the noise to the master.
            Host.Cross(patch, Host.Move.Sprint);

            var crunch = SentSince(sent, "Crunch").First();
            Assert.Equal((ReceiverGroup.Others, false), (crunch.Receivers, crunch.Reliable));
            Assert.Equal(1, Table(crunch.Content)["index"]);
            var played = AudioSource.Played[sounds];
            Assert.Equal(patch.transform.position, played.Position);
            // The variant sent is zero-based and the clip names are one-based, so variant v plays
            // a clip ending in "_v+1".
            Assert.EndsWith($"_{(int)Table(crunch.Content)["variant"]! + 1}", played.Clip!.name);
            var noise = SentSince(sent, "Noise").First();
            Assert.Equal((ReceiverGroup.MasterClient, true), (noise.Receivers, noise.Reliable));
            // A sprint maps to action 1 here, and the noise is placed at x = 10.
            Assert.Equal((10f, 1), ((float)Table(noise.Content)["x"]!, (int)Table(noise.Content)["action"]!));
            // This actor is not master, so it investigates nothing itself and leaves that to the
            // master.
            Assert.Empty(EnemyDirector.instance!.Investigations);
        });
    }

    [Fact]
    public void MasterInvestigatesAClientsNoiseWithTheActionsRadiusUnlessTheClientIsFarFromIt()
    {
        InRoom(1, () =>
        {
            Host.PlayRunLevel(4);
            // Player 2 stands at x = 15. A noise at 16 is 1 unit away and is investigated, while
            // one at 20 is 5 units away and is ignored.
            Host.AddPlayer(2, new Vector3(15f, 0f, 0f));
            var investigations = EnemyDirector.instance!.Investigations;

            NetworkedEvent.Receive("SharpGlass Noise", new Hashtable { { "x", 16f }, { "y", 0f }, { "z", 0f }, { "action", 2 } }, 2);
            // Action 2 gives a radius of 20 at the position that was sent.
            Assert.Equal((new Vector3(16f, 0f, 0f), 20f), (investigations.Single().Position, investigations.Single().Radius));

            NetworkedEvent.Receive("SharpGlass Noise", new Hashtable { { "x", 20f }, { "y", 0f }, { "z", 0f }, { "action", 0 } }, 2);
            Assert.Single(investigations);
        });
    }

    [Fact]
    public void RemoteCrunchPlaysTheGivenVariantAtThatPatchAndNothingForAnIndexOutsideTheList()
    {
        _ = Loaded.Output;
        Host.PlayRunLevel(4);
        var patches = Host.Patches();
        var patch = patches.Single(p => p.Index == 1);
        var sounds = AudioSource.Played.Count;

        NetworkedEvent.Receive("SharpGlass Crunch", new Hashtable { { "index", 1 }, { "variant", 2 } }, 2);
        // Index equals the patch count, one past the last patch, so this crunch plays nothing.
        NetworkedEvent.Receive("SharpGlass Crunch", new Hashtable { { "index", patches.Length }, { "variant", 0 } }, 2);

        var played = AudioSource.Played.Skip(sounds).Single();
        Assert.Equal(patch.transform.position, played.Position);
        // Variant 2 selects the third clip.
        Assert.EndsWith("glass_crunch_3", played.Clip!.name);
    }
}
