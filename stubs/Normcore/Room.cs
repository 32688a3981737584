// Stand-in for Normal.Realtime.Room (Normcore): one client's connection to a room, plus the process-wide
// in-process "server" that stands in for Normcore's cloud. Rooms are found by name; the server keeps its
// own replica of the room's models. Each frame (EarlyUpdate) it lets clients join (a frame or two after
// Connect), handles leaves (models owned by a leaving client with destroyWhenOwnerLeaves vanish, others are
// unowned), and for each client collects its changes through the models' own Write, applies them to its
// replica (refusing writes to models owned by someone else) and hands the accepted changes to the other
// clients through the models' own Read.
using System;
using System.Collections.Generic;
using System.Linq;
using Normal.Realtime.Collections;
using Normal.Realtime.Serialization;
using UnityEngine;

namespace Normal.Realtime
{
    public class Room
    {
        public enum ConnectionState { Error = -1, Disconnected = 0, Connecting = 1, Ready = 2 }

        public struct ConnectOptions
        {
            public RealtimeModel roomModel;
            public string webhookContext;
        }

        public delegate void ConnectionStateChanged(Room room, ConnectionState previousConnectionState, ConnectionState connectionState);
        public event ConnectionStateChanged connectionStateChanged;

        public string name { get; private set; }
        public int clientID { get; internal set; } = -1;
        public ConnectionState connectionState { get; private set; } = ConnectionState.Disconnected;
        public bool connecting => connectionState == ConnectionState.Connecting;
        public bool connected => connectionState == ConnectionState.Ready;
        public bool disconnected => connectionState == ConnectionState.Disconnected || connectionState == ConnectionState.Error;
        // The room's clock: engine time, the same for every client in the process.
        public double time => Time.realtimeSinceStartupAsDouble;
        // The room exchanges changes once per engine frame.
        public double datastoreFrameDuration => EngineLoop.FrameStep;

        internal Datastore datastore;

        public void Connect(string roomName, ConnectOptions connectOptions = default)
        {
            if (!disconnected) Disconnect();
            name = roomName;
            if (string.IsNullOrEmpty(roomName))
            {
                SetState(ConnectionState.Error);
                return;
            }
            datastore = new Datastore(connectOptions.roomModel);
            SetState(ConnectionState.Connecting);
            RoomServer.Join(this);
        }

        public void Disconnect()
        {
            if (disconnected) return;
            RoomServer.Leave(this);
            datastore.Attach(null);
            clientID = -1;
            SetState(ConnectionState.Disconnected);
        }

        internal void SetState(ConnectionState state)
        {
            var previous = connectionState;
            connectionState = state;
            try { connectionStateChanged?.Invoke(this, previous, state); }
            catch (Exception exception) { Debug.LogException(exception); }
        }
    }

    // The synced root of a room: the scene views by key and the model given in ConnectOptions.roomModel.
    sealed class Datastore : RealtimeModel
    {
        internal readonly StringKeyDictionary<ViewModel> views = new StringKeyDictionary<ViewModel>();
        internal readonly RealtimeModel root;
        readonly ModelProperty<StringKeyDictionary<ViewModel>> _viewsProperty;
        readonly ModelProperty<RealtimeModel> _rootProperty;

        internal Datastore(RealtimeModel root) : base(null)
        {
            this.root = root;
            SetChildren(root == null ? new RealtimeModel[] { views } : new[] { views, root });
            _viewsProperty = new ModelProperty<StringKeyDictionary<ViewModel>>(1, views);
            if (root != null) _rootProperty = new ModelProperty<RealtimeModel>(2, root);
        }

        protected override int WriteLength(StreamContext context) => _viewsProperty.WriteLength(context) + (_rootProperty?.WriteLength(context) ?? 0);

        protected override void Write(WriteStream stream, StreamContext context)
        {
            _viewsProperty.Write(stream, context);
            _rootProperty?.Write(stream, context);
        }

