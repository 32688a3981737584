// Stand-in for the Agora RTC engine (Agora.Rtc, Agora Unity SDK 4.x): RtcEngine.CreateAgoraRtcEngine makes one
// engine per call, i.e. per client, and its channels are the in-process ones of StandIn.RtcPeer. Joining raises
// OnJoinChannelSuccess; the other members of the channel raise OnUserJoined/OnUserOffline. A published stand-in
// microphone reaches the others as remote audio state and volume indications; a published camera or screen share
// as remote video state and one 16x16 I420 picture per frame through the registered IVideoFrameObserver, which
// also gets the local captured pictures; a camera asked for as the low stream of a sender in dual stream mode
// comes at half that size. Callbacks run on the main thread, from the engine loop, as the app's
// handler would re-post them there. Methods return 0 or a negated ERROR_CODE_TYPE, as the SDK does.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;

namespace Agora.Rtc
{
    public static class RtcEngine
    {
        public static IRtcEngine CreateAgoraRtcEngine() => new IRtcEngine();
    }

    public class IRtcEngine : IRtcClient
    {
        const int AudioTrack = 0, VideoTrack = 1;
        const int Ok = 0, InvalidArgument = -(int)ERROR_CODE_TYPE.ERR_INVALID_ARGUMENT;
        const LOCAL_VIDEO_STREAM_STATE VideoStopped = LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_STOPPED;
        const LOCAL_VIDEO_STREAM_STATE Capturing = LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_CAPTURING;

        readonly RtcPeer _peer;
        IRtcEngineEventHandler _handler;
        IVideoFrameObserver _observer;
        IAudioDeviceManager _audioDevices;
        IVideoDeviceManager _videoDevices;
        bool _initialized, _dualStream, _audio = true, _video, _localAudio = true, _localVideo = true, _muteAudio, _muteVideo, _preview;
        bool _publishCamera = true, _publishMicrophone = true, _publishScreen;
        CHANNEL_PROFILE_TYPE _profile;
        CLIENT_ROLE_TYPE? _role;
        uint _uid;
        int _recordingVolume = 100, _volumeInterval;
        float _nextVolumeAt;
        StandInScreen _screen;
        readonly HashSet<uint> _mutedAudio = new HashSet<uint>(), _mutedVideo = new HashSet<uint>(), _lowStreams = new HashSet<uint>();
        LOCAL_AUDIO_STREAM_STATE _micState;
        LOCAL_VIDEO_STREAM_STATE _cameraState, _screenState;

        internal IRtcEngine() => _peer = new RtcPeer("agora", 2, this);

        bool InChannel => _peer.Room != null;
        RtcConnection Connection => new RtcConnection { channelId = _peer.Room, localUid = _uid };
        int Elapsed => (int)((Time.time - _peer.JoinedAt) * 1000);
        bool Broadcaster => (_role ?? (_profile == CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_COMMUNICATION
            ? CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER : CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE)) == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER;
        bool Recording => InChannel && _audio && _localAudio;
        bool CameraOn => _video && _localVideo && (InChannel || _preview);
        bool Publishing => InChannel && Broadcaster && !_muteVideo;
        float Level => StandInDevices.MicrophoneLevel * _recordingVolume / 100f;
        Color32 CameraPicture => _peer.Devices[DeviceKind.Camera].Picture;

        float SentLevel => Recording && Broadcaster && !_muteAudio && _publishMicrophone ? Level : -1;
        Color32? SentCamera => CameraOn && Publishing && _publishCamera ? CameraPicture : (Color32?)null;
        Color32? SentScreen => _screen != null && _video && Publishing && _publishScreen ? _screen.Picture : (Color32?)null;
        float IRtcClient.MicLevel => SentLevel;
        Color32? IRtcClient.Camera => SentCamera;
        Color32? IRtcClient.Screen => SentScreen;

        public int Initialize(RtcEngineContext context)
        {
            if (context == null || string.IsNullOrEmpty(context.appId)) return InvalidArgument;
            _profile = context.channelProfile;
            _initialized = true;
            return Ok;
        }

        public int InitEventHandler(IRtcEngineEventHandler handler)
        {
            _handler = handler;
            return Ok;
        }

        public int RegisterVideoFrameObserver(IVideoFrameObserver observer, OBSERVER_MODE mode = OBSERVER_MODE.RAW_DATA)
        {
            _observer = observer;
            return Ok;
        }

