// Stand-in for Photon (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon) and REPOLib's networked
// events. Outside a room the local player is the master: RaiseAll and RaiseMasterClient reach the
// local handlers and RaiseOthers reaches nobody.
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
        public static bool InRoom { get; private set; }
        public static Player LocalPlayer { get; private set; } = new(1);
        public static Player? MasterClient => InRoom ? null : LocalPlayer;
        public static bool IsMasterClient => MasterClient == LocalPlayer;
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
        private readonly Action<EventData> _handler;

        public NetworkedEvent(string name, Action<EventData> eventAction)
        {
            Name = name;
            _handler = eventAction;
        }

        public string Name { get; }

        public void RaiseEvent(object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendingOptions)
        {
            var toLocal = raiseEventOptions.Receivers == ReceiverGroup.All ||
                          raiseEventOptions.Receivers == ReceiverGroup.MasterClient && PhotonNetwork.IsMasterClient;
            if (toLocal)
            {
                _handler(new EventData { CustomData = eventContent, Sender = PhotonNetwork.LocalPlayer.ActorNumber });
            }
        }
    }
}
