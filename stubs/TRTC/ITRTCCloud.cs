// Stand-in for Tencent TRTC's cloud (trtc.ITRTCCloud, the older TRTC Unity API the app calls): rooms are the
// in-process channels of StandIn.RtcPeer. enterRoom raises onEnterRoom; the other members of the room raise
// onRemoteUserEnterRoom/onRemoteUserLeaveRoom and, as they publish, onUserAudioAvailable, onUserVideoAvailable
// (camera, big stream) and onUserSubStreamAvailable (screen share, sub stream). A remote stream started with
// startRemoteView sends one 16x16 BGRA32 picture per frame to its remote render callback; the local camera
// (startLocalPreview) and screen share send theirs to the local render callbacks; onUserVoiceVolume reports the
// stand-in microphones. Callbacks run on the main thread, from the engine loop.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

namespace trtc
{
    public class ITRTCCloud : IRtcClient
    {
        const int AudioTrack = 0, BigTrack = 1, SubTrack = 2;
        const TRTCVideoStreamType Big = TRTCVideoStreamType.TRTCVideoStreamTypeBig, Sub = TRTCVideoStreamType.TRTCVideoStreamTypeSub;

        static readonly List<ITRTCCloud> s_Clouds = new List<ITRTCCloud>();

        static ITRTCCloud() => EngineLoop.ResetHandlers += s_Clouds.Clear;

        readonly RtcPeer _peer;
        readonly ITXDeviceManager _devices;
        readonly List<ITRTCCloudCallback> _callbacks = new List<ITRTCCloudCallback>();
        readonly Dictionary<TRTCVideoStreamType, ITRTCVideoRenderCallback> _localRenders = new Dictionary<TRTCVideoStreamType, ITRTCVideoRenderCallback>();
        readonly Dictionary<(string, TRTCVideoStreamType), ITRTCVideoRenderCallback> _remoteRenders = new Dictionary<(string, TRTCVideoStreamType), ITRTCVideoRenderCallback>();
        readonly HashSet<(string, TRTCVideoStreamType)> _views = new HashSet<(string, TRTCVideoStreamType)>(), _shown = new HashSet<(string, TRTCVideoStreamType)>();
        readonly HashSet<string> _mutedAudio = new HashSet<string>(), _mutedVideo = new HashSet<string>();
        bool _mic, _muteMic, _preview, _muteVideo, _sharing;
        bool _cameraWasOn, _shareWasOn, _bigWasSent, _subWasSent;
        StandInScreen _target;
        int _captureVolume = 100;
        uint _volumeInterval;
        float _nextVolumeAt;

        ITRTCCloud()
        {
            _peer = new RtcPeer("trtc", 3, this);
            _devices = new ITXDeviceManager(_peer);
        }

        bool ShareOn => _sharing && _target != null;
        float Level => StandInDevices.MicrophoneLevel * _captureVolume / 100f;
        Color32 CameraPicture => _peer.Devices[DeviceKind.Camera].Picture;
        float SentLevel => _peer.Room != null && _mic && !_muteMic ? Level : -1;
        Color32? SentCamera => _peer.Room != null && _preview && !_muteVideo ? CameraPicture : (Color32?)null;
        Color32? SentScreen => _peer.Room != null && ShareOn ? _target.Picture : (Color32?)null;
        float IRtcClient.MicLevel => SentLevel;
        Color32? IRtcClient.Camera => SentCamera;
        Color32? IRtcClient.Screen => SentScreen;

        // The SDK keeps one shared cloud per process. Here each call makes one, so that one process can hold several
        // clients, and destroying releases the clouds whose owners have removed their callbacks.
        public static ITRTCCloud getTRTCShareInstance()
        {
            var cloud = new ITRTCCloud();
            s_Clouds.Add(cloud);
            return cloud;
        }

        public static void destroyTRTCShareInstance()
        {
            foreach (var cloud in s_Clouds.Where(c => c._callbacks.Count == 0).ToList())
            {
                RtcPeer.OnMain(cloud._peer.Close);
                s_Clouds.Remove(cloud);
            }
        }

