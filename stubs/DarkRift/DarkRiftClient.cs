// Stand-in for the DarkRift 2 client (DarkRift.Client) and an in-process server to talk to (DarkRift.Server,
// a stand-in hook: the real server runs elsewhere). A client connecting to a port reaches the server that
// listens there in this process, whatever the address; with none, the connect fails with a refused socket.
// Connects, messages and server-side drops arrive on the engine loop in a later frame (never inside the
// sending call), in the order they were sent. A local Disconnect raises Disconnected at once.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using DarkRift.Server;
using UnityEngine;

namespace DarkRift.Client
{
    public class MessageReceivedEventArgs : EventArgs
    {
        readonly Message _message;

        internal MessageReceivedEventArgs(Message message, SendMode sendMode) { _message = message; SendMode = sendMode; }

        public ushort Tag => _message.Tag;
        public SendMode SendMode { get; }

        // A new message each call, so each handler may dispose its own.
        public Message GetMessage() => _message.Clone();
    }

    public class DisconnectedEventArgs : EventArgs
    {
        internal DisconnectedEventArgs(bool localDisconnect) => LocalDisconnect = localDisconnect;

        public bool LocalDisconnect { get; }
    }

    public class DarkRiftClient : IDisposable
    {
        object _attempt;
        internal Connection connection;

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<DisconnectedEventArgs> Disconnected;

        public void ConnectInBackground(IPAddress ip, int port, bool noDelay, Action<Exception> callback)
        {
            var attempt = _attempt = new object();
            Connection.Later(() =>
            {
                if (_attempt != attempt) { callback?.Invoke(new SocketException((int)SocketError.OperationAborted)); return; }
                _attempt = null;
                connection = DarkRiftServer.Accept(port, this);
                callback?.Invoke(connection == null ? new SocketException((int)SocketError.ConnectionRefused) : null);
            });
        }

        public bool SendMessage(Message message, SendMode sendMode)
        {
            var c = connection;
            if (c == null) return false;
            var copy = message.Clone();
            Connection.Later(() => { if (c.server.Holds(c)) c.server.handler.MessageReceived(c.id, copy, sendMode); });
            return true;
        }

        public bool Disconnect()
        {
            if (_attempt != null) { _attempt = null; return true; }
            var c = connection;
            if (c == null) return false;
            connection = null;
            Connection.Later(() => { if (c.server.Remove(c)) c.server.handler.ClientDisconnected(c.id); });
            Disconnected?.Invoke(this, new DisconnectedEventArgs(true));
            return true;
        }

        internal void Receive(Message message, SendMode sendMode) => MessageReceived?.Invoke(this, new MessageReceivedEventArgs(message, sendMode));

        internal void Dropped(Connection c)
        {
            if (connection != c) return;
            connection = null;
            Disconnected?.Invoke(this, new DisconnectedEventArgs(false));
        }

        public void Dispose() => Disconnect();
    }
}

namespace DarkRift.Server
{
    using DarkRift.Client;

    // Stand-in hook: what an in-process server (e.g. the matchmaker) is told, always on the engine loop.
    public interface IDarkRiftServerHandler
    {
        void ClientConnected(ushort clientId);
        void MessageReceived(ushort clientId, Message message, SendMode sendMode);
        void ClientDisconnected(ushort clientId);
    }

    // Stand-in hook: a server listening on a port of this process.
    public sealed class DarkRiftServer : IDisposable
    {
        static readonly Dictionary<int, DarkRiftServer> s_Servers = new Dictionary<int, DarkRiftServer>();
        readonly Dictionary<ushort, Connection> _clients = new Dictionary<ushort, Connection>();
        internal readonly IDarkRiftServerHandler handler;
        ushort _nextId;

        static DarkRiftServer() => EngineLoop.ResetHandlers += () => { lock (s_Servers) s_Servers.Clear(); };

        DarkRiftServer(int port, IDarkRiftServerHandler handler) { Port = port; this.handler = handler; }

        public int Port { get; }
        public IReadOnlyCollection<ushort> ClientIds => _clients.Keys;

        public static DarkRiftServer Listen(int port, IDarkRiftServerHandler handler)
        {
            lock (s_Servers)
            {
                if (s_Servers.ContainsKey(port)) throw new SocketException((int)SocketError.AddressAlreadyInUse);
                return s_Servers[port] = new DarkRiftServer(port, handler);
            }
        }

        internal static Connection Accept(int port, DarkRiftClient client)
        {
            DarkRiftServer server;
            lock (s_Servers) if (!s_Servers.TryGetValue(port, out server)) return null;
            var c = new Connection { server = server, client = client, id = server._nextId++ };
            server._clients[c.id] = c;
            server.handler.ClientConnected(c.id);
            return c;
        }

        public bool SendMessage(ushort clientId, Message message, SendMode sendMode)
        {
            if (!_clients.TryGetValue(clientId, out var c)) return false;
            var copy = message.Clone();
            Connection.Later(() => { if (c.client.connection == c) c.client.Receive(copy, sendMode); });
            return true;
        }

        public void Broadcast(Message message, SendMode sendMode, ushort? except = null)
        {
            foreach (var id in new List<ushort>(_clients.Keys))
                if (id != except) SendMessage(id, message, sendMode);
        }

        // Drops a client from the server side; the client sees Disconnected in a later frame.
        public bool Disconnect(ushort clientId)
        {
            if (!_clients.Remove(clientId, out var c)) return false;
            Connection.Later(() => { handler.ClientDisconnected(clientId); c.client.Dropped(c); });
            return true;
        }

        internal bool Holds(Connection c) => _clients.TryGetValue(c.id, out var held) && held == c;
        internal bool Remove(Connection c) => Holds(c) && _clients.Remove(c.id);

        // Stops listening and drops every client.
        public void Dispose()
        {
            lock (s_Servers) if (s_Servers.TryGetValue(Port, out var s) && s == this) s_Servers.Remove(Port);
            foreach (var id in new List<ushort>(_clients.Keys)) Disconnect(id);
        }
    }

    internal sealed class Connection
    {
        internal DarkRiftServer server;
        internal DarkRiftClient client;
        internal ushort id;

        // Runs the action on the engine loop in a frame after the current one; calls keep their order.
        internal static void Later(Action action)
        {
            int frame = Time.frameCount;
            EngineLoop.Register(EnginePhase.EarlyUpdate, () =>
            {
                if (Time.frameCount == frame) return true;
                action();
                return false;
            });
        }
    }
}
