// Stand-in for the media servers behind the Agora (Agora.Rtc) and Tencent TRTC (trtc) stand-ins: in-process
// channels by name, one per service, so that the engines of one process that join the same name see each other.
// Each engine owns a peer; every frame (the engine loop's Update phase, on the main thread) the peer compares what
// the other members send with what its engine last saw and lets the engine raise its SDK's callbacks for the
// differences, then lets it deliver pictures and volumes. Joining and leaving run on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StandIn
{
    // Why a remote track went on or off: it is the first time this peer sees it, the sender changed, this side
    // changed its subscription, or the sender left.
    internal enum Cause { First, Remote, Local, Left }

    // What an engine sends and how it reacts to the others; tracks are numbered by the engine.
    internal interface IRtcClient
    {
        float MicLevel { get; }         // share of full scale, negative when not sending sound
        Color32? Camera { get; }        // the picture sent from the camera, null when none
        Color32? Screen { get; }        // the picture sent from a screen share, null when none
        bool Sends(RtcPeer remote, int track);
        bool Wants(RtcPeer remote, int track);
        void Joined(RtcPeer remote);
        void Left(RtcPeer remote);
        void TrackChanged(RtcPeer remote, int track, bool on, Cause cause);
        void Frame(List<RtcPeer> others);
    }

    internal sealed class RtcPeer
    {
        static readonly Dictionary<string, List<RtcPeer>> s_Channels = new Dictionary<string, List<RtcPeer>>();
        static uint s_LastUid = 100000;

        static RtcPeer() => EngineLoop.ResetHandlers += () => { s_Channels.Clear(); s_LastUid = 100000; };

        internal readonly IRtcClient Client;
        readonly string _service;
        readonly int _tracks;
        readonly Dictionary<RtcPeer, (bool sends, bool wants)[]> _seen = new Dictionary<RtcPeer, (bool, bool)[]>();
        readonly List<Action> _later = new List<Action>();
        bool _closed;

        internal string Room { get; private set; }
        internal string Id { get; private set; }
        internal float JoinedAt { get; private set; }
        internal readonly Dictionary<DeviceKind, StandInDevice> Devices =
            ((DeviceKind[])Enum.GetValues(typeof(DeviceKind))).ToDictionary(k => k, StandInDevices.Default);

        internal RtcPeer(string service, int tracks, IRtcClient client)
        {
            _service = service; _tracks = tracks; Client = client;
            EngineLoop.Register(EnginePhase.Update, Tick);
        }

        internal static uint NextUid() => ++s_LastUid;

        // Runs the action now on the main thread, or posts it there (the SDKs may be called from any thread).
        internal static void OnMain(Action action)
        {
            if (EngineLoop.IsMainThread) action();
            else EngineLoop.Post(action);
        }

        // Queues a callback for the start of this peer's next turn in the loop.
        internal void Later(Action action) => _later.Add(action);

        internal List<RtcPeer> Others =>
            Room != null && s_Channels.TryGetValue(_service + ":" + Room, out var members) ? members.Where(p => p != this).ToList() : new List<RtcPeer>();

        internal void Enter(string room, string id)
        {
            if (_closed) return;
            Exit();
            Room = room; Id = id; JoinedAt = Time.time;
            string key = _service + ":" + room;
            if (!s_Channels.TryGetValue(key, out var members)) s_Channels[key] = members = new List<RtcPeer>();
            members.Add(this);
        }

        internal void Exit()
        {
            if (Room != null && s_Channels.TryGetValue(_service + ":" + Room, out var members)) members.Remove(this);
            Room = null;
            _seen.Clear();
        }

        internal void Close()
        {
            Exit();
            _closed = true;
        }

        internal bool IsOn(RtcPeer remote, int track) => _seen.TryGetValue(remote, out var t) && t[track].sends && t[track].wants;

        internal bool Select(DeviceKind kind, string id)
        {
            var device = StandInDevices.Of(kind).FirstOrDefault(d => d.Id == id);
            if (device == null) return false;
            Devices[kind] = device;
            return true;
        }

        // True when a state has just gone from off to on.
        internal static bool Rose(ref bool last, bool now)
        {
            bool rose = now && !last;
            last = now;
            return rose;
        }

        bool Tick()
        {
            if (_closed) return false;
            var due = _later.ToList();
            _later.Clear();
            due.ForEach(a => a());
            var others = Others;
            foreach (var gone in _seen.Keys.Where(r => !others.Contains(r)).ToList())
            {
                for (int t = 0; t < _tracks; t++)
                    if (IsOn(gone, t)) Client.TrackChanged(gone, t, false, Cause.Left);
                _seen.Remove(gone);
                Client.Left(gone);
            }
            foreach (var remote in others)
            {
                if (Room == null) break;
                bool first = !_seen.TryGetValue(remote, out var tracks);
                if (first)
                {
                    _seen[remote] = tracks = new (bool, bool)[_tracks];
                    Client.Joined(remote);
                }
                for (int t = 0; t < _tracks; t++)
                {
                    var was = tracks[t];
                    var now = (sends: Client.Sends(remote, t), wants: Client.Wants(remote, t));
                    tracks[t] = now;
                    if ((now.sends && now.wants) != (was.sends && was.wants))
                        Client.TrackChanged(remote, t, now.sends && now.wants, first ? Cause.First : now.sends != was.sends ? Cause.Remote : Cause.Local);
                }
            }
            Client.Frame(Others);
            return true;
        }
    }
}
