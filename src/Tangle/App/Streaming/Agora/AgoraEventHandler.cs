/*
 * Turns Agora engine callbacks into C# events. The engine calls the overridden
 * IRtcEngineEventHandler methods, and each one forwards its arguments, sometimes trimmed, to the
 * matching event. Frame data comes in through the internal OnCaptureVideoFrame and
 * OnRenderVideoFrame, and ReportCameraError lets other code raise the camera failure. A few
 * callbacks also derive something: token error codes raise SecurityFailure, a failed local audio
 * state raises OSAudioFailure, and the local speaker's volume is rescaled to 0–1. Subscribers
 * should unhook from this handler when they are finished, because it outlives a single connection.
 */
using System;
using Agora.Rtc;

namespace Tangle.App.Streaming.Agora
{
    /// <summary>
    /// The engine's callbacks as events, one handler per engine, shared by the connection and its
    /// stream adapters; pictures arrive through the engine's frame observer.
    /// </summary>
    public class AgoraEventHandler : IRtcEngineEventHandler, IStreamEventHandler
    {
        /// <summary>
        /// The width, height and elapsed time are packed into one tuple, and the video source is
        /// dropped.
        /// </summary>
        public event Action<(int width, int height, int elapsed)> FirstLocalVideoFrame;
        public event Action<VideoFrame, VideoFrameBufferConfig> CaptureVideoFrame;
        public event Action<string, uint, VideoFrame> RenderVideoFrame;
        /// <summary>
        /// Receives the channel id, the local uid and the elapsed time taken from the
        /// RtcConnection.
        /// </summary>
        public event Action<string, uint, int> JoinChannelSuccess;
        public event Action<RtcStats> LeaveChannel;
        public event Action<uint, int> RemoteUserJoined;
        public event Action<uint, USER_OFFLINE_REASON_TYPE> RemoteUserOffline;
        public event Action<uint, REMOTE_VIDEO_STATE, REMOTE_VIDEO_STATE_REASON, int> RemoteVideoStateChanged;
        public event Action<uint, REMOTE_AUDIO_STATE, REMOTE_AUDIO_STATE_REASON, int> RemoteAudioStateChanged;
        public event Action<VIDEO_SOURCE_TYPE, LOCAL_VIDEO_STREAM_STATE, LOCAL_VIDEO_STREAM_ERROR> LocalVideoStateChanged;
        public event Action<string> TokenPrivilegeWillExpire;
        /// <summary>
        /// The elapsed time from the engine callback is not passed on.
        /// </summary>
        public event Action<uint, int, int> FirstRemoteVideoFrame;
        /// <summary>
        /// In this class only ReportCameraError raises this event.
        /// </summary>
        public event Action<string, string> CameraFailedToStart;
        public event Action<string, string> OSAudioFailure;
        /// <summary>
        /// Raised only from OnError, for the two token codes below.
        /// </summary>
        public event Action<string> SecurityFailure;
        public event Action<LOCAL_AUDIO_STREAM_STATE, LOCAL_AUDIO_STREAM_ERROR> LocalAudioStateChanged;
        /// <summary>
        /// The local microphone's level, 0 to 1.
        /// </summary>
        public event Action<float> LocalDetectedVolumeChanged;

        // The SDK's token errors (ERR_TOKEN_EXPIRED, ERR_INVALID_TOKEN).
        private const int TokenExpired = 109, InvalidToken = 110;

        private readonly ITangleLogger _logger;

        public AgoraEventHandler(ITangleLogger logger)
        {
            _logger = logger;
        }

        public void ReportCameraError(string loc, string msg) => CameraFailedToStart?.Invoke(loc, msg);

        /// <summary>
        /// Internal, so only code in this assembly, such as the frame observer, can raise the frame
        /// events.
        /// </summary>
        internal void OnCaptureVideoFrame(VideoFrame frame, VideoFrameBufferConfig config) => CaptureVideoFrame?.Invoke(frame, config);
        internal void OnRenderVideoFrame(string channelId, uint uid, VideoFrame frame) => RenderVideoFrame?.Invoke(channelId, uid, frame);

        public override void OnError(int err, string msg)
        {
            _logger.Error($"Agora error {err}: {msg}");
            // Every error is logged, but only an expired or invalid token also becomes a
            // SecurityFailure.
            if (err == TokenExpired || err == InvalidToken)
                SecurityFailure?.Invoke(msg);
        }

        public override void OnJoinChannelSuccess(RtcConnection connection, int elapsed) =>
            JoinChannelSuccess?.Invoke(connection.channelId, connection.localUid, elapsed);
        public override void OnLeaveChannel(RtcConnection connection, RtcStats stats) => LeaveChannel?.Invoke(stats);
        public override void OnUserJoined(RtcConnection connection, uint remoteUid, int elapsed) => RemoteUserJoined?.Invoke(remoteUid, elapsed);
        public override void OnUserOffline(RtcConnection connection, uint remoteUid, USER_OFFLINE_REASON_TYPE reason) =>
            RemoteUserOffline?.Invoke(remoteUid, reason);
        public override void OnTokenPrivilegeWillExpire(RtcConnection connection, string token) => TokenPrivilegeWillExpire?.Invoke(token);

        public override void OnLocalAudioStateChanged(RtcConnection connection, LOCAL_AUDIO_STREAM_STATE state, LOCAL_AUDIO_STREAM_ERROR error)
        {
            // The raw state always goes out first; a failed state additionally raises
            // OSAudioFailure with a fixed reason key and the error's enum name.
            LocalAudioStateChanged?.Invoke(state, error);
            if (state == LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_FAILED)
                OSAudioFailure?.Invoke("AV_AUDIO_FAILURE_REASON", error.ToString());
        }

        public override void OnLocalVideoStateChanged(VIDEO_SOURCE_TYPE source, LOCAL_VIDEO_STREAM_STATE state, LOCAL_VIDEO_STREAM_ERROR errorCode) =>
            LocalVideoStateChanged?.Invoke(source, state, errorCode);
        public override void OnFirstLocalVideoFrame(VIDEO_SOURCE_TYPE source, int width, int height, int elapsed) =>
            FirstLocalVideoFrame?.Invoke((width, height, elapsed));
        public override void OnRemoteAudioStateChanged(RtcConnection connection, uint remoteUid, REMOTE_AUDIO_STATE state, REMOTE_AUDIO_STATE_REASON reason, int elapsed) =>
            RemoteAudioStateChanged?.Invoke(remoteUid, state, reason, elapsed);
        public override void OnRemoteVideoStateChanged(RtcConnection connection, uint remoteUid, REMOTE_VIDEO_STATE state, REMOTE_VIDEO_STATE_REASON reason, int elapsed) =>
            RemoteVideoStateChanged?.Invoke(remoteUid, state, reason, elapsed);
        public override void OnFirstRemoteVideoFrame(RtcConnection connection, uint remoteUid, int width, int height, int elapsed) =>
            FirstRemoteVideoFrame?.Invoke(remoteUid, width, height);

        // Volumes are 0..255; the local user's report has uid 0.
        public override void OnAudioVolumeIndication(RtcConnection connection, AudioVolumeInfo[] speakers, uint speakerNumber, int totalVolume)
        {
            // Remote speakers are skipped; for the local user, a volume of 51 gives 51/255 = 0.2.
            foreach (var speaker in speakers)
                if (speaker.uid == 0)
                    LocalDetectedVolumeChanged?.Invoke(speaker.volume / 255f);
        }
    }
}
