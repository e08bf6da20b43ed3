// Stand-in for Photon (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon) and REPOLib's networked
// events. Outside a room the local player is the master: RaiseAll and RaiseMasterClient reach the
// local handlers and RaiseOthers reaches nobody. The room and the other players are not rebuilt: in a
// room, what goes to the others is kept in NetworkedEvent.Sent, and NetworkedEvent.Receive takes an
// event from another actor.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace ExitGames.Client.Photon
{
    /// <summary>A missing key reads null.</summary>
    public sealed class Hashtable : Dictionary<object, object?>
    {
        public new object? this[object key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }

    public struct SendOptions
    {
        public bool Reliability;

        public static readonly SendOptions SendReliable = new() { Reliability = true };
        public static readonly SendOptions SendUnreliable = new() { Reliability = false };
    }

    public sealed class EventData
    {
        public object? CustomData { get; set; }
        public int Sender { get; set; }
    }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup
    {
        Others,
        All,
        MasterClient
    }

    public sealed class RaiseEventOptions
    {
        public ReceiverGroup Receivers { get; set; }
    }

    public sealed class Player
    {
        public Player(int actorNumber) => ActorNumber = actorNumber;

        public int ActorNumber { get; }
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        private static Player? _master;

        public static bool InRoom => _master != null;
        public static Player LocalPlayer { get; private set; } = new(1);
        public static Player? MasterClient => _master ?? LocalPlayer;
        public static bool IsMasterClient => MasterClient!.ActorNumber == LocalPlayer.ActorNumber;

        /// <summary>Stand-in only: the local player is in a room as that actor, with that master.</summary>
        public static void JoinRoom(int localActor, int masterActor)
        {
            LocalPlayer = new Player(localActor);
            _master = new Player(masterActor);
        }

        public static void LeaveRoom()
        {
            LocalPlayer = new Player(1);
            _master = null;
        }
    }

    public class PhotonView : UnityEngine.MonoBehaviour
    {
        public int OwnerActorNr { get; set; }
    }
}

namespace REPOLib.Modules
{
    public static class NetworkingEvents
    {
        public static readonly RaiseEventOptions RaiseAll = new() { Receivers = ReceiverGroup.All };
        public static readonly RaiseEventOptions RaiseOthers = new() { Receivers = ReceiverGroup.Others };
        public static readonly RaiseEventOptions RaiseMasterClient = new() { Receivers = ReceiverGroup.MasterClient };
    }

    public sealed class NetworkedEvent
    {
        /// <summary>Stand-in only: what the local player sent to the others, in order.</summary>
        public static readonly List<(string Name, object Content, ReceiverGroup Receivers, bool Reliable)> Sent = new();

        private static readonly Dictionary<string, NetworkedEvent> Registered = new();
        private readonly Action<EventData> _handler;

        public NetworkedEvent(string name, Action<EventData> eventAction)
        {
            Name = name;
            _handler = eventAction;
            Registered[name] = this;
        }

        public string Name { get; }

        /// <summary>Stand-in only: the event of that name arrives from another actor.</summary>
        public static void Receive(string name, object content, int senderActor) =>
            Registered[name]._handler(new EventData { CustomData = content, Sender = senderActor });

        public void RaiseEvent(object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendingOptions)
        {
            var receivers = raiseEventOptions.Receivers;
            var toLocalMaster = receivers == ReceiverGroup.MasterClient && PhotonNetwork.IsMasterClient;
            if (PhotonNetwork.InRoom && !toLocalMaster)
            {
                Sent.Add((Name, eventContent, receivers, sendingOptions.Reliability));
            }
            if (receivers == ReceiverGroup.All || toLocalMaster)
            {
                _handler(new EventData { CustomData = eventContent, Sender = PhotonNetwork.LocalPlayer.ActorNumber });
            }
        }
    }
}
