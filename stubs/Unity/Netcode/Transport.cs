// Stand-in for Unity Netcode's NetworkTransport and Unity Transport (UTP), plus the seam beneath
// them: INetLink is the wire the NetworkManager talks through. For now the only link is
// NoWireLink (one process: a server nobody reaches, a client that reaches nobody).
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkTransport : MonoBehaviour
    {
        /// <summary>Opens this transport's wire as server or client with its settings; null if it
        /// cannot.</summary>
        internal abstract INetLink Open(bool server);
    }

    internal enum NetEventType { Connected, Data, Disconnected }

    internal struct NetEvent
    {
        public NetEventType Type;
        /// <summary>The remote peer's client id; a client's only peer is the server (0).</summary>
        public ulong Peer;
        public byte[] Data;
        /// <summary>Why a peer disconnected, e.g. "MaxConnectionAttempts", "ClosedByRemote", "Timeout".</summary>
        public string Reason;
    }

    /// <summary>One session's wire. Events are polled on the main thread once per frame.</summary>
    internal interface INetLink
    {
        bool Listen(string address, ushort port);
        bool Connect(string address, ushort port, int connectTimeoutMs, int maxConnectAttempts);
        void Send(ulong peer, byte[] message);
        void Disconnect(ulong peer);
        bool TryReceive(out NetEvent e);
        void Close();
    }

    /// <summary>No wire: listening succeeds with nobody to come, and connecting gives up after
    /// the connect timeout times the attempts, as a client that finds no server.</summary>
    internal sealed class NoWireLink : INetLink
    {
        long _giveUpAt = -1;

        public bool Listen(string address, ushort port) => true;

        public bool Connect(string address, ushort port, int connectTimeoutMs, int maxConnectAttempts)
        {
            _giveUpAt = Environment.TickCount64 + (long)connectTimeoutMs * Math.Max(1, maxConnectAttempts);
            return true;
        }

        public void Send(ulong peer, byte[] message) { }

        public void Disconnect(ulong peer) { }

        public bool TryReceive(out NetEvent e)
        {
            e = new NetEvent { Type = NetEventType.Disconnected, Peer = NetworkManager.ServerClientId, Reason = "MaxConnectionAttempts" };
            if (_giveUpAt < 0 || Environment.TickCount64 < _giveUpAt) return false;
            _giveUpAt = -1;
            return true;
        }

        public void Close() => _giveUpAt = -1;
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        [Serializable]
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
            public string ServerListenAddress;
        }

        public ConnectionAddressData ConnectionData = new ConnectionAddressData { Address = "127.0.0.1", Port = 7777 };
        public int ConnectTimeoutMS = 1000;
        public int MaxConnectAttempts = 60;
        public int DisconnectTimeoutMS = 30000;

        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null)
        {
            ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port, ServerListenAddress = listenAddress };
        }

        internal override INetLink Open(bool server)
        {
            var link = new NoWireLink();
            var data = ConnectionData;
            bool opened = server
                ? link.Listen(string.IsNullOrEmpty(data.ServerListenAddress) ? data.Address : data.ServerListenAddress, data.Port)
                : link.Connect(data.Address, data.Port, ConnectTimeoutMS, MaxConnectAttempts);
            return opened ? link : null;
        }
    }
}