        public int UnRegisterVideoFrameObserver()
        {
            _observer = null;
            return Ok;
        }

        // The stand-in writes no log; any level is accepted.
        public int SetLogLevel(LOG_LEVEL level) => Ok;

        /// <summary>
        /// Only checks that the text parses as a JSON object; the settings in it are ignored in
        /// this stub, while the SDK applies them to the engine.
        /// </summary>
        public int SetParameters(string parameters)
        {
            try { return parameters != null && JToken.Parse(parameters) is JObject ? Ok : InvalidArgument; }
            catch (JsonException) { return InvalidArgument; }
        }

        public int JoinChannel(string token, string channelId, string info = "", uint uid = 0) =>
            JoinChannel(token, channelId, uid, new ChannelMediaOptions());

        public int JoinChannel(string token, string channelId, uint uid, ChannelMediaOptions options)
        {
            if (!_initialized) return -(int)ERROR_CODE_TYPE.ERR_NOT_INITIALIZED;
            if (string.IsNullOrEmpty(channelId)) return InvalidArgument;
            if (InChannel) return -(int)ERROR_CODE_TYPE.ERR_JOIN_CHANNEL_REJECTED;
            UpdateChannelMediaOptions(options);
            RtcPeer.OnMain(() =>
            {
                _uid = uid != 0 ? uid : RtcPeer.NextUid();
                _peer.Enter(channelId, _uid.ToString());
                _peer.Later(() => Raise(h => h.OnJoinChannelSuccess(Connection, Elapsed)));
            });
            return Ok;
        }

        public int LeaveChannel()
        {
            RtcPeer.OnMain(() =>
            {
                if (!InChannel) return;
                var connection = Connection;
                var stats = new RtcStats { duration = (uint)(Time.time - _peer.JoinedAt), userCount = (uint)_peer.Others.Count + 1 };
                _peer.Exit();
                _peer.Later(() => Raise(h => h.OnLeaveChannel(connection, stats)));
            });
            return Ok;
        }

        public int UpdateChannelMediaOptions(ChannelMediaOptions options)
        {
            if (options == null) return InvalidArgument;
            if (options.publishCameraTrack.HasValue()) _publishCamera = options.publishCameraTrack.GetValue();
            if (options.publishMicrophoneTrack.HasValue()) _publishMicrophone = options.publishMicrophoneTrack.GetValue();
            if (options.publishScreenTrack.HasValue()) _publishScreen = options.publishScreenTrack.GetValue();
            return Ok;
        }

        /// <summary>
        /// The role is stored without raising OnClientRoleChanged, which the SDK raises when the
        /// role changes in a channel.
        /// </summary>
        public int SetClientRole(CLIENT_ROLE_TYPE role)
        {
            _role = role;
            return Ok;
        }

        public int EnableAudio() { _audio = true; return Ok; }
        public int EnableVideo() { _video = true; return Ok; }
        public int EnableLocalAudio(bool enabled) { _localAudio = enabled; return Ok; }
        public int EnableLocalVideo(bool enabled) { _localVideo = enabled; return Ok; }
        public int MuteLocalAudioStream(bool mute) { _muteAudio = mute; return Ok; }
        public int MuteLocalVideoStream(bool mute) { _muteVideo = mute; return Ok; }
        public int StartPreview() { _preview = true; return Ok; }
        public int StopPreview() { _preview = false; return Ok; }
        public int MuteRemoteAudioStream(uint uid, bool mute) => Mute(_mutedAudio, uid, mute);
        public int MuteRemoteVideoStream(uint uid, bool mute) => Mute(_mutedVideo, uid, mute);

        static int Mute(HashSet<uint> muted, uint uid, bool mute)
        {
            if (mute) muted.Add(uid);
            else muted.Remove(uid);
            return Ok;
        }

