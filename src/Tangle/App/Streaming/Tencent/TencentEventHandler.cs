/*
 * Adapts the TRTC cloud callback interface into plain .NET events that the rest of the app can
 * subscribe to. Each callback forwards its arguments, turning the string user ids into uint values
 * with uint.Parse. A few callbacks also translate their data: errors are logged and sorted into
 * camera or microphone failures, and camera streams are tagged big or sub. Local first-frame
 * notices are split from remote ones, and volumes are rescaled.
 */
using System;
using trtc;

namespace Tangle.App.Streaming.Tencent
{
    /// <summary>
    /// The TRTC cloud's callbacks as events. TRTC names users by the string of their numeric id.
    /// </summary>
    public class TencentEventHandler : ITRTCCloudCallback
    {
        public event Action<string, string> OSAudioFailure;
        public event Action<string, string> CameraFailedToStart;
        public event Action<int> JoinChannelSuccess;
        public event Action<int> LeaveChannel;
        public event Action<int, string> SecurityFailure;
        public event Action<int, string> SwitchRoom;
        public event Action<int, string> StartPublishing;
        public event Action<int, string> StopPublishing;
        public event Action<uint> RemoteUserJoined;
        public event Action<uint, int> RemoteUserOffline;
        public event Action<uint, bool> UserAudioAvailable;
        public event Action<float> LocalDetectedVolumeChanged;
        public event Action<uint, bool, TRTCVideoStreamType> RemoteVideoAvailable;
        public event Action<uint, TRTCVideoStreamType, int, int> FirstRemoteVideoFrame;
        public event Action<TRTCVideoStreamType> FirstLocalVideoFrame;
        public event Action ScreenCaptureStarted;
        public event Action CameraReady;
        public event Action EncodingStarted;

        private readonly ITangleLogger _logger;

        public TencentEventHandler(ITangleLogger logger)
        {
            _logger = logger;
        }

        public void onError(TXLiteAVError errCode, string errMsg, IntPtr arg)
        {
            // Every error is logged, but only camera and microphone start failures become events.
            // Each is paired with a fixed reason key and TRTC's message.
            _logger.Error($"TRTC error {errCode}: {errMsg}");
            if (errCode == TXLiteAVError.ERR_CAMERA_START_FAIL)
                CameraFailedToStart?.Invoke("AV_VIDEO_FAILURE_REASON", errMsg);
            else if (errCode == TXLiteAVError.ERR_MIC_START_FAIL)
                OSAudioFailure?.Invoke("AV_AUDIO_FAILURE_REASON", errMsg);
        }

        public void onEnterRoom(int result) => JoinChannelSuccess?.Invoke(result);
        public void onExitRoom(int reason) => LeaveChannel?.Invoke(reason);
        public void onSwitchRoom(TXLiteAVError errCode, string errMsg) => SwitchRoom?.Invoke((int)errCode, errMsg);
        /// <summary>
        /// uint.Parse requires the id to be a decimal string within uint range; otherwise it throws
        /// here, inside the callback.
        /// </summary>
        public void onRemoteUserEnterRoom(string userId) => RemoteUserJoined?.Invoke(uint.Parse(userId));
        public void onRemoteUserLeaveRoom(string userId, int reason) => RemoteUserOffline?.Invoke(uint.Parse(userId), reason);
        /// <summary>
        /// The main camera stream is reported as TRTCVideoStreamTypeBig, and the sub stream below
        /// as TRTCVideoStreamTypeSub. Both go through one RemoteVideoAvailable event.
        /// </summary>
        public void onUserVideoAvailable(string userId, bool available) =>
            RemoteVideoAvailable?.Invoke(uint.Parse(userId), available, TRTCVideoStreamType.TRTCVideoStreamTypeBig);
        public void onUserSubStreamAvailable(string userId, bool available) =>
            RemoteVideoAvailable?.Invoke(uint.Parse(userId), available, TRTCVideoStreamType.TRTCVideoStreamTypeSub);
        public void onUserAudioAvailable(string userId, bool available) => UserAudioAvailable?.Invoke(uint.Parse(userId), available);

        // An empty user id is the local camera, whose first frame is reported by onCameraDidReady.
        public void onFirstVideoFrame(string userId, TRTCVideoStreamType streamType, int width, int height)
        {
            if (!string.IsNullOrEmpty(userId))
                FirstRemoteVideoFrame?.Invoke(uint.Parse(userId), streamType, width, height);
        }

        /// <summary>
        /// Each first local frame raises two events: one carrying the stream type, and
        /// EncodingStarted without it.
        /// </summary>
        public void onSendFirstLocalVideoFrame(TRTCVideoStreamType streamType)
        {
            FirstLocalVideoFrame?.Invoke(streamType);
            EncodingStarted?.Invoke();
        }

        public void onCameraDidReady() => CameraReady?.Invoke();

        // Volumes are 0..100; the local user's entry has an empty user id.
        public void onUserVoiceVolume(TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume)
        {
            // Only the entry with an empty id, the local user, is forwarded. For example, a volume
            // of 50 becomes 0.5. Remote users' entries are ignored.
            foreach (var info in userVolumes)
                if (string.IsNullOrEmpty(info.userId))
                    LocalDetectedVolumeChanged?.Invoke(info.volume / 100f);
        }

        public void onScreenCaptureStarted() => ScreenCaptureStarted?.Invoke();
        public void onStartPublishing(int err, string errMsg) => StartPublishing?.Invoke(err, errMsg);
        public void onStopPublishing(int err, string errMsg) => StopPublishing?.Invoke(err, errMsg);
    }
}