        protected override void Read(ReadStream stream, StreamContext context)
        {
            while (stream.ReadNextPropertyID(out var id))
                if (id == 1) _viewsProperty.Read(stream, context);
                else if (id == 2 && _rootProperty != null) _rootProperty.Read(stream, context);
        }
    }

    sealed class RoomServer
    {
        static readonly Dictionary<string, RoomServer> s_Rooms = new Dictionary<string, RoomServer>();
        static bool s_Hooked;

        readonly List<Room> _clients = new List<Room>();
        readonly List<(Room room, int frame)> _joining = new List<(Room, int)>();
        readonly List<int> _left = new List<int>();
        int _nextClientID;
        Datastore _state;

        static RoomServer() => EngineLoop.ResetHandlers += () => { s_Rooms.Clear(); s_Hooked = false; };

        internal static void Join(Room room)
        {
            if (!s_Rooms.TryGetValue(room.name, out var server)) s_Rooms[room.name] = server = new RoomServer();
            server._joining.Add((room, Time.frameCount + 2));
            if (!s_Hooked) EngineLoop.Register(EnginePhase.EarlyUpdate, Pump);
            s_Hooked = true;
        }

        internal static void Leave(Room room)
        {
            if (!s_Rooms.TryGetValue(room.name, out var server)) return;
            server._joining.RemoveAll(j => j.room == room);
            if (server._clients.Remove(room)) server._left.Add(room.clientID);
        }

        static bool Pump()
        {
            foreach (var entry in s_Rooms.ToList())
            {
                try { entry.Value.Step(entry.Key); }
                catch (Exception exception) { Debug.LogException(exception); }
            }
            return true;
        }

        void Step(string name)
        {
            var left = _left.Count > 0;
            foreach (var clientID in _left) _state.OwnerLeft(clientID);
            _left.Clear();
            if (left) Broadcast(null);
            if (left && _clients.Count == 0)
            {
                _state.LastClientLeft();
                _state.WriteTo(new StreamContext());
                if (_state.root?.destroyWhenLastClientLeaves ?? true) _state = null;
            }
            foreach (var (room, frame) in _joining.ToList())
                if (Time.frameCount >= frame && _joining.Remove((room, frame))) Admit(room);
            foreach (var client in _clients.ToList())
                if (_clients.Contains(client)) Exchange(client);
            if (_state == null && _joining.Count == 0) s_Rooms.Remove(name);
        }

        // The first client's models seed the room; a later one gets the room's state without insert events. Either way the
        // client's models now hold what the room holds.
        void Admit(Room room)
        {
            room.clientID = _nextClientID++;
            var local = room.datastore.WriteTo(new StreamContext { fullModel = true });
            if (_state == null)
            {
                _state = new Datastore(room.datastore.root == null ? null : (RealtimeModel)Activator.CreateInstance(room.datastore.root.GetType()));
                _state.ReadFrom(local, new StreamContext { fullModel = true, server = true });
            }
            else room.datastore.ReadFrom(_state.WriteTo(new StreamContext { fullModel = true }), new StreamContext { fullModel = true });
            room.datastore.MarkReceived();
            _clients.Add(room);
            room.datastore.Attach(room);
            room.SetState(Room.ConnectionState.Ready);
        }

        void Exchange(Room client)
        {
            var changes = client.datastore.WriteTo(new StreamContext());
            if (changes.records.Count == 0) return;
            var context = new StreamContext { server = true, sender = client.clientID };
            _state.ReadFrom(changes, context);
            Broadcast(client);
            foreach (var (server, model) in context.corrections.Distinct())
                model.ReadFrom(server.WriteTo(new StreamContext { fullModel = true, shallow = true }), new StreamContext());
            foreach (var answer in context.finish) answer();
        }

        void Broadcast(Room except)
        {
            var changes = _state.WriteTo(new StreamContext());
            if (changes.records.Count == 0) return;
            foreach (var client in _clients.ToList())
                if (client != except && _clients.Contains(client)) client.datastore.ReadFrom(changes, new StreamContext());
        }
    }
}