        // Pictures keep their fixed stand-in size, so the encoder and profile settings only get checked.
        public int SetVideoEncoderConfiguration(VideoEncoderConfiguration config) => config == null ? InvalidArgument : Ok;
        /// <summary>
        /// The stream config is ignored in this stub, so the low stream always arrives at half the
        /// frame size; the SDK sizes the low stream from the config.
        /// </summary>
        public int EnableDualStreamMode(bool enabled, SimulcastStreamConfig streamConfig) { _dualStream = enabled; return Ok; }
        public int SetRemoteVideoStreamType(uint uid, VIDEO_STREAM_TYPE streamType)
        {
            if (streamType == VIDEO_STREAM_TYPE.VIDEO_STREAM_LOW) _lowStreams.Add(uid);
            else _lowStreams.Remove(uid);
            return Ok;
        }
        /// <summary>
        /// Profile and scenario are ignored in this stub; the SDK applies them to audio capture and
        /// encoding.
        /// </summary>
        public int SetAudioProfile(AUDIO_PROFILE_TYPE profile, AUDIO_SCENARIO_TYPE scenario = AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_DEFAULT) => Ok;
        /// <summary>
        /// The range is checked but the volume is never applied to the remote user's audio or to
        /// the volume reports in this stub, unlike the SDK, where it changes that user's playback
        /// level.
        /// </summary>
        public int AdjustUserPlaybackSignalVolume(uint uid, int volume) => volume < 0 || volume > 100 ? InvalidArgument : Ok;

        public int AdjustRecordingSignalVolume(int volume)
        {
            if (volume < 0 || volume > 400) return InvalidArgument;
            _recordingVolume = volume;
            return Ok;
        }

        // interval in ms (<= 0 turns the reports off); smoothing and voice detection settings are not modelled.
        public int EnableAudioVolumeIndication(int interval, int smooth, bool reportVad)
        {
            _volumeInterval = interval;
            _nextVolumeAt = Time.time;
            return Ok;
        }

        public IAudioDeviceManager GetAudioDeviceManager() => _audioDevices ??= new IAudioDeviceManager(_peer);
        public IVideoDeviceManager GetVideoDeviceManager() => _videoDevices ??= new IVideoDeviceManager(_peer);

        public ScreenCaptureSourceInfo[] GetScreenCaptureSources(SIZE thumbSize, SIZE iconSize, bool includeScreen) =>
            StandInDevices.Screens.Where(s => includeScreen || !s.IsDisplay).Select(s => new ScreenCaptureSourceInfo
            {
                type = s.IsDisplay ? ScreenCaptureSourceType.ScreenCaptureSourceType_Screen : ScreenCaptureSourceType.ScreenCaptureSourceType_Window,
                sourceId = s.Id,
                sourceName = s.Name,
                thumbImage = Image(s, thumbSize),
                iconImage = s.IsDisplay ? new ThumbImageBuffer() : Image(s, iconSize),
            }).ToArray();

        static ThumbImageBuffer Image(StandInScreen screen, SIZE size)
        {
            var buffer = screen.Thumbnail(size?.width ?? 0, size?.height ?? 0, out int w, out int h);
            return new ThumbImageBuffer { buffer = buffer, length = (uint)buffer.Length, width = (uint)w, height = (uint)h };
        }

        /// <summary>
        /// The region rectangle and capture parameters are ignored by all three screen capture
        /// starts in this stub; the whole source is shared, while the SDK crops to the region and
        /// applies the parameters.
        /// </summary>
        public int StartScreenCaptureByDisplayId(uint displayId, Rectangle regionRect, ScreenCaptureParameters captureParams) =>
            Share(StandInDevices.Screens.FirstOrDefault(s => s.IsDisplay && s.Id == displayId));

        public int StartScreenCaptureByWindowId(ulong windowId, Rectangle regionRect, ScreenCaptureParameters captureParams) =>
            Share(StandInDevices.Screens.FirstOrDefault(s => !s.IsDisplay && s.Id == windowId));

        // The screen rectangle stands for the one display.
        public int StartScreenCaptureByScreenRect(Rectangle screenRect, Rectangle regionRect, ScreenCaptureParameters captureParams) =>
            Share(StandInDevices.Screens.First(s => s.IsDisplay));

        int Share(StandInScreen screen)
        {
            if (screen == null) return InvalidArgument;
            _screen = screen;
            return Ok;
        }

        public int StopScreenCapture()
        {
            _screen = null;
            return Ok;
        }

        // Leaves the channel without callbacks and stops the engine.
        public void Dispose(bool sync = false)
        {
            RtcPeer.OnMain(_peer.Close);
            _handler = null;
            _observer = null;
        }

        void Raise(Action<IRtcEngineEventHandler> callback)
        {
            var handler = _handler;
            if (handler != null) EngineLoop.Guard(() => callback(handler));
        }

