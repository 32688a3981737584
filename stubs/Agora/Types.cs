// Stand-in for the data types, enums and callback classes of the Agora RTC SDK (Agora.Rtc, Agora Unity SDK 4.x),
// with the members and values the app uses. IRtcEngineEventHandler and IVideoFrameObserver are the SDK's callback
// classes: the app derives from them and overrides what it handles.
using System;

namespace Agora.Rtc
{
    public enum ERROR_CODE_TYPE
    {
        ERR_OK = 0, ERR_FAILED = 1, ERR_INVALID_ARGUMENT = 2, ERR_NOT_READY = 3, ERR_NOT_INITIALIZED = 7,
        ERR_JOIN_CHANNEL_REJECTED = 17,
    }

    public enum LOG_LEVEL { LOG_LEVEL_NONE = 0x0000, LOG_LEVEL_INFO = 0x0001, LOG_LEVEL_WARN = 0x0002, LOG_LEVEL_ERROR = 0x0004 }

    public enum CHANNEL_PROFILE_TYPE { CHANNEL_PROFILE_COMMUNICATION = 0, CHANNEL_PROFILE_LIVE_BROADCASTING = 1 }

    public enum CLIENT_ROLE_TYPE { CLIENT_ROLE_BROADCASTER = 1, CLIENT_ROLE_AUDIENCE = 2 }

    public enum AUDIO_PROFILE_TYPE { AUDIO_PROFILE_DEFAULT = 0, AUDIO_PROFILE_SPEECH_STANDARD = 1, AUDIO_PROFILE_MUSIC_STANDARD = 2 }

    public enum AUDIO_SCENARIO_TYPE { AUDIO_SCENARIO_DEFAULT = 0, AUDIO_SCENARIO_CHATROOM = 5, AUDIO_SCENARIO_MEETING = 8 }

    public enum DEGRADATION_PREFERENCE { MAINTAIN_QUALITY = 0, MAINTAIN_FRAMERATE = 1, MAINTAIN_BALANCED = 2 }

    public enum USER_OFFLINE_REASON_TYPE { USER_OFFLINE_QUIT = 0, USER_OFFLINE_DROPPED = 1, USER_OFFLINE_BECOME_AUDIENCE = 2 }

    public enum REMOTE_AUDIO_STATE
    {
        REMOTE_AUDIO_STATE_STOPPED = 0, REMOTE_AUDIO_STATE_STARTING = 1, REMOTE_AUDIO_STATE_DECODING = 2,
        REMOTE_AUDIO_STATE_FROZEN = 3, REMOTE_AUDIO_STATE_FAILED = 4,
    }

    public enum REMOTE_AUDIO_STATE_REASON
    {
        REMOTE_AUDIO_REASON_INTERNAL = 0, REMOTE_AUDIO_REASON_NETWORK_CONGESTION = 1, REMOTE_AUDIO_REASON_NETWORK_RECOVERY = 2,
        REMOTE_AUDIO_REASON_LOCAL_MUTED = 3, REMOTE_AUDIO_REASON_LOCAL_UNMUTED = 4, REMOTE_AUDIO_REASON_REMOTE_MUTED = 5,
        REMOTE_AUDIO_REASON_REMOTE_UNMUTED = 6, REMOTE_AUDIO_REASON_REMOTE_OFFLINE = 7,
    }

    public enum REMOTE_VIDEO_STATE
    {
        REMOTE_VIDEO_STATE_STOPPED = 0, REMOTE_VIDEO_STATE_STARTING = 1, REMOTE_VIDEO_STATE_DECODING = 2,
        REMOTE_VIDEO_STATE_FROZEN = 3, REMOTE_VIDEO_STATE_FAILED = 4,
    }

    public enum REMOTE_VIDEO_STATE_REASON
    {
        REMOTE_VIDEO_STATE_REASON_INTERNAL = 0, REMOTE_VIDEO_STATE_REASON_NETWORK_CONGESTION = 1,
        REMOTE_VIDEO_STATE_REASON_NETWORK_RECOVERY = 2, REMOTE_VIDEO_STATE_REASON_LOCAL_MUTED = 3,
        REMOTE_VIDEO_STATE_REASON_LOCAL_UNMUTED = 4, REMOTE_VIDEO_STATE_REASON_REMOTE_MUTED = 5,
        REMOTE_VIDEO_STATE_REASON_REMOTE_UNMUTED = 6, REMOTE_VIDEO_STATE_REASON_REMOTE_OFFLINE = 7,
    }

