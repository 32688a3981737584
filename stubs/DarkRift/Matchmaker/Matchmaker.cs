// Stand-in for the DarkRift matchmaker server that the client logs in to for shared cursors (a separate
// server program in the real setup), listening on a port of this process through DarkRiftServer.Listen.
// It assigns each log-in a session id and keeps one cursor per logged-in client: a cursor provider's
// connect gets every cursor, a state change request is answered and passed on, position updates naming
// the sender's session are passed on, and the other clients hear of log-ins and disconnects.
using System;
using System.Collections.Generic;
using System.Linq;
using DarkRift.Server;
using static DarkRift.Matchmaker.Protocol;

namespace DarkRift.Matchmaker
{
    public sealed class MatchmakerServer : IDarkRiftServerHandler, IDisposable
    {
        sealed class Client
        {
            public bool loggedIn, visible;
            public uint userId;
            public string sessionId;
            public float x, y;
        }

        readonly Dictionary<ushort, Client> _clients = new Dictionary<ushort, Client>();
        readonly DarkRiftServer _server;

        MatchmakerServer(int port) => _server = DarkRiftServer.Listen(port, this);

        // Stand-in hook: the program starts the matchmaker on the port of its matchmaker server URI.
        public static MatchmakerServer Start(int port) => new MatchmakerServer(port);

        public void Dispose() => _server.Dispose();

        public void ClientConnected(ushort clientId) => _clients[clientId] = new Client();

        public void ClientDisconnected(ushort clientId)
        {
            if (_clients.Remove(clientId, out var client) && client.loggedIn)
                SendToOthers(clientId, Tag.ClientDisconnectedAlert, new ProtoWriter().Uint(ClientDisconnectedAlert.TangleUserId, client.userId), SendMode.Reliable);
        }

        public void MessageReceived(ushort clientId, Message message, SendMode sendMode)
        {
            if (!_clients.TryGetValue(clientId, out var client)) return;
            ProtoFields fields;
            using (var reader = message.GetReader()) fields = new ProtoFields(reader.ReadBytes());

            // Everything but the log-in needs a logged-in client.
            var tag = (Tag)message.Tag;
            if (tag != Tag.LogInRequest && !client.loggedIn) return;
            switch (tag)
            {
                case Tag.LogInRequest:
                    if (client.loggedIn || !uint.TryParse(fields.String(LogInRequest.UniqueIdentifier), out client.userId)) return;
                    client.loggedIn = true;
                    client.sessionId = Guid.NewGuid().ToString();
                    Send(clientId, Tag.LogInResponse, new ProtoWriter()
                        .String(LogInResponse.AssignedSessionId, client.sessionId)
                        .Uint(LogInResponse.RequestId, fields.Uint(LogInRequest.RequestId)), SendMode.Reliable);
                    SendToOthers(clientId, Tag.ClientLoggedInAlert, new ProtoWriter()
                        .Uint(ClientLoggedInAlert.TangleUserId, client.userId)
                        .String(ClientLoggedInAlert.SessionId, client.sessionId), SendMode.Reliable);
                    break;
                case Tag.CursorProviderConnectRequest:
                    var response = new ProtoWriter();
                    foreach (var cursor in _clients.Values.Where(c => c.loggedIn))
                        response.Message(CursorProviderConnectResponse.CursorStates, new ProtoWriter()
                            .String(CursorProviderConnectResponse.MapKey, cursor.sessionId)
                            .Message(CursorProviderConnectResponse.MapValue, CursorData(cursor)));
                    Send(clientId, Tag.CursorProviderConnectResponse,
                        response.Uint(CursorProviderConnectResponse.RequestId, fields.Uint(CursorProviderConnectRequest.RequestId)), SendMode.Reliable);
                    break;
                case Tag.CursorStateChangeRequest:
                    client.visible = fields.Bool(CursorStateChangeRequest.IsCursorVisible);
                    client.x = fields.Float(CursorStateChangeRequest.CursorX);
                    client.y = fields.Float(CursorStateChangeRequest.CursorY);
                    Send(clientId, Tag.CursorStateChangeResponse,
                        new ProtoWriter().Uint(CursorStateChangeResponse.RequestId, fields.Uint(CursorStateChangeRequest.RequestId)), SendMode.Reliable);
                    AlertCursor(clientId, client, SendMode.Reliable);
                    break;
                case Tag.CursorStateChangeUpdate:
                    // A client moves only its own cursor, named by the session id it was assigned.
                    if (fields.String(CursorStateChangeUpdate.TangleSessionId) != client.sessionId) return;
                    client.x = fields.Float(CursorStateChangeUpdate.CursorX);
                    client.y = fields.Float(CursorStateChangeUpdate.CursorY);
                    AlertCursor(clientId, client, sendMode);
                    break;
            }
        }

        static ProtoWriter CursorData(Client client) => new ProtoWriter()
            .Uint(ClientCursorData.TangleUserId, client.userId)
            .String(ClientCursorData.TangleSessionId, client.sessionId)
            .Float(ClientCursorData.CursorX, client.x)
            .Float(ClientCursorData.CursorY, client.y)
            .Bool(ClientCursorData.IsCursorVisible, client.visible);

        void AlertCursor(ushort clientId, Client client, SendMode sendMode) =>
            SendToOthers(clientId, Tag.CursorStateChangeAlert, new ProtoWriter().Message(CursorStateChangeAlert.CursorData, CursorData(client)), sendMode);

        void SendToOthers(ushort clientId, Tag tag, ProtoWriter body, SendMode sendMode)
        {
            foreach (var other in _clients.Where(c => c.Key != clientId && c.Value.loggedIn).Select(c => c.Key).ToList())
                Send(other, tag, body, sendMode);
        }

        void Send(ushort clientId, Tag tag, ProtoWriter body, SendMode sendMode)
        {
            using var writer = DarkRiftWriter.Create();
            writer.Write(body.ToArray());
            using var message = Message.Create((ushort)tag, writer);
            _server.SendMessage(clientId, message, sendMode);
        }
    }
}
