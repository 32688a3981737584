/*
 * Declares the 4:3 encoder resolutions and the Agora engine callbacks, as typed C# events, that
 * the streaming classes subscribe to.
 */
using System;
using Agora.Rtc;

namespace Tangle.App.Streaming.Agora
{
    /// <summary>
    /// Each value is the frame width in pixels; ConvertEncoderResToDimensions derives the height as
    /// width × 3/4, for example 640 gives 480.
    /// </summary>
    public enum EncoderResolutions : int
    {
        _320x240 = 320,
        _640x480 = 640,
        _1280x960 = 1280,
        _1920x1440 = 1920,
    }

    public interface IStreamEventHandler
    {
        event Action<(int width, int height, int elapsed)> FirstLocalVideoFrame;
        event Action<VideoFrame, VideoFrameBufferConfig> CaptureVideoFrame;
        event Action<string, uint, VideoFrame> RenderVideoFrame;
        event Action<string, uint, int> JoinChannelSuccess;
        event Action<RtcStats> LeaveChannel;
        event Action<uint, int> RemoteUserJoined;
        event Action<uint, USER_OFFLINE_REASON_TYPE> RemoteUserOffline;
        event Action<uint, REMOTE_VIDEO_STATE, REMOTE_VIDEO_STATE_REASON, int> RemoteVideoStateChanged;
        event Action<uint               , REMOTE_AUDIO_STATE               , REMOTE_AUDIO_STATE_REASON , int> RemoteAudioStateChanged;
        event Action<VIDEO_SOURCE_TYPE, LOCAL_VIDEO_STREAM_STATE, LOCAL_VIDEO_STREAM_ERROR> LocalVideoStateChanged;
        event Action<string> TokenPrivilegeWillExpire;
        event Action<uint, int, int> FirstRemoteVideoFrame;
        event Action<string, string> CameraFailedToStart;
        event Action<string, string> OSAudioFailure;
        event Action<string> SecurityFailure;
    }
}