    public enum LOCAL_AUDIO_STREAM_STATE
    {
        LOCAL_AUDIO_STREAM_STATE_STOPPED = 0, LOCAL_AUDIO_STREAM_STATE_RECORDING = 1, LOCAL_AUDIO_STREAM_STATE_ENCODING = 2,
        LOCAL_AUDIO_STREAM_STATE_FAILED = 3,
    }

    public enum LOCAL_AUDIO_STREAM_ERROR { LOCAL_AUDIO_STREAM_ERROR_OK = 0, LOCAL_AUDIO_STREAM_ERROR_FAILURE = 1 }

    public enum LOCAL_VIDEO_STREAM_STATE
    {
        LOCAL_VIDEO_STREAM_STATE_STOPPED = 0, LOCAL_VIDEO_STREAM_STATE_CAPTURING = 1, LOCAL_VIDEO_STREAM_STATE_ENCODING = 2,
        LOCAL_VIDEO_STREAM_STATE_FAILED = 3,
    }

    public enum LOCAL_VIDEO_STREAM_ERROR
    {
        LOCAL_VIDEO_STREAM_ERROR_OK = 0, LOCAL_VIDEO_STREAM_ERROR_FAILURE = 1, LOCAL_VIDEO_STREAM_ERROR_DEVICE_NO_PERMISSION = 2,
        LOCAL_VIDEO_STREAM_ERROR_DEVICE_BUSY = 3, LOCAL_VIDEO_STREAM_ERROR_CAPTURE_FAILURE = 4,
        LOCAL_VIDEO_STREAM_ERROR_ENCODE_FAILURE = 5, LOCAL_VIDEO_STREAM_ERROR_CAPTURE_INBACKGROUND = 6,
        LOCAL_VIDEO_STREAM_ERROR_CAPTURE_MULTIPLE_FOREGROUND_APPS = 7, LOCAL_VIDEO_STREAM_ERROR_DEVICE_NOT_FOUND = 8,
        LOCAL_VIDEO_STREAM_ERROR_DEVICE_DISCONNECTED = 9, LOCAL_VIDEO_STREAM_ERROR_DEVICE_INVALID_ID = 10,
        LOCAL_VIDEO_STREAM_ERROR_SCREEN_CAPTURE_WINDOW_MINIMIZED = 11, LOCAL_VIDEO_STREAM_ERROR_SCREEN_CAPTURE_WINDOW_CLOSED = 12,
        LOCAL_VIDEO_STREAM_ERROR_SCREEN_CAPTURE_WINDOW_OCCLUDED = 13, LOCAL_VIDEO_STREAM_ERROR_SCREEN_CAPTURE_WINDOW_NOT_SUPPORTED = 20,
    }

    public enum VIDEO_STREAM_TYPE { VIDEO_STREAM_HIGH = 0, VIDEO_STREAM_LOW = 1 }

    public enum VIDEO_SOURCE_TYPE { VIDEO_SOURCE_CAMERA_PRIMARY = 0, VIDEO_SOURCE_SCREEN_PRIMARY = 2 }

    public enum VIDEO_MIRROR_MODE_TYPE { VIDEO_MIRROR_MODE_AUTO = 0, VIDEO_MIRROR_MODE_ENABLED = 1, VIDEO_MIRROR_MODE_DISABLED = 2 }

    public enum CAMERA_DIRECTION { CAMERA_REAR = 0, CAMERA_FRONT = 1 }

    public enum ScreenCaptureSourceType { ScreenCaptureSourceType_Window = 0, ScreenCaptureSourceType_Screen = 1 }

    // RAW_DATA hands the frames over as byte arrays, the only form the stand-in delivers.
    public enum OBSERVER_MODE { INTPTR = 0, RAW_DATA = 1 }

    public class RtcEngineContext
    {
        public string appId;
        public CHANNEL_PROFILE_TYPE channelProfile;
        public AUDIO_SCENARIO_TYPE audioScenario;
    }

    public class RtcConnection
    {
        public string channelId;
        public uint localUid;
    }

    public class RtcStats
    {
        public uint duration;     // seconds in the channel
        public uint userCount;    // members, this one included
    }

    public class Optional<T>
    {
        private T value;
        private bool hasValue;

        public bool HasValue() => hasValue;
        public T GetValue() => value;
        public void SetValue(T val) { value = val; hasValue = true; }
    }

    // Options left unset keep the engine's current choice.
    public class ChannelMediaOptions
    {
        public Optional<bool> publishCameraTrack = new Optional<bool>();
        public Optional<bool> publishMicrophoneTrack = new Optional<bool>();
        public Optional<bool> publishScreenTrack = new Optional<bool>();
    }

    public class DeviceInfo
    {
        public string deviceName;
        public string deviceId;
    }

