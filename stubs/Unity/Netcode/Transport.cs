// Stand-in for Unity Netcode's NetworkTransport and Unity Transport (UTP), plus the seam beneath
// them: INetLink is the wire the NetworkManager talks through. TcpLink is that wire over TCP:
// length-prefixed messages, one background reader thread per socket feeding a queue that the
// NetworkManager drains on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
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
        /// <summary>Why a peer disconnected, e.g. "MaxConnectionAttempts", "ClosedByRemote".</summary>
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

    /// <summary>TCP wire. The server numbers accepted peers 1, 2, ...; a client's peer is 0. A peer
    /// closed here raises no event; one lost from the other side raises Disconnected.</summary>
    internal sealed class TcpLink : INetLink
    {
        readonly ConcurrentQueue<NetEvent> _events = new ConcurrentQueue<NetEvent>();
        readonly ConcurrentDictionary<ulong, Socket> _peers = new ConcurrentDictionary<ulong, Socket>();
        TcpListener _listener;
        long _lastPeer;
        volatile bool _closed;

        public bool Listen(string address, ushort port)
        {
            try
            {
                _listener = new TcpListener(IPAddress.Parse(address), port);
                _listener.Start();
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[Netcode] Cannot listen on {address}:{port}: {e.Message}");
                return false;
            }
            Run(() =>
            {
                while (!_closed)
                {
                    Socket socket;
                    try { socket = _listener.AcceptSocket(); }
                    catch (Exception) { return; }
                    Add((ulong)Interlocked.Increment(ref _lastPeer), socket);
                }
            });
            return true;
        }

        /// <summary>Tries up to maxConnectAttempts times, each attempt taking connectTimeoutMs.</summary>
        public bool Connect(string address, ushort port, int connectTimeoutMs, int maxConnectAttempts)
        {
            if (!IPAddress.TryParse(address, out var ip)) return false;
            Run(() =>
            {
                for (int i = 0; i < Math.Max(1, maxConnectAttempts) && !_closed; i++)
                {
                    long started = Environment.TickCount64;
                    var socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        if (socket.ConnectAsync(ip, port).Wait(connectTimeoutMs)) { Add(NetworkManager.ServerClientId, socket); return; }
                    }
                    catch (Exception) { }
                    socket.Dispose();
                    long rest = connectTimeoutMs - (Environment.TickCount64 - started);
                    if (rest > 0) Thread.Sleep((int)rest);
                }
                if (!_closed) _events.Enqueue(new NetEvent { Type = NetEventType.Disconnected, Peer = NetworkManager.ServerClientId, Reason = "MaxConnectionAttempts" });
            });
            return true;
        }

        public void Send(ulong peer, byte[] message)
        {
            if (!_peers.TryGetValue(peer, out var socket)) return;
            var frame = new byte[4 + message.Length];
            BitConverter.TryWriteBytes(frame, message.Length);
            message.CopyTo(frame, 4);
            try { socket.Send(frame); }
            catch (Exception) { }   // the reader thread reports the loss
        }

        public void Disconnect(ulong peer)
        {
            if (_peers.TryRemove(peer, out var socket)) socket.Close();
        }

        public bool TryReceive(out NetEvent e) => _events.TryDequeue(out e);

        public void Close()
        {
            _closed = true;
            _listener?.Stop();
            foreach (var peer in new List<ulong>(_peers.Keys)) Disconnect(peer);
        }

        void Add(ulong peer, Socket socket)
        {
            socket.NoDelay = true;
            _peers[peer] = socket;
            if (_closed) { Disconnect(peer); return; }
            _events.Enqueue(new NetEvent { Type = NetEventType.Connected, Peer = peer });
            Run(() => Read(peer, socket));
        }

        void Read(ulong peer, Socket socket)
        {
            try
            {
                using var stream = new NetworkStream(socket, false);
                var header = new byte[4];
                while (true)
                {
                    stream.ReadExactly(header);
                    var data = new byte[BitConverter.ToInt32(header)];
                    stream.ReadExactly(data);
                    _events.Enqueue(new NetEvent { Type = NetEventType.Data, Peer = peer, Data = data });
                }
            }
            catch (Exception) { }
            if (!_peers.TryRemove(new KeyValuePair<ulong, Socket>(peer, socket))) return;
            socket.Close();
            _events.Enqueue(new NetEvent { Type = NetEventType.Disconnected, Peer = peer, Reason = "ClosedByRemote" });
        }

        static void Run(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();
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
        /// <summary>
        /// DisconnectTimeoutMS is only stored here: TcpLink never reads it, so a silent but still
        /// open peer is never dropped. Unity Transport, by contrast, disconnects a peer after this
        /// long without traffic.
        /// </summary>
        public int DisconnectTimeoutMS = 30000;

        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null)
        {
            ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port, ServerListenAddress = listenAddress };
        }

        internal override INetLink Open(bool server)
        {
            // Unity Transport carries its traffic over UDP. This stub instead opens a TcpLink, so
            // every session is a TCP connection with length-prefixed messages.
            var link = new TcpLink();
            var data = ConnectionData;
            bool opened = server
                ? link.Listen(string.IsNullOrEmpty(data.ServerListenAddress) ? data.Address : data.ServerListenAddress, data.Port)
                : link.Connect(data.Address, data.Port, ConnectTimeoutMS, MaxConnectAttempts);
            return opened ? link : null;
        }
    }
}