        static uint Uid(RtcPeer remote) => ((IRtcEngine)remote.Client)._uid;

        bool IRtcClient.Sends(RtcPeer remote, int track) =>
            track == AudioTrack ? remote.Client.MicLevel >= 0 : remote.Client.Camera != null || remote.Client.Screen != null;

        bool IRtcClient.Wants(RtcPeer remote, int track) =>
            track == AudioTrack ? _audio && !_mutedAudio.Contains(Uid(remote)) : _video && !_mutedVideo.Contains(Uid(remote));

        void IRtcClient.Joined(RtcPeer remote) => Raise(h => h.OnUserJoined(Connection, Uid(remote), Elapsed));

        void IRtcClient.Left(RtcPeer remote) =>
            Raise(h => h.OnUserOffline(Connection, Uid(remote), USER_OFFLINE_REASON_TYPE.USER_OFFLINE_QUIT));

        // A track going on reports STARTING then DECODING (video: with the first frame between); going off, STOPPED.
        // The reason numbers are the same for audio and video.
        void IRtcClient.TrackChanged(RtcPeer remote, int track, bool on, Cause cause)
        {
            uint uid = Uid(remote);
            int reason = cause == Cause.First ? 0 : cause == Cause.Left ? 7 : (cause == Cause.Local ? 3 : 5) + (on ? 1 : 0);
            if (track == AudioTrack)
            {
                foreach (var state in on ? new[] { REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_STARTING, REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_DECODING } : new[] { REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_STOPPED })
                    Raise(h => h.OnRemoteAudioStateChanged(Connection, uid, state, (REMOTE_AUDIO_STATE_REASON)reason, Elapsed));
                return;
            }
            if (!on)
            {
                Raise(h => h.OnRemoteVideoStateChanged(Connection, uid, REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STOPPED, (REMOTE_VIDEO_STATE_REASON)reason, Elapsed));
                return;
            }
            Raise(h => h.OnRemoteVideoStateChanged(Connection, uid, REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STARTING, REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_INTERNAL, Elapsed));
            Raise(h => h.OnFirstRemoteVideoFrame(Connection, uid, StandInDevices.FrameSize, StandInDevices.FrameSize, Elapsed));
            Raise(h => h.OnRemoteVideoStateChanged(Connection, uid, REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING, (REMOTE_VIDEO_STATE_REASON)reason, Elapsed));
        }

        void IRtcClient.Frame(List<RtcPeer> others)
        {
            var mic = !Recording ? LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_STOPPED
                : SentLevel >= 0 ? LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_ENCODING : LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_RECORDING;
            Step(ref _micState, mic, LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_STOPPED, LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_RECORDING,
                s => Raise(h => h.OnLocalAudioStateChanged(Connection, s, LOCAL_AUDIO_STREAM_ERROR.LOCAL_AUDIO_STREAM_ERROR_OK)));
            ReportVideo(VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY, ref _cameraState, CameraOn, SentCamera != null);
            ReportVideo(VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY, ref _screenState, _screen != null, SentScreen != null);

            if (_observer != null)
            {
                if (CameraOn) Capture(CameraPicture, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY);
                if (_screen != null) Capture(_screen.Picture, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY);
                foreach (var remote in others.Where(r => _peer.IsOn(r, VideoTrack)))
                {
                    var picture = remote.Client.Screen ?? remote.Client.Camera;
                    bool low = remote.Client.Screen == null && _lowStreams.Contains(Uid(remote)) && ((IRtcEngine)remote.Client)._dualStream;
                    if (picture != null) EngineLoop.Guard(() => _observer?.OnRenderVideoFrame(_peer.Room, Uid(remote), Picture(picture.Value, low ? 2 : 1)));
                }
            }

            if (_volumeInterval > 0 && InChannel && Time.time >= _nextVolumeAt)
            {
                _nextVolumeAt = Time.time + _volumeInterval / 1000f;
                uint local = Recording ? Volume(Level) : 0;
                Raise(h => h.OnAudioVolumeIndication(Connection, new[] { new AudioVolumeInfo { uid = 0, volume = local, vad = local > 0 ? 1u : 0u } }, 1, (int)local));
                var heard = others.Where(r => _peer.IsOn(r, AudioTrack))
                    .Select(r => new AudioVolumeInfo { uid = Uid(r), volume = Volume(r.Client.MicLevel) }).ToArray();
                Raise(h => h.OnAudioVolumeIndication(Connection, heard, (uint)heard.Length, heard.Length == 0 ? 0 : (int)heard.Max(v => v.volume)));
            }
        }