        // The stand-in writes no log and has no experimental switches.
        public void setLogDirPath(string path) { }
        public void setLogLevel(TRTCLogLevel level) { }
        public void callExperimentalAPI(string jsonStr) { }
        /// <summary>
        /// Gives this fixed text, where the SDK gives its own version string.
        /// </summary>
        public string getSDKVersion() => "stand-in";

        public void addCallback(ITRTCCloudCallback callback)
        {
            if (callback != null && !_callbacks.Contains(callback)) _callbacks.Add(callback);
        }

        public void removeCallback(ITRTCCloudCallback callback) => _callbacks.Remove(callback);

        // interval in ms; 0 turns the reports off.
        public void enableAudioVolumeEvaluation(uint interval)
        {
            _volumeInterval = interval;
            _nextVolumeAt = Time.time;
        }

        // Pictures keep their fixed stand-in size, so encoder and network settings change nothing.
        public void setVideoEncoderParam(ref TRTCVideoEncParam param) { }
        public void setNetworkQosParam(ref TRTCNetworkQosParam param) { }

        public ITXDeviceManager getDeviceManager() => _devices;

        static string RoomName(string strRoomId, uint roomId) =>
            !string.IsNullOrEmpty(strRoomId) ? strRoomId : roomId != 0 ? roomId.ToString() : null;

        public void enterRoom(ref TRTCParams param, TRTCAppScene scene)
        {
            string room = RoomName(param.strRoomId, param.roomId), user = param.userId;
            RtcPeer.OnMain(() =>
            {
                var error = room == null ? TXLiteAVError.ERR_ROOM_ID_INVALID
                    : string.IsNullOrEmpty(user) ? TXLiteAVError.ERR_USER_ID_INVALID : TXLiteAVError.ERR_NULL;
                if (error == TXLiteAVError.ERR_NULL) _peer.Enter(room, user);
                _peer.Later(() =>
                {
                    if (error != TXLiteAVError.ERR_NULL) Raise(c => c.onError(error, "enterRoom: " + error, IntPtr.Zero));
                    Raise(c => c.onEnterRoom(error != TXLiteAVError.ERR_NULL ? (int)error : Math.Max(1, (int)((Time.time - _peer.JoinedAt) * 1000))));
                });
            });
        }

        public void exitRoom() => RtcPeer.OnMain(() =>
        {
            if (_peer.Room == null) return;
            _peer.Exit();
            _peer.Later(() => Raise(c => c.onExitRoom(0)));
        });

        public void switchRoom(TRTCSwitchRoomConfig config)
        {
            string room = RoomName(config.strRoomId, config.roomId);
            RtcPeer.OnMain(() =>
            {
                bool ok = room != null && _peer.Room != null;
                if (ok) _peer.Enter(room, _peer.Id);
                _peer.Later(() => Raise(c => c.onSwitchRoom(ok ? TXLiteAVError.ERR_NULL : TXLiteAVError.ERR_ROOM_ID_INVALID, ok ? "" : "switchRoom: not in a room or no room id")));
            });
        }

        public void startLocalAudio(TRTCAudioQuality quality) => _mic = true;
        public void stopLocalAudio() => _mic = false;
        public void muteLocalAudio(bool mute) => _muteMic = mute;
        public void setAudioCaptureVolume(int volume) => _captureVolume = Math.Clamp(volume, 0, 150);
        public void muteRemoteAudio(string userId, bool mute) => Mute(_mutedAudio, userId, mute);
        // There is no playout to turn down.
        public void setRemoteAudioVolume(string userId, int volume) { }

        /// <summary>
        /// frontCamera and view are ignored, so nothing is drawn on the view object, unlike the
        /// SDK, which renders the preview there. The picture reaches only a local render callback.
        /// </summary>
        public void startLocalPreview(bool frontCamera, GameObject view) => _preview = true;
        public void stopLocalPreview() => _preview = false;
        public void muteLocalVideo(bool mute) => _muteVideo = mute;
        /// <summary>
        /// The view object is ignored here as well. The remote picture reaches only a render
        /// callback set for that user and stream, while the SDK draws it on the view.
        /// </summary>
        public void startRemoteView(string userId, TRTCVideoStreamType streamType, GameObject view) => _views.Add((userId, streamType));
        public void stopRemoteView(string userId, TRTCVideoStreamType streamType) => _views.Remove((userId, streamType));
        public void muteRemoteVideoStream(string userId, bool mute) => Mute(_mutedVideo, userId, mute);

