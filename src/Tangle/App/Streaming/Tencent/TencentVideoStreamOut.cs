/*
 * Drives the local user's outgoing video over a TRTC connection, from either the camera or a
 * screen share. Publishing the camera starts or stops the local preview and unmutes or mutes local
 * video. Screen sharing picks a source from a list cached by the GetAvailableScreenshare methods,
 * stops the camera if it was published, and captures on the sub stream; DisableScreenshare brings
 * the camera back. Local frames arrive through the render callback, are filtered to the active
 * stream type, copied and raised on the main thread. SDK publish and capture events drive
 * Prepping, Stopped and the streaming flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using trtc;
using static Tangle.App.Streaming.IVideoStreamOut;

namespace Tangle.App.Streaming.Tencent
{
    public class TencentVideoStreamOut : TencentVideoStreamAbstract, ITRTCVideoRenderCallback, IVideoStreamOut
    {
        public event System.Action<bool> LocalScreenshareStateChanged;
        public event System.Action<VideoFrameData> VideoFrameDataReceived;

        public event System.Action Prepping;
        public event System.Action Started;
        public event System.Action Stopped;
        public event System.Action<bool> Error;
        
        public bool Enabled { get; set; }

        private TencentStreamingConnection connection;
        private readonly VideoConfig _videoConfig;
        private bool isScreensharing;
        private ScreenshareConfig screenShareConfig;
        private TRTCScreenCaptureSourceInfo[] sources;


        #region NeedToFlipStream

        /// <summary>
        /// Callers flip camera frames but not screen-share frames.
        /// </summary>
        public bool NeedToFlipStream()
        {
            return !isScreensharing;
        }

        #endregion

        private TRTCVideoStreamType currentStreamType = TRTCVideoStreamType.TRTCVideoStreamTypeBig;
        private bool _streaming = false;
        private bool _firstFrameReceived = false;

        public bool Streaming() => _streaming;
        public bool FirstFrameReceived() => _firstFrameReceived;
        public bool IsPublished() => isPublished;
        public bool IsScreensharing() => isScreensharing;
        public ScreenshareConfig ScreenShareConfig() => screenShareConfig;
        
        
        public TencentVideoStreamOut(TencentStreamingConnection tencentConnection, uint uid, ITangleLogger logger) : base(tencentConnection, uid, logger)
        {
            // Both big (camera) and sub (screen share) are registered; onRenderVideoFrame keeps
            // only the stream that matches the current mode.
            tencentConnection.TRTCCloud.setLocalVideoRenderCallback(TRTCVideoStreamType.TRTCVideoStreamTypeBig, TRTCVideoPixelFormat.TRTCVideoPixelFormat_BGRA32, TRTCVideoBufferType.TRTCVideoBufferType_Buffer, this);
            tencentConnection.TRTCCloud.setLocalVideoRenderCallback(TRTCVideoStreamType.TRTCVideoStreamTypeSub, TRTCVideoPixelFormat.TRTCVideoPixelFormat_BGRA32, TRTCVideoBufferType.TRTCVideoBufferType_Buffer, this);
            // VideoConfig is a struct, so this is a snapshot taken here; later changes to the
            // connection's presets are not seen.
            _videoConfig = tencentConnection.videoConfig;

            _eventHandler.FirstLocalVideoFrame += OnSentFirstFrame;
            _eventHandler.StartPublishing += OnStartPublishing;
            _eventHandler.ScreenCaptureStarted += OnScreenCapture;
            _eventHandler.StopPublishing += OnStopPublishing;
            _eventHandler.CameraReady += CameraReady;
            _eventHandler.EncodingStarted += EncodingStarted;
            
            // Sends the normal webcam preset to the SDK at construction.
            SetQualityScenario(VideoQualityType.Normal);
        }

        public void Dispose()
        {
            // Passing a null callback with unknown formats unregisters this object for both stream
            // types.
            _tencentConnection.TRTCCloud.setLocalVideoRenderCallback(TRTCVideoStreamType.TRTCVideoStreamTypeBig, TRTCVideoPixelFormat.TRTCVideoPixelFormat_Unknown, TRTCVideoBufferType.TRTCVideoBufferType_Unknown, null);
            _tencentConnection.TRTCCloud.setLocalVideoRenderCallback(TRTCVideoStreamType.TRTCVideoStreamTypeSub, TRTCVideoPixelFormat.TRTCVideoPixelFormat_Unknown, TRTCVideoBufferType.TRTCVideoBufferType_Unknown, null);
            _eventHandler.FirstLocalVideoFrame -= OnSentFirstFrame;
            _eventHandler.StartPublishing -= OnStartPublishing;
            _eventHandler.ScreenCaptureStarted -= OnScreenCapture;
            _eventHandler.StopPublishing -= OnStopPublishing;
            _eventHandler.CameraReady -= CameraReady;
            _eventHandler.EncodingStarted -= EncodingStarted;
        }
        
        public async void onRenderVideoFrame(string userId, TRTCVideoStreamType streamType, TRTCVideoFrame frame)
        {
            // && binds tighter than ||. Big-stream frames pass only while on camera, and
            // sub-stream frames pass only while screen sharing; during a share, a big-stream frame
            // returns here.
            if (!isScreensharing && streamType != TRTCVideoStreamType.TRTCVideoStreamTypeBig ||
                isScreensharing && streamType != TRTCVideoStreamType.TRTCVideoStreamTypeSub)
                return;

            // The buffer is cloned so the array raised after the await is this method's own copy,
            // separate from the SDK's frame object.
            VideoFrameData frameData = new VideoFrameData(
                Convert.ToInt32(frame.width),
                Convert.ToInt32(frame.height),
                (byte[])frame.data.Clone());
            
            // Handlers run on Unity's main thread, after the callback thread has built the frame
            // data.
            await UniTask.SwitchToMainThread();
            VideoFrameDataReceived?.Invoke(frameData);
            
            // Started fires once per start. The flag is reset by the publish events, by
            // unpublishing, and by screen-share switches.
            if (!_firstFrameReceived)
            {
                Started?.Invoke();
                _firstFrameReceived = true;
            }
        }

        private bool lastRequestedMirrorState;

        public void SetMirroredStateTo(bool mirrored)
        {
            lastRequestedMirrorState = mirrored;
        }

        private VideoQualityType lastRequestedQuality;

        public void SetQualityScenario(VideoQualityType quality)
        {
            lastRequestedQuality = quality;
            ConfigureAndSetEncoders();
        }

        /// <summary>
        /// The normal preset is the starting value, so a quality type not listed falls back to it.
        /// The choice is sent by ref from a local copy.
        /// </summary>
        private void ConfigureAndSetEncoders()
        {
            TRTCVideoEncParam requestedVideoQuality = _videoConfig.WebcamNormalQuality;
            switch (lastRequestedQuality)
            {
                case VideoQualityType.Low:
                    requestedVideoQuality = _videoConfig.WebcamLowQuality;
                    break;
                case VideoQualityType.Screenshare:
                    requestedVideoQuality = _videoConfig.ScreenShareQuality;
                    break;
                case VideoQualityType.Normal:
                    requestedVideoQuality = _videoConfig.WebcamNormalQuality;
                    break;
            }

            _tencentConnection.TRTCCloud.setVideoEncoderParam(ref requestedVideoQuality);
        }

        private bool isPublished;

        /// <summary>
        /// isPublished is recorded even while screen sharing, when the camera calls are skipped.
        /// DisableScreenshare later reads it to decide whether to restart the camera.
        /// </summary>
        public void SetPublishTo(bool publish)
        {
            isPublished = publish;
            if (!isScreensharing)
            {
                if (publish)
                {
                    // No view handle is given, so frames reach the app only through the render
                    // callback.
                    _tencentConnection.TRTCCloud.startLocalPreview(true, null);
                }
                else
                {
                    _tencentConnection.TRTCCloud.stopLocalPreview();
                }
                _tencentConnection.TRTCCloud.muteLocalVideo(!publish);

                // Resetting the flags on unpublish lets the next publish raise Started again on
                // its first frame.
                if (!publish)
                {
                    Stopped?.Invoke();
                    _streaming = false;
                    _firstFrameReceived = false;
                }
            }
        }

        /// <summary>
        /// Picks the capture source whose display or window ID matches config. The list comes from
        /// the last GetAvailableScreenshare* call and is fetched here only when it is empty. If
        /// nothing matches, the method logs and throws with camera state untouched.
        /// </summary>
        public void EnableScreenshare(ScreenshareConfig config)
        {
            bool foundMatchingSource = false;

            // Fallback fetch with zero-size thumbnails, used when no list is cached yet.
            if (sources == null || sources.Length == 0)
            {
                // this shouldn't happen as Call Prep should pre-populate this list
                sources = _tencentConnection.TRTCCloud.getScreenCaptureSources(0, 0);
            }
            if (sources == null || sources.Length == 0)
            {
                _logger.Error("Unable to find any sources when starting screenshare");
                throw new ErrorCodeException(ErrorCode.AV_StartScreenshareFailed, "No screenshare sources");
            }


            // Placeholder value; it is used only after a match, which overwrites it.
            TRTCScreenCaptureSourceInfo sourceInfo = sources[0];

            for (int i = 0; i < sources.Length; i++)
            {
                // Uses the same conversion as the GetAvailableScreenshare methods, so IDs they
                // return compare equal here. Convert.ToUInt32 throws OverflowException for a
                // negative value.
                ulong id = System.Convert.ToUInt32(sources[i].sourceId.ToInt32());
                // Only the ID field for the requested mode is compared. A mode other than Screen
                // or Window matches nothing and ends in the throw below.
                switch (config.captureMode)
                {
                    case ScreenshareMode.Screen:
                    {
                        if (id == config.displayID)
                        {
                            sourceInfo = sources[i];
                            foundMatchingSource = true;
                        }

                        break;
                    }
                    case ScreenshareMode.Window:
                    {
                        if (id == config.windowID)
                        {
                            sourceInfo = sources[i];
                            foundMatchingSource = true;
                        }

                        break;
                    }
                }

                if (foundMatchingSource)
                {
                    break;
                }
            }

            if (!foundMatchingSource)
            {
                _logger.Error("Unable to find matching source when starting screenshare");
                throw new ErrorCodeException(ErrorCode.AV_StartScreenshareFailed, "No matching screenshare source");
            }

            // A published camera is stopped first, and Error(false) signals the switch.
            // isPublished stays true so DisableScreenshare can restore the camera.
            if (isPublished)
            {
                Error?.Invoke(false);
                _streaming = false;
                _firstFrameReceived = false;
                _tencentConnection.TRTCCloud.stopLocalPreview();
                _tencentConnection.TRTCCloud.muteLocalVideo(true);
            }

            isScreensharing = true;
            screenShareConfig = config;
            // Screen capture uses the screenshare preset regardless of lastRequestedQuality.
            TRTCVideoEncParam requestedVideoQuality = _videoConfig.ScreenShareQuality;
            _tencentConnection.TRTCCloud.selectScreenCaptureTarget(sourceInfo, new Rect(), new TRTCScreenCaptureProperty());
            // Captures on the sub stream, matching the screen-share branch of the filter in
            // onRenderVideoFrame.
            _tencentConnection.TRTCCloud.startScreenCapture(TRTCVideoStreamType.TRTCVideoStreamTypeSub, ref requestedVideoQuality);

            LocalScreenshareStateChanged?.Invoke(true);
        }

        public void DisableScreenshare()
        {
            // Does nothing when no share is active, including a second call.
            if (isScreensharing)
            {
                isScreensharing = false;
                Error?.Invoke(false);
                _streaming = false;
                _firstFrameReceived = false;
                _tencentConnection.TRTCCloud.stopScreenCapture();
            
                // The camera is restored only if publishing is currently requested, including a
                // request made during the share.
                if (isPublished)
                {
                    _tencentConnection.TRTCCloud.startLocalPreview(true, null);
                    _tencentConnection.TRTCCloud.muteLocalVideo(false);
                }

                LocalScreenshareStateChanged?.Invoke(false);
            }
        }
        


        /// <summary>
        /// Refreshes the cached source list that EnableScreenshare searches. thumbWidth and
        /// thumbHeight are the size of the returned thumbnail.
        /// </summary>
        public List<ScreenshareInfo> GetAvailableScreenshare(int thumbnailWidth = 0, int thumbnailHeight = 0, int iconWidth = 0, int iconHeight = 0)
        {
            List<ScreenshareInfo> screenshareInfo = new List<ScreenshareInfo>();
            
            // Replaces the list that EnableScreenshare searches. Zero thumbnail sizes are passed
            // through as given.
            sources = _tencentConnection.TRTCCloud.getScreenCaptureSources(thumbnailWidth, thumbnailHeight);

            for (int i = 0; i < sources.Length; i++)
            {
                ScreenshareInfo outInfo = default;

                outInfo.sourceName = sources[i].sourceName;
                if (sources[i].type == TRTCScreenCaptureSourceType.TRTCScreenCaptureSourceTypeScreen)
                {
                    outInfo.captureMode = ScreenshareMode.Screen;
                    outInfo.displayID = System.Convert.ToUInt32(sources[i].sourceId.ToInt32());
                }
                else
                {
                    outInfo.captureMode = ScreenshareMode.Window;
                    outInfo.windowID = System.Convert.ToUInt32(sources[i].sourceId.ToInt32());
                }
                // ToArray gives each entry its own copy of the thumbnail pixels.
                outInfo.thumbBuffer = sources[i].thumbBGRA.buffer.ToArray();
                outInfo.thumbWidth = System.Convert.ToInt32(sources[i].thumbBGRA.width);
                outInfo.thumbHeight = System.Convert.ToInt32(sources[i].thumbBGRA.height);
                
                screenshareInfo.Add(outInfo);

                // setting this to be empty so we don't continue to hold onto it in memory
                sources[i].sourceName = "";
            }

            return screenshareInfo;
        }


        /// <summary>
        /// The full source list, windows and screens alike, replaces the cache. Dictionary.Add
        /// throws ArgumentException if two windows share a converted ID.
        /// </summary>
        public Dictionary<ulong, string> GetAvailableScreenshareWindows()
        {
            int thumbWidth = 0;
            int thumbHeight = 0;
            
            Dictionary<ulong, string> windows = new Dictionary<ulong, string>();
            sources = _tencentConnection.TRTCCloud.getScreenCaptureSources(thumbWidth, thumbHeight);
            // Windows appear to initially be disabled and have to be enabled by the end user when using the SDK.  Tencent does not do this bit in their D and it would take a fair amount of work to create our own set of windows instead to allow this.  As a workaround for now, all windows are going to be added that are defined.
            for (int i = 0; i < sources.Length; i++) {
                if (sources[i].type == TRTCScreenCaptureSourceType.TRTCScreenCaptureSourceTypeWindow)
                {
                    windows.Add(System.Convert.ToUInt32(sources[i].sourceId.ToInt32()), sources[i].sourceName);
                }
            }

            return windows;
        }

        /// <summary>
        /// Same as the window list, but keeps screens; it also replaces the cached list with every
        /// source.
        /// </summary>
        public Dictionary<ulong, string> GetAvailableScreenshareDisplays()
        {
            Dictionary<ulong, string> displays = new Dictionary<ulong, string>();
            int thumbWidth = 0;
            int thumbHeight = 0;
            
            sources = _tencentConnection.TRTCCloud.getScreenCaptureSources(thumbWidth, thumbHeight);
            // Windows appear to initially be disabled and have to be enabled by the end user when using the SDK.  Tencent does not do this bit in their D and it would take a fair amount of work to create our own set of windows instead to allow this.  As a workaround for now, all windows are going to be added that are defined.
            for (int i = 0; i < sources.Length; i++) {
                if (sources[i].type == TRTCScreenCaptureSourceType.TRTCScreenCaptureSourceTypeScreen)
                {
                    displays.Add(System.Convert.ToUInt32(sources[i].sourceId.ToInt32()), sources[i].sourceName);
                }
            }

            return displays;
        }

        private void OnSentFirstFrame(TRTCVideoStreamType streamType)
        {
        }
        
        /// <summary>
        /// An err of 0 means publishing started. Either way the first-frame flag is reset, so the
        /// next rendered frame raises Started.
        /// </summary>
        private void OnStartPublishing(int err, string errMsg)
        {
            if (err == 0)
            {
                    Prepping?.Invoke();
                    _streaming = true;
            }
            else
            {
                _logger.Error("Encounted error " + err+" while starting stream: " + errMsg);
            }
            _firstFrameReceived = false;
        }
        
        /// <summary>
        /// An err of 0 means publishing stopped; failures are logged and leave the streaming flag
        /// as it was.
        /// </summary>
        private void OnStopPublishing(int err, string errMsg)
        {
            if (err == 0)
            {
                Stopped?.Invoke();
                _streaming = false;
            }
            else
            {
                _logger.Error("Encounted error " + err + " while stopping stream: " + errMsg);
            }
            _firstFrameReceived = false;
        }
        
        /// <summary>
        /// Screen capture starting and the camera becoming ready both mark the stream as live and
        /// raise Prepping. Started follows on the first frame in onRenderVideoFrame.
        /// </summary>
        private void OnScreenCapture()
        {
            Prepping?.Invoke();
            _streaming = true;
        }
        
        public void CameraReady()
        {
            Prepping?.Invoke();
            _streaming = true;
        }
        
        public void EncodingStarted()
        {
        }
    }
}