        static uint Volume(float level) => (uint)Math.Round(Math.Clamp(level, 0f, 1f) * 255);

        void ReportVideo(VIDEO_SOURCE_TYPE source, ref LOCAL_VIDEO_STREAM_STATE last, bool capturing, bool sending)
        {
            var was = last;
            Step(ref last, !capturing ? VideoStopped : sending ? LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_ENCODING : Capturing,
                VideoStopped, Capturing, s => Raise(h => h.OnLocalVideoStateChanged(source, s, LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_OK)));
            if (was == VideoStopped && last != VideoStopped)
                Raise(h => h.OnFirstLocalVideoFrame(source, StandInDevices.FrameSize, StandInDevices.FrameSize, 0));
        }

        // Reports a change of a local state; leaving the stopped state always passes through the started one.
        static void Step<T>(ref T last, T now, T stopped, T started, Action<T> report) where T : struct, Enum
        {
            var was = last;
            if (was.Equals(now)) return;
            last = now;
            if (was.Equals(stopped)) report(started);
            if (!was.Equals(stopped) || !now.Equals(started)) report(now);
        }

        void Capture(Color32 picture, VIDEO_SOURCE_TYPE source) =>
            EngineLoop.Guard(() => _observer?.OnCaptureVideoFrame(Picture(picture), new VideoFrameBufferConfig { type = source }));

        static VideoFrame Picture(Color32 colour, int divisor = 1)
        {
            int size = StandInDevices.FrameSize / divisor;
            var (y, u, v) = StandInDevices.I420(colour, size, size);
            return new VideoFrame { width = size, height = size, yBuffer = y, uBuffer = u, vBuffer = v };
        }
    }

    // Device choice is the engine's own; following the system device means taking the system default.
    public class IAudioDeviceManager
    {
        readonly RtcPeer _peer;

        internal IAudioDeviceManager(RtcPeer peer) => _peer = peer;

        public DeviceInfo[] EnumerateRecordingDevices() => Infos(DeviceKind.Microphone);
        public DeviceInfo[] EnumeratePlaybackDevices() => Infos(DeviceKind.Speaker);
        public int SetRecordingDevice(string deviceId) => _peer.Select(DeviceKind.Microphone, deviceId) ? 0 : -2;
        public int SetPlaybackDevice(string deviceId) => _peer.Select(DeviceKind.Speaker, deviceId) ? 0 : -2;
        public int GetRecordingDevice(ref string deviceId) { deviceId = _peer.Devices[DeviceKind.Microphone].Id; return 0; }
        public int GetPlaybackDevice(ref string deviceId) { deviceId = _peer.Devices[DeviceKind.Speaker].Id; return 0; }
        /// <summary>
        /// Enabling selects the current default once, and passing false changes nothing; the SDK
        /// keeps following later changes of the system default, which this stub does not.
        /// </summary>
        public int FollowSystemRecordingDevice(bool enable) => enable ? SetRecordingDevice(StandInDevices.Default(DeviceKind.Microphone).Id) : 0;
        public int FollowSystemPlaybackDevice(bool enable) => enable ? SetPlaybackDevice(StandInDevices.Default(DeviceKind.Speaker).Id) : 0;

        internal static DeviceInfo[] Infos(DeviceKind kind) =>
            StandInDevices.Of(kind).Select(d => new DeviceInfo { deviceId = d.Id, deviceName = d.Name }).ToArray();
    }

    public class IVideoDeviceManager
    {
        readonly RtcPeer _peer;

        internal IVideoDeviceManager(RtcPeer peer) => _peer = peer;

        public DeviceInfo[] EnumerateVideoDevices() => IAudioDeviceManager.Infos(DeviceKind.Camera);
        public int SetDevice(string deviceIdUTF8) => _peer.Select(DeviceKind.Camera, deviceIdUTF8) ? 0 : -2;
        public int GetDevice(ref string deviceIdUTF8) { deviceIdUTF8 = _peer.Devices[DeviceKind.Camera].Id; return 0; }
    }
}