        static void Mute(HashSet<string> muted, string userId, bool mute)
        {
            if (mute) muted.Add(userId);
            else muted.Remove(userId);
        }

        // Pictures always come as BGRA32 buffers; a null callback unregisters.
        public int setLocalVideoRenderCallback(TRTCVideoStreamType streamType, TRTCVideoPixelFormat pixelFormat,
            TRTCVideoBufferType bufferType, ITRTCVideoRenderCallback callback) => SetRender(_localRenders, streamType, callback);

        public int setRemoteVideoRenderCallback(string userId, TRTCVideoStreamType streamType, TRTCVideoPixelFormat pixelFormat,
            TRTCVideoBufferType bufferType, ITRTCVideoRenderCallback callback) => SetRender(_remoteRenders, (userId, streamType), callback);

        static int SetRender<TKey>(Dictionary<TKey, ITRTCVideoRenderCallback> renders, TKey key, ITRTCVideoRenderCallback callback)
        {
            if (callback == null) renders.Remove(key);
            else renders[key] = callback;
            return 0;
        }

        public TRTCScreenCaptureSourceInfo[] getScreenCaptureSources(int thumbnailWidth, int thumbnailHeight) =>
            StandInDevices.Screens.Select(s =>
            {
                var thumb = s.Thumbnail(thumbnailWidth, thumbnailHeight, out int w, out int h);
                return new TRTCScreenCaptureSourceInfo
                {
                    type = s.IsDisplay ? TRTCScreenCaptureSourceType.TRTCScreenCaptureSourceTypeScreen : TRTCScreenCaptureSourceType.TRTCScreenCaptureSourceTypeWindow,
                    sourceId = new IntPtr(s.Id),
                    sourceName = s.Name,
                    thumbBGRA = new TRTCImageBuffer { buffer = thumb, length = (uint)thumb.Length, width = (uint)w, height = (uint)h },
                };
            }).ToArray();

        /// <summary>
        /// captureRect and property are ignored, so the whole source is shared, unlike the SDK,
        /// which captures only the given region when the rectangle is not empty.
        /// </summary>
        public void selectScreenCaptureTarget(TRTCScreenCaptureSourceInfo source, Rect captureRect, TRTCScreenCaptureProperty property) =>
            _target = StandInDevices.Screens.FirstOrDefault(s => s.Id == source.sourceId.ToInt64()
                && s.IsDisplay == (source.type == TRTCScreenCaptureSourceType.TRTCScreenCaptureSourceTypeScreen));

        // The share goes out on the sub stream, the one the app asks for; it needs a selected target.
        public void startScreenCapture(TRTCVideoStreamType streamType, ref TRTCVideoEncParam param) => _sharing = true;
        public void stopScreenCapture() => _sharing = false;

        void Raise(Action<ITRTCCloudCallback> callback)
        {
            foreach (var c in _callbacks.ToList()) EngineLoop.Guard(() => callback(c));
        }

        bool IRtcClient.Sends(RtcPeer remote, int track) =>
            track == AudioTrack ? remote.Client.MicLevel >= 0 : (track == BigTrack ? remote.Client.Camera : remote.Client.Screen) != null;

        // Availability is the sender's publishing; muting a remote user only stops what reaches this side.
        bool IRtcClient.Wants(RtcPeer remote, int track) => true;

        void IRtcClient.Joined(RtcPeer remote) => Raise(c => c.onRemoteUserEnterRoom(remote.Id));

        void IRtcClient.Left(RtcPeer remote)
        {
            _views.RemoveWhere(v => v.Item1 == remote.Id);
            Raise(c => c.onRemoteUserLeaveRoom(remote.Id, 0));
        }

        void IRtcClient.TrackChanged(RtcPeer remote, int track, bool on, Cause cause)
        {
            if (track == AudioTrack) Raise(c => c.onUserAudioAvailable(remote.Id, on));
            else if (track == BigTrack) Raise(c => c.onUserVideoAvailable(remote.Id, on));
            else Raise(c => c.onUserSubStreamAvailable(remote.Id, on));
        }

