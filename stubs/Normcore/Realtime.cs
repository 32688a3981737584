// Stand-in for Normal.Realtime.Realtime and NormcoreAppSettings (Normcore): the component that connects a
// Room. On connecting it binds the RealtimeViews of its scene to the room; it raises didConnectToRoom and,
// when a connected room disconnects (Disconnect, or the object being destroyed), didDisconnectFromRoom.
using System;
using System.Linq;
using UnityEngine;

namespace Normal.Realtime
{
    public class NormcoreAppSettings : ScriptableObject { }

    public class Realtime : MonoBehaviour
    {
        public delegate void RealtimeEvent(Realtime realtime);

        public NormcoreAppSettings normcoreAppSettings;

        public event RealtimeEvent didConnectToRoom;
        public event RealtimeEvent didDisconnectFromRoom;

        [NonSerialized] Room _room;

        public Room room
        {
            get
            {
                if (_room != null) return _room;
                _room = new Room();
                _room.connectionStateChanged += OnConnectionStateChanged;
                return _room;
            }
        }

        public bool connecting => room.connecting;
        public bool connected => room.connected;
        public bool disconnected => room.disconnected;
        public int clientID => room.clientID;

        public void Connect(string roomName, Room.ConnectOptions connectOptions = default) => room.Connect(roomName, connectOptions);

        public void Disconnect() => _room?.Disconnect();

        void OnDestroy() => Disconnect();

        void OnConnectionStateChanged(Room changed, Room.ConnectionState previous, Room.ConnectionState state)
        {
            if (state == Room.ConnectionState.Ready)
            {
                var views = room.datastore.views;
                views.didInsertModelForKey += OnViewArrived;
                foreach (var view in SceneViews()) view.Register(this, views);
                didConnectToRoom?.Invoke(this);
            }
            else if (previous == Room.ConnectionState.Ready)
            {
                room.datastore.views.didInsertModelForKey -= OnViewArrived;
                foreach (var view in SceneViews()) view.Bind(null, null);
                didDisconnectFromRoom?.Invoke(this);
            }
        }

        // A view another client added first replaces the one this client offered.
        void OnViewArrived(Collections.StringKeyDictionary<ViewModel> views, string key, ViewModel model, bool remote)
        {
            foreach (var view in SceneViews().Where(v => v.key == key)) view.Bind(this, model);
        }

        RealtimeView[] SceneViews() => gameObject.scene.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<RealtimeView>(true)).ToArray();
    }
}
