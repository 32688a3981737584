// Stand-in for the data types, enums and callback interfaces of Tencent TRTC (trtc, the older TRTC Unity API the
// app calls), with the members and values the app uses. ITRTCCloudCallback holds the callbacks the app's handler
// maps onto its events.
using System;

namespace trtc
{
    public enum TXLiteAVError
    {
        ERR_NULL = 0, ERR_CAMERA_START_FAIL = -1301, ERR_MIC_START_FAIL = -1302, ERR_ROOM_ID_INVALID = -3318,
        ERR_USER_ID_INVALID = -3319,
    }

    public enum TXMediaDeviceType { TXMediaDeviceTypeUnknown = -1, TXMediaDeviceTypeMic = 0, TXMediaDeviceTypeSpeaker = 1, TXMediaDeviceTypeCamera = 2 }

    public enum TRTCAudioQuality { TRTCAudioQualitySpeech = 1 }

    public enum TRTCLogLevel { TRTCLogLevelDebug = 1 }

    public enum TRTCAppScene { TRTCAppSceneVideoCall = 0 }

    public enum TRTCRoleType { TRTCRoleAnchor = 20 }

    public enum TRTCVideoQosPreference { TRTCVideoQosPreferenceSmooth = 1 }

    public enum TRTCVideoResolution { TRTCVideoResolution_320_240 = 56, TRTCVideoResolution_640_480 = 62, TRTCVideoResolution_1280_720 = 112 }

    public enum TRTCVideoResolutionMode { TRTCVideoResolutionModeLandscape = 0 }

    public enum TRTCVideoStreamType { TRTCVideoStreamTypeBig = 0, TRTCVideoStreamTypeSub = 2 }

    public enum TRTCVideoPixelFormat { TRTCVideoPixelFormat_Unknown = 0, TRTCVideoPixelFormat_BGRA32 = 3 }

    public enum TRTCVideoBufferType { TRTCVideoBufferType_Unknown = 0, TRTCVideoBufferType_Buffer = 1 }

    public enum TRTCScreenCaptureSourceType { TRTCScreenCaptureSourceTypeWindow = 0, TRTCScreenCaptureSourceTypeScreen = 1 }

    public struct TRTCParams
    {
        public uint sdkAppId;
        public string userId;
        public string userSig;
        public uint roomId;
        public string strRoomId;
        public TRTCRoleType role;
        public string privateMapKey;
        public string businessInfo;
    }

    public struct TRTCSwitchRoomConfig
    {
        public uint roomId;
        public string strRoomId;
        public string userSig;
    }

    public struct TRTCVideoEncParam
    {
        public TRTCVideoResolution videoResolution;
        public TRTCVideoResolutionMode resMode;
        public uint videoFps;
        public uint videoBitrate;
        public bool enableAdjustRes;
    }

    public struct TRTCNetworkQosParam
    {
        public TRTCVideoQosPreference preference;
    }

    // A BGRA32 picture.
    public class TRTCVideoFrame
    {
        public byte[] data;
        public uint width;
        public uint height;
    }

    public struct TRTCImageBuffer
    {
        public byte[] buffer;   // BGRA
        public uint length;
        public uint width;
        public uint height;
    }

    public struct TRTCScreenCaptureSourceInfo
    {
        public TRTCScreenCaptureSourceType type;
        public IntPtr sourceId;
        public string sourceName;
        public TRTCImageBuffer thumbBGRA;
    }

    /// <summary>
    /// This stub's TRTCScreenCaptureProperty has no members, unlike the TRTC class, which holds
    /// screen-capture settings such as whether the mouse pointer is captured and whether a
    /// highlight border is drawn.
    /// </summary>
    public class TRTCScreenCaptureProperty
    {
    }

    // userId is empty for the local user.
    public struct TRTCVolumeInfo
    {
        public string userId;
        public uint volume;   // 0..100
    }

    public interface ITXDeviceInfo
    {
        string DevicePID { get; }
        string DeviceName { get; }
    }

    public interface ITRTCVideoRenderCallback
    {
        void onRenderVideoFrame(string userId, TRTCVideoStreamType streamType, TRTCVideoFrame frame);
    }

    public interface ITRTCCloudCallback
    {
        void onError(TXLiteAVError errCode, string errMsg, IntPtr arg);
        // result > 0: entered, in ms; < 0: the error code.
        void onEnterRoom(int result);
        void onExitRoom(int reason);
        void onSwitchRoom(TXLiteAVError errCode, string errMsg);
        void onRemoteUserEnterRoom(string userId);
        // reason 0: left, 1: timed out, 2: removed.
        void onRemoteUserLeaveRoom(string userId, int reason);
        void onUserVideoAvailable(string userId, bool available);
        void onUserSubStreamAvailable(string userId, bool available);
        void onUserAudioAvailable(string userId, bool available);
        // userId is empty for the local camera.
        void onFirstVideoFrame(string userId, TRTCVideoStreamType streamType, int width, int height);
        void onSendFirstLocalVideoFrame(TRTCVideoStreamType streamType);
        void onCameraDidReady();
        void onUserVoiceVolume(TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume);
        void onScreenCaptureStarted();
        // Answers to startPublishing/stopPublishing (relaying to a CDN), which the app does not call: never raised.
        void onStartPublishing(int err, string errMsg);
        void onStopPublishing(int err, string errMsg);
    }
}