        void IRtcClient.Frame(List<RtcPeer> others)
        {
            int size = StandInDevices.FrameSize;
            if (RtcPeer.Rose(ref _cameraWasOn, _preview))
            {
                Raise(c => c.onCameraDidReady());
                Raise(c => c.onFirstVideoFrame("", Big, size, size));
            }
            if (RtcPeer.Rose(ref _shareWasOn, ShareOn)) Raise(c => c.onScreenCaptureStarted());
            if (RtcPeer.Rose(ref _bigWasSent, SentCamera != null)) Raise(c => c.onSendFirstLocalVideoFrame(Big));
            if (RtcPeer.Rose(ref _subWasSent, SentScreen != null)) Raise(c => c.onSendFirstLocalVideoFrame(Sub));

            if (_preview) Render(_localRenders, Big, "", Big, CameraPicture);
            if (ShareOn) Render(_localRenders, Sub, "", Sub, _target.Picture);
            foreach (var remote in others)
                foreach (var (track, type) in new[] { (BigTrack, Big), (SubTrack, Sub) })
                {
                    var key = (remote.Id, type);
                    var picture = track == BigTrack ? remote.Client.Camera : remote.Client.Screen;
                    if (!_peer.IsOn(remote, track) || !_views.Contains(key) || _mutedVideo.Contains(remote.Id) || picture == null)
                    {
                        _shown.Remove(key);
                        continue;
                    }
                    if (_shown.Add(key)) Raise(c => c.onFirstVideoFrame(remote.Id, type, size, size));
                    Render(_remoteRenders, key, remote.Id, type, picture.Value);
                }

            if (_volumeInterval > 0 && Time.time >= _nextVolumeAt)
            {
                _nextVolumeAt = Time.time + _volumeInterval / 1000f;
                var heard = others.Where(r => _peer.IsOn(r, AudioTrack) && !_mutedAudio.Contains(r.Id))
                    .Select(r => new TRTCVolumeInfo { userId = r.Id, volume = Volume(r.Client.MicLevel) });
                var volumes = (_mic ? heard.Prepend(new TRTCVolumeInfo { userId = "", volume = Volume(Level) }) : heard).ToArray();
                Raise(c => c.onUserVoiceVolume(volumes, (uint)volumes.Length, volumes.Length == 0 ? 0 : volumes.Max(v => v.volume)));
            }
        }

        static uint Volume(float level) => (uint)Math.Round(Math.Clamp(level, 0f, 1f) * 100);

        static void Render<TKey>(Dictionary<TKey, ITRTCVideoRenderCallback> renders, TKey key, string userId, TRTCVideoStreamType type, Color32 picture)
        {
            if (!renders.TryGetValue(key, out var callback)) return;
            int size = StandInDevices.FrameSize;
            var frame = new TRTCVideoFrame { data = StandInDevices.Bgra(picture, size, size), width = (uint)size, height = (uint)size };
            EngineLoop.Guard(() => callback.onRenderVideoFrame(userId, type, frame));
        }
    }

    public class ITXDeviceManager
    {
        readonly RtcPeer _peer;

        internal ITXDeviceManager(RtcPeer peer) => _peer = peer;

        public ITXDeviceInfo[] GetDevicesList(TXMediaDeviceType type) => StandInDevices.Of(Kind(type));

        public int SetCurrentDevice(TXMediaDeviceType type, string deviceId) =>
            Kind(type) is DeviceKind kind && _peer.Select(kind, deviceId) ? 0 : -1;

        public ITXDeviceInfo GetCurrentDevice(TXMediaDeviceType type) => Kind(type) is DeviceKind kind ? _peer.Devices[kind] : null;

        static DeviceKind? Kind(TXMediaDeviceType type) => type switch
        {
            TXMediaDeviceType.TXMediaDeviceTypeMic => DeviceKind.Microphone,
            TXMediaDeviceType.TXMediaDeviceTypeSpeaker => DeviceKind.Speaker,
            TXMediaDeviceType.TXMediaDeviceTypeCamera => DeviceKind.Camera,
            _ => null,
        };
    }
}