    public class AudioVolumeInfo
    {
        public uint uid;      // 0 for the local user
        public uint volume;   // 0..255
        public uint vad;      // 1 when the local user's voice is detected
    }

    public class VideoDimensions
    {
        public int width;
        public int height;
    }

    public class VideoEncoderConfiguration
    {
        public VideoDimensions dimensions = new VideoDimensions();
        public int frameRate;
        public int bitrate;
        public DEGRADATION_PREFERENCE degradationPreference;
        public VIDEO_MIRROR_MODE_TYPE mirrorMode;
    }

    public class SimulcastStreamConfig
    {
        public VideoDimensions dimensions = new VideoDimensions();
        public int framerate;
    }

    public class VideoFormat
    {
        public int width, height, fps;

        public VideoFormat() { }
        public VideoFormat(int width, int height, int fps) { this.width = width; this.height = height; this.fps = fps; }
    }

    public class CameraCapturerConfiguration
    {
        public CAMERA_DIRECTION cameraDirection;
        public VideoFormat format = new VideoFormat();
    }

    public class Rectangle
    {
        public int x, y, width, height;
    }

    public class SIZE
    {
        public int width, height;
    }

    public class ScreenCaptureParameters
    {
        public int frameRate = 5;
        public bool captureMouseCursor = true;
    }

    public class ThumbImageBuffer
    {
        public byte[] buffer = Array.Empty<byte>();   // BGRA
        public uint length;
        public uint width;
        public uint height;
    }

    public class ScreenCaptureSourceInfo
    {
        public ScreenCaptureSourceType type;
        public ulong sourceId;
        public string sourceName;
        public ThumbImageBuffer thumbImage = new ThumbImageBuffer();
        public ThumbImageBuffer iconImage = new ThumbImageBuffer();
    }

    // An I420 picture: Y at full size, U and V at half width and height.
    public class VideoFrame
    {
        public int width;
        public int height;
        public byte[] yBuffer;
        public byte[] uBuffer;
        public byte[] vBuffer;
    }

    public class VideoFrameBufferConfig
    {
        public VIDEO_SOURCE_TYPE type;
    }

    /// <summary>
    /// The class is empty in this stub and can be created with new, unlike the SDK's abstract media
    /// recorder, which declares methods to start and stop a recording and to set an observer.
    /// </summary>
    public class IMediaRecorder
    {
    }

    public class IRtcEngineEventHandler
    {
        public virtual void OnError(int err, string msg) { }
        public virtual void OnJoinChannelSuccess(RtcConnection connection, int elapsed) { }
        public virtual void OnLeaveChannel(RtcConnection connection, RtcStats stats) { }
        public virtual void OnUserJoined(RtcConnection connection, uint remoteUid, int elapsed) { }
        public virtual void OnUserOffline(RtcConnection connection, uint remoteUid, USER_OFFLINE_REASON_TYPE reason) { }
        public virtual void OnTokenPrivilegeWillExpire(RtcConnection connection, string token) { }
        public virtual void OnLocalAudioStateChanged(RtcConnection connection, LOCAL_AUDIO_STREAM_STATE state, LOCAL_AUDIO_STREAM_ERROR error) { }
        public virtual void OnLocalVideoStateChanged(VIDEO_SOURCE_TYPE source, LOCAL_VIDEO_STREAM_STATE state, LOCAL_VIDEO_STREAM_ERROR errorCode) { }
        public virtual void OnFirstLocalVideoFrame(VIDEO_SOURCE_TYPE source, int width, int height, int elapsed) { }
        public virtual void OnRemoteAudioStateChanged(RtcConnection connection, uint remoteUid, REMOTE_AUDIO_STATE state, REMOTE_AUDIO_STATE_REASON reason, int elapsed) { }
        public virtual void OnRemoteVideoStateChanged(RtcConnection connection, uint remoteUid, REMOTE_VIDEO_STATE state, REMOTE_VIDEO_STATE_REASON reason, int elapsed) { }
        public virtual void OnFirstRemoteVideoFrame(RtcConnection connection, uint remoteUid, int width, int height, int elapsed) { }
        // Two reports per period: the local user alone (uid 0), then the remote users heard.
        public virtual void OnAudioVolumeIndication(RtcConnection connection, AudioVolumeInfo[] speakers, uint speakerNumber, int totalVolume) { }
    }

    public class IVideoFrameObserver
    {
        // Local pictures, camera or screen share (config.type says which).
        public virtual bool OnCaptureVideoFrame(VideoFrame videoFrame, VideoFrameBufferConfig config) => true;
        public virtual bool OnRenderVideoFrame(string channelId, uint remoteUid, VideoFrame videoFrame) => true;
    }
}
