/*
 * Owns the process-wide TRTC cloud instance and the event handler that receives its callbacks. The
 * constructor gets the shared instance, sends SDK logs to a folder under Unity's persistent data
 * path and registers the handler. It then enables volume evaluation, logs the SDK version, and
 * applies the normal webcam encoder preset and a smoothness-first network QoS. VideoConfig holds
 * the three encoder presets that the stream classes pick between by quality type. Dispose
 * unregisters the handler and destroys the shared instance.
 */
using System;
using trtc;
using UnityEngine;

namespace Tangle.App.Streaming.Tencent
{
     /// <summary>
     /// Encoder presets, one per quality type. GetQuality gives the normal webcam preset for any
     /// other value.
     /// </summary>
     public struct VideoConfig
    {
        public readonly TRTCVideoEncParam ScreenShareQuality;
        public readonly TRTCVideoEncParam WebcamNormalQuality;
        public readonly TRTCVideoEncParam WebcamLowQuality;

        public TRTCVideoEncParam GetQuality(IVideoStreamOut.VideoQualityType qualityType)
        {
            switch (qualityType)
            {
                case (IVideoStreamOut.VideoQualityType.Normal):
                    return WebcamNormalQuality;
                case (IVideoStreamOut.VideoQualityType.Low):
                    return WebcamLowQuality;
                case (IVideoStreamOut.VideoQualityType.Screenshare):
                    return ScreenShareQuality;
                default:
                    return WebcamNormalQuality;
            }
        }
        public VideoConfig(TRTCVideoEncParam screenShareQuality, TRTCVideoEncParam webcamNormalQuality, TRTCVideoEncParam webcamLowQuality)
        {
            ScreenShareQuality = screenShareQuality;
            WebcamNormalQuality = webcamNormalQuality;
            WebcamLowQuality = webcamLowQuality;
        }
    }

    public class TencentEngineInstance : IDisposable
    {
        public ITRTCCloud TRTCCloud;
        public TencentEventHandler eventHandler;
        
        public TRTCAppScene scene;
        /// <summary>
        /// Screen share favours resolution at a low frame rate, with resolution adjustment off.
        /// Normal webcam runs at 15 fps and is the only preset that lets the SDK adjust resolution.
        /// Low webcam drops to 320×240 at 7 fps. All three are landscape.
        /// </summary>
        public VideoConfig videoConfig = new VideoConfig(
            screenShareQuality: new TRTCVideoEncParam()
            {
                videoResolution = TRTCVideoResolution.TRTCVideoResolution_1280_720,
                videoFps = 7,
                videoBitrate = 1600,
                enableAdjustRes = false,
                resMode = TRTCVideoResolutionMode.TRTCVideoResolutionModeLandscape
            },
            webcamNormalQuality: new TRTCVideoEncParam()
            {
                videoResolution = TRTCVideoResolution.TRTCVideoResolution_640_480,
                videoFps = 15,
                videoBitrate = 600,
                enableAdjustRes = true,
                resMode = TRTCVideoResolutionMode.TRTCVideoResolutionModeLandscape
            },
            webcamLowQuality: new TRTCVideoEncParam()
            {
                videoResolution = TRTCVideoResolution.TRTCVideoResolution_320_240,
                videoFps = 7,
                videoBitrate = 250,
                enableAdjustRes = false,
                resMode = TRTCVideoResolutionMode.TRTCVideoResolutionModeLandscape
            });
        
        private readonly ITangleLogger _logger;

        public TencentEngineInstance(ITangleLogger logger)
        {
            _logger = logger;
            eventHandler = new TencentEventHandler(_logger);
            // This is a shared instance, so Dispose destroys it for every holder, not just this
            // object. The callback must be added before any events can reach eventHandler.
            TRTCCloud = ITRTCCloud.getTRTCShareInstance();
            TRTCCloud.setLogDirPath(Application.persistentDataPath + "/TencentLogs");
            TRTCCloud.setLogLevel(TRTCLogLevel.TRTCLogLevelDebug);
            TRTCCloud.addCallback(eventHandler);
            // The SDK reports speaker volumes only once evaluation is enabled; the argument is the
            // report interval in milliseconds.
            TRTCCloud.enableAudioVolumeEvaluation(300);
            
            var version = TRTCCloud.getSDKVersion();
            _logger.Info("trtc sdk version is : " + version);
            
            // The JSON command is passed to the SDK's experimental entry point as-is; the meaning
            // of its parameter values is defined by the SDK.
            TRTCCloud.callExperimentalAPI("{\"api\": \"setGSensorMode\", \"params\": {\"StreamType\": 1, \"gSensorMode\": 2}}"); // 主流横屏，开启重力感应

            // configuring to normal quality as default
            scene = TRTCAppScene.TRTCAppSceneVideoCall;
            TRTCVideoEncParam requestedVideoQuality = videoConfig.WebcamNormalQuality;
            // setVideoEncoderParam takes its argument by ref, so a local copy of the preset is
            // passed instead of the struct's readonly field.
            TRTCCloud.setVideoEncoderParam(ref requestedVideoQuality);
            
            TRTCNetworkQosParam qosParam = new TRTCNetworkQosParam
            {
                preference = TRTCVideoQosPreference.TRTCVideoQosPreferenceSmooth
            };
            TRTCCloud.setNetworkQosParam(ref qosParam);
        }

        public void Dispose()
        {
            // Skips teardown when no cloud instance is held.
            if (TRTCCloud == null)
                return;
            
            TRTCCloud.removeCallback(eventHandler);
            ITRTCCloud.destroyTRTCShareInstance();
            eventHandler = null;
        }
    }
}
