/*
 * Publishes the local camera or a screen share into an Agora RTC channel and reports the stream's
 * state through events. The constructor subscribes to the event handler's local-video-state and
 * capture-frame events and to Unity's audio configuration changes, applies default quality and
 * mirroring, and enables a simulcast second stream; Dispose removes those subscriptions. Mirror
 * and quality requests are kept in fields and applied through ConfigureAndSetEncoders, which
 * leaves the encoder alone while screensharing and skips the engine call when the new
 * configuration equals the last one set. The isPublished and isScreensharing flags together decide
 * which engine calls each path makes and whether engine state callbacks raise Prepping, Started,
 * Stopped or Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agora.Rtc;
using Cysharp.Threading.Tasks;
using Tangle;
using UnityEngine;

namespace Tangle.App.Streaming.Agora
{
    /// <summary>
    /// Must be disposed to detach the handlers that the constructor attaches to the event handler
    /// and to AudioSettings.
    /// </summary>
    public class AgoraVideoStreamOut : AgoraVideoStreamAbstract, IVideoStreamOut
    {
        /// <summary>
        /// Raised on the Unity main thread with the width, height and Y, U and V planes of each
        /// captured camera frame, tagged as I420.
        /// </summary>
        public event Action<VideoFrameData> VideoFrameDataReceived;
        public bool Enabled { get; set; } = false;
        private readonly VideoConfig VideoConfig;
        
        /// <summary>
        /// Set by a DEVICE_DISCONNECTED error. While it is set, a STOPPED state does not raise
        /// Stopped. The next camera CAPTURING state while published raises Prepping and Started and
        /// clears it.
        /// </summary>
        private bool localCameraDisconnected = false;
        /// <summary>
        /// Set by a DEVICE_NOT_FOUND error and cleared by any CAPTURING state.
        /// AudioConfigurationChanged reads it to decide whether to republish.
        /// </summary>
        private bool localCameraNotFound = false;

        /// <summary>
        /// Changes only when SetPublishTo's engine calls all return ERR_OK, so it reflects the last
        /// publish state the engine accepted.
        /// </summary>
        private bool isPublished = false;
        private bool isScreensharing = false;
        private IVideoStreamOut.ScreenshareConfig screenShareConfig;
        /// <summary>
        /// Compared with Equals in ConfigureAndSetEncoders so that an unchanged configuration is
        /// not sent to the engine again.
        /// </summary>
        private VideoEncoderConfiguration lastSetEncoderConfig;
        /// <summary>
        /// Kept because the mirror and quality setters return early while screensharing;
        /// DisableScreenshare applies the stored values once the camera is back.
        /// </summary>
        private bool lastRequestedMirrorState;
        private IVideoStreamOut.VideoQualityType lastRequestedQuality;
        public event Action<bool> LocalScreenshareStateChanged;  // startOrStop (true == "started")
        private ulong LastWindowShared;
        /// <summary>
        /// True after Started has been raised and false after Stopped; Streaming() returns it.
        /// </summary>
        private bool _streaming = false;
        private bool _firstFrameReceived = false;
        
        public bool NeedToFlipStream()
        {
            // Always flip unless we're doing screenshares
            return !isScreensharing;
        }

        public bool Streaming()
        {
            return _streaming;
        }

        public bool FirstFrameReceived()
        {
            return _firstFrameReceived;
        }

        public event Action Prepping;
        public event Action Started;
        public event Action Stopped;
        public event Action<bool> Error;

        /// <summary>
        /// Because isScreensharing starts false, SetQualityScenario and SetMirroredStateTo each
        /// reach ConfigureAndSetEncoders before the explicit call that follows them.
        /// </summary>
        public AgoraVideoStreamOut(AgoraStreamingConnection streamingConnection, AgoraEventHandler eventHandler, VideoConfig videoConfig)
                : base(streamingConnection, eventHandler)
        {
            VideoConfig = videoConfig;
            
            eventHandler.LocalVideoStateChanged += OnVideoStreamStatusChanged;
            eventHandler.CaptureVideoFrame += OnCaptureVideoFrame;
            
            SetQualityScenario(IVideoStreamOut.VideoQualityType.Quality);
            SetMirroredStateTo(true);
            ConfigureAndSetEncoders();
            SetupSecondStream();

            AudioSettings.OnAudioConfigurationChanged += AudioConfigurationChanged;
        }

        public void Dispose()
        {
            eventHandler.LocalVideoStateChanged -= OnVideoStreamStatusChanged;
            eventHandler.CaptureVideoFrame -= OnCaptureVideoFrame;

            AudioSettings.OnAudioConfigurationChanged -= AudioConfigurationChanged;
        }

        /// <summary>
        /// The capture callback is awaited onto the main thread before the frame is wrapped, so
        /// subscribers can touch Unity objects.
        /// </summary>
        private async void OnCaptureVideoFrame(VideoFrame videoFrame, VideoFrameBufferConfig config)
        {
            await UniTask.SwitchToMainThread();
            VideoFrameData frameData = new VideoFrameData(videoFrame.width, videoFrame.height, videoFrame.yBuffer,
                videoFrame.uBuffer, videoFrame.vBuffer, VideoFrameData.FrameTextureFormat.I420);
            VideoFrameDataReceived?.Invoke(frameData);
        }

        /// <summary>
        /// While screensharing the encoder is forced to mirror-disabled, so the request is only
        /// stored here and takes effect when the screen share ends.
        /// </summary>
        public void SetMirroredStateTo(bool mirrored)
        {
            lastRequestedMirrorState = mirrored;

            if (isScreensharing)
                return;
            ConfigureAndSetEncoders();
        }

        /// <summary>
        /// Stores the requested quality. While screensharing the ScreenShareQuality asset is used
        /// instead, so the request waits for DisableScreenshare.
        /// </summary>
        public void SetQualityScenario(IVideoStreamOut.VideoQualityType quality)
        {
            lastRequestedQuality = quality;
            
            if (isScreensharing)
                return;
            ConfigureAndSetEncoders();
        }

        /// <summary>
        /// Screen share uses VideoConfig.ScreenShareQuality with mirroring off. The camera uses the
        /// quality mapped from lastRequestedQuality, and a stored mirror state of true gives
        /// VIDEO_MIRROR_MODE_ENABLED. The capture config is built here but SetEncoders does not
        /// apply it.
        /// </summary>
        private void ConfigureAndSetEncoders()
        {
            CameraCapturerConfiguration capConfig;
            VideoEncoderConfiguration vEncoder;
            if (isScreensharing)
            {
                VideoQuality quality = VideoConfig.ScreenShareQuality;
                capConfig = GetCaptureConfig(quality);
                vEncoder = GetEncoderConfig(quality, VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_DISABLED);
            }
            else
            {
                // Get our quality setting from VideoConfig
                VideoQuality quality = VideoConfig.GetQuality(lastRequestedQuality);
                
                VIDEO_MIRROR_MODE_TYPE mirrorMode = lastRequestedMirrorState
                    ? VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_ENABLED
                    : VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_DISABLED;
                capConfig = GetCaptureConfig(quality);
                vEncoder = GetEncoderConfig(quality, mirrorMode);
            }
            if (vEncoder.Equals(lastSetEncoderConfig))
                return;
            SetEncoders(vEncoder, capConfig);
        }

        /// <summary>
        /// A non-OK result is only logged, and vEncoder is still recorded as the last
        /// configuration, so an equal request afterwards is skipped.
        /// </summary>
        private void SetEncoders(VideoEncoderConfiguration vEncoder, CameraCapturerConfiguration cameraConfig)
        {
            int enc = StreamingConnection.AgoraInstance.Engine.SetVideoEncoderConfiguration(vEncoder);
            if (enc != (int) ERROR_CODE_TYPE.ERR_OK)
            {
                Debug.LogError("Failed setting up encoders.  Error code: " + enc);
            }

            lastSetEncoderConfig = vEncoder;
            
            // We don't set our capture config here as the preview is managed by the capture device object
        }

        /// <summary>
        /// Uses only the Balanced quality's frame rate and dimensions for the low stream, not its
        /// bitrate. A failure is logged and construction continues.
        /// </summary>
        private void SetupSecondStream()
        {
            // For now, we're grabbing the "Balanced" quality from VideoConfig for our simulcast stream
            // We may need to add this as its own asset or allow this to be setup in the Unity scene
            VideoQuality quality = VideoConfig.GetQuality(IVideoStreamOut.VideoQualityType.Balanced);
            
            int dualStream = StreamingConnection.AgoraInstance.Engine.EnableDualStreamMode(true,
                GetSecondStreamConfig(quality));
            if (dualStream != (int) ERROR_CODE_TYPE.ERR_OK)
            {
                Debug.LogError("Failed setting up second stream.  Error code: " + dualStream);
            }
        }

        /// <summary>
        /// Calls EnableLocalVideo first, then toggles the camera mute unless screensharing. Any
        /// non-OK result throws ErrorCodeException carrying both the requested state and the engine
        /// code, and leaves isPublished unchanged.
        /// </summary>
        public void SetPublishTo(bool publish)
        {
            // We're going to attempt to enable the local video *before* we update the channel options so we know
            // what scenario the error is from

            int ret = StreamingConnection.AgoraInstance.Engine.
                EnableLocalVideo(publish);
            // The mute call runs only if enabling succeeded, so ret holds the first failing code
            // from either call.
            if (ret == (int) ERROR_CODE_TYPE.ERR_OK)
            {
                if (isScreensharing == false)
                {
                    // Skipped during a screen share, where EnableScreenshare has already arranged
                    // the mute state for the screen track.
                    ret = StreamingConnection.AgoraInstance.Engine.MuteLocalVideoStream(!publish);
                }

                if (ret == (int) ERROR_CODE_TYPE.ERR_OK)
                {
                    isPublished = publish;
                }
            }

            if (ret != (int) ERROR_CODE_TYPE.ERR_OK)
            {
                throw new ErrorCodeException(ErrorCode.AV_VideoPublishStateChangeFailed,
                    $"publish status attempted: {publish} resultCode: {ret}");
            }

            // Starting while screensharing or previewing raises Prepping and Started here;
            // otherwise those events can come from the ENCODING state in
            // OnVideoStreamStatusChanged.
            if (isScreensharing || StreamingConnection.Previewing())
            {
                if (publish == true)
                {
                    Prepping?.Invoke();
                    Started?.Invoke();
                    _streaming = true;
                }
            }

            // Stopped is raised here only for an unpublished camera whose connection reported a
            // video-out error. Other stops can come from the STOPPED state callback.
            if (isPublished == false && isScreensharing == false && StreamingConnection.EncounteredVideoOutError())
            {
                Stopped?.Invoke();
            }
        }

        public bool IsPublished() => isPublished;

        public bool IsScreensharing() => isScreensharing;
        
        public IVideoStreamOut.ScreenshareConfig ScreenShareConfig() => screenShareConfig;
        
        /// <summary>
        /// Sets isScreensharing and the config before configuring the encoders, so
        /// ScreenShareQuality is selected. It then starts capture in the requested mode and
        /// switches the channel from the camera track to the screen track. A failure to start
        /// resets isScreensharing and throws. isPublished is left as it was.
        /// </summary>
        public void EnableScreenshare(IVideoStreamOut.ScreenshareConfig config)
        {
            // If we're currently publishing the camera, we want to clear that first
            if (isPublished)
            {
                // A published camera stream is reported as stopped before the screen share
                // replaces it.
                Stopped?.Invoke();
                _streaming = false;
            }
            
            isScreensharing = true;
            screenShareConfig = config;
            
            // Set encoders for screensharing
            ConfigureAndSetEncoders();

            // The configured framerate is cast to int for the engine parameters.
            var captureParams = new ScreenCaptureParameters
            {
                frameRate = (int)config.framerate,
                captureMouseCursor = config.captureMouseCursor
            };
            
            // For single display screen share, we need the dimensions, not the captureDimensions
            Rectangle displayDimensions = GetDisplayDimensions(config.displayID);
            // Stays empty for Display and Window modes and is filled only in Rect mode.
            Rectangle captureRect = new Rectangle();

            // Each case either assigns the engine result or throws, so this starting value is
            // always replaced before the check below.
            int attemptScreenshareResult = int.MinValue;
            switch (config.captureMode)
            {
                case (IVideoStreamOut.ScreenshareMode.Display):
                    attemptScreenshareResult = StreamingConnection.AgoraInstance.Engine.
                        StartScreenCaptureByDisplayId(config.displayID, captureRect, captureParams);
                    break;
                case (IVideoStreamOut.ScreenshareMode.Window):
                    LastWindowShared = config.windowID;
                    attemptScreenshareResult = StreamingConnection.AgoraInstance.Engine.
                        StartScreenCaptureByWindowId(config.windowID, captureRect, captureParams);
                    break;
                // Passes the display's full size, taken from Unity at origin 0,0, as the screen
                // rect, with captureRectangle as the region inside it. An out-of-range displayID
                // gives a 0 by 0 screen rect.
                case (IVideoStreamOut.ScreenshareMode.Rect):

                    captureRect = new Rectangle()
                    {
                        x = config.captureRectangle.X, y = config.captureRectangle.Y,
                        width = config.captureRectangle.Width, height = config.captureRectangle.Height
                    };
                    attemptScreenshareResult = StreamingConnection.AgoraInstance.Engine.
                        StartScreenCaptureByScreenRect(displayDimensions, captureRect, captureParams);
                    break;
                default:
                    // Cleared before throwing so that later mirror and quality requests take the
                    // camera path again.
                    isScreensharing = false;
                    throw new ArgumentOutOfRangeException(nameof(config), config.captureMode, null);
            }

            if (attemptScreenshareResult != (int) ERROR_CODE_TYPE.ERR_OK)
            {
                // Reset on failure so the flag does not claim a screen share the engine never
                // started.
                isScreensharing = false;
                throw new ErrorCodeException(ErrorCode.AV_StartScreenshareFailed,
                    $"resultCode: {attemptScreenshareResult}");
            }
            
            // Update our options to publish the screensharing stream as well as kill the camera
            StreamingConnection.AgoraInstance.Options.publishScreenTrack.SetValue(true);
            // Both track flags are set on the shared Options object before a single
            // UpdateChannelMediaOptions call applies them.
            StreamingConnection.AgoraInstance.Options.publishCameraTrack.SetValue(false);
            StreamingConnection.AgoraInstance.Engine.UpdateChannelMediaOptions(StreamingConnection.AgoraInstance.Options);
            
            // Reset encoder configuration now that we've updated our channel options to use the screen share settings
            ConfigureAndSetEncoders();
            
            // Turns off local camera capture while leaving the local video stream unmuted, so the
            // screen track keeps publishing.
            StreamingConnection.AgoraInstance.Engine.EnableLocalVideo(false);
            StreamingConnection.AgoraInstance.Engine.MuteLocalVideoStream(false);

            // Notify that we're now screensharing
            LocalScreenshareStateChanged?.Invoke(true);
        }

        /// <summary>
        /// Raises Stopped only if a published screen share was running. It then stops capture and
        /// swaps the channel back to the camera track. The flag is cleared before
        /// ConfigureAndSetEncoders so the stored camera quality and mirror state are applied.
        /// Nothing checks that a share was active, so the engine calls and the false notification
        /// run on every call.
        /// </summary>
        public void DisableScreenshare()
        {
            if ((isPublished && isScreensharing))
            {
                
                Stopped?.Invoke();
                _streaming = false;
            }
                
            
            // Disable our screenshare signal
            StreamingConnection.AgoraInstance.Engine.StopScreenCapture();
            
            // Swap back to publish the camera
            StreamingConnection.AgoraInstance.Options.publishScreenTrack.SetValue(false);
            StreamingConnection.AgoraInstance.Options.publishCameraTrack.SetValue(true);
            StreamingConnection.AgoraInstance.Engine.
                UpdateChannelMediaOptions(StreamingConnection.AgoraInstance.Options);

            isScreensharing = false;
            
            // Reset encoder configuration to standard video
            ConfigureAndSetEncoders();
            
            // Re-enable our camera device/controls for local preview purposes
            if (isPublished)
            {
                // A published camera is enabled again; an unpublished one is muted so that only
                // the local preview remains.
                StreamingConnection.AgoraInstance.Engine.EnableLocalVideo(true);
            }
            else
            {
                StreamingConnection.AgoraInstance.Engine.MuteLocalVideoStream(true);
            }

            // Notify that screenshare has stopped
            LocalScreenshareStateChanged?.Invoke(false);
        }

        /// <summary>
        /// The engine is asked for screens and windows, with the default 0 sizes passed through as
        /// thumbnail and icon sizes. Screens map to Display mode with a uint display ID; all other
        /// sources map to Window mode with the raw ulong ID.
        /// </summary>
        public List<IVideoStreamOut.ScreenshareInfo> GetAvailableScreenshare(int thumbnailWidth = 0, int thumbnailHeight = 0, 
            int iconWidth = 0, int iconHeight = 0)
        {
            List<IVideoStreamOut.ScreenshareInfo> screenshareInfo = new List<IVideoStreamOut.ScreenshareInfo>();
            
            // Get sources for capture
            SIZE thumbnailSize = new SIZE();
            thumbnailSize.width = thumbnailWidth;
            thumbnailSize.height = thumbnailHeight;

            SIZE iconSize = new SIZE();
            iconSize.width = iconWidth;
            iconSize.height = iconHeight;

            ScreenCaptureSourceInfo[] captureSources = 
                StreamingConnection.AgoraInstance.Engine.GetScreenCaptureSources(thumbnailSize, iconSize, true);

            for (int i = 0; i < captureSources.Length; i++)
            {
                IVideoStreamOut.ScreenshareInfo streamInfo = new IVideoStreamOut.ScreenshareInfo();
                
                streamInfo.sourceName = captureSources[i].sourceName;

                if (captureSources[i].type == ScreenCaptureSourceType.ScreenCaptureSourceType_Screen)
                {
                    streamInfo.captureMode = IVideoStreamOut.ScreenshareMode.Display;
                    // Convert.ToUInt32 throws OverflowException if the source ID exceeds
                    // uint.MaxValue.
                    streamInfo.displayID = Convert.ToUInt32(captureSources[i].sourceId);
                }
                else
                {
                    streamInfo.captureMode = IVideoStreamOut.ScreenshareMode.Window;
                    streamInfo.windowID = captureSources[i].sourceId;
                }

                // ToArray copies each image buffer into a new array owned by the returned info.
                streamInfo.thumbBuffer = captureSources[i].thumbImage.buffer.ToArray();
                streamInfo.thumbWidth = Convert.ToInt32(captureSources[i].thumbImage.width);
                streamInfo.thumbHeight = Convert.ToInt32(captureSources[i].thumbImage.height);
                
                streamInfo.iconBuffer = captureSources[i].iconImage.buffer.ToArray();
                streamInfo.iconWidth = Convert.ToInt32(captureSources[i].iconImage.width);
                streamInfo.iconHeight = Convert.ToInt32(captureSources[i].iconImage.height);
                
                screenshareInfo.Add(streamInfo);
            }
            
            return screenshareInfo;
        }

        /// <summary>
        /// The false argument leaves screens out, so only windows are returned. Dictionary.Add
        /// throws ArgumentException if two sources share an ID.
        /// </summary>
        public Dictionary<ulong, string> GetAvailableScreenshareWindows()
        {
            Dictionary<ulong, string> windows = new Dictionary<ulong, string>();
            
            // Get sources for capture
            SIZE thumbnailSize = new SIZE();
            thumbnailSize.width = 360;
            thumbnailSize.height = 240;

            SIZE iconSize = new SIZE();
            iconSize.width = 360;
            iconSize.height = 240;
            
            ScreenCaptureSourceInfo[] captureSources = 
                StreamingConnection.AgoraInstance.Engine.GetScreenCaptureSources(thumbnailSize, iconSize, false);

            for (int i = 0; i < captureSources.Length; i++)
            {
                windows.Add(captureSources[i].sourceId, captureSources[i].sourceName);
            }

            return windows;
        }
        
        /// <summary>
        /// Screens are requested and then filtered to the Screen type, so any windows in the result
        /// are dropped.
        /// </summary>
        public Dictionary<ulong, string> GetAvailableScreenshareDisplays()
        {
            Dictionary<ulong, string> windows = new Dictionary<ulong, string>();
            
            // Get sources for capture
            SIZE thumbnailSize = new SIZE();
            thumbnailSize.width = 360;
            thumbnailSize.height = 240;

            SIZE iconSize = new SIZE();
            iconSize.width = 360;
            iconSize.height = 240;
            
            ScreenCaptureSourceInfo[] captureSources = 
                StreamingConnection.AgoraInstance.Engine.GetScreenCaptureSources(thumbnailSize, iconSize, true);

            for (int i = 0; i < captureSources.Length; i++)
            {
                if (captureSources[i].type == ScreenCaptureSourceType.ScreenCaptureSourceType_Screen)
                {
                    windows.Add(captureSources[i].sourceId, captureSources[i].sourceName);
                }
            }

            return windows;
        }

        /// <summary>
        /// Reads Unity's Display list. An out-of-range index returns a zero-sized rectangle; for
        /// example, index 1 with one display gives 0 by 0.
        /// </summary>
        private Rectangle GetDisplayDimensions(uint displayNum)
        {
            Rectangle rect = new Rectangle();
            
            if (displayNum < Display.displays.Length)
            {
                rect.width = Display.displays[displayNum].systemWidth;
                rect.height = Display.displays[displayNum].systemHeight;
            }

            return rect;
        }

        #region Video Frame Handling

        /// <summary>
        /// Handles the error first and the state second, and both switches throw
        /// ArgumentOutOfRangeException for any value they don't list. Most branches act only for
        /// the active source: the camera while not screensharing, or the screen while unpublished.
        /// Errors from the other source are only logged.
        /// </summary>
        private void OnVideoStreamStatusChanged(VIDEO_SOURCE_TYPE source, LOCAL_VIDEO_STREAM_STATE state,
            LOCAL_VIDEO_STREAM_ERROR error)
        {
            switch (error)
            {
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_OK:
                    break;
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_FAILURE:
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_CAPTURE_FAILURE:
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_ENCODE_FAILURE:
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_CAPTURE_INBACKGROUND:
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_CAPTURE_MULTIPLE_FOREGROUND_APPS:
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_DEVICE_INVALID_ID:
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_SCREEN_CAPTURE_WINDOW_OCCLUDED:
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_SCREEN_CAPTURE_WINDOW_NOT_SUPPORTED:
                {
                    // The same text is logged and passed to ReportCameraError, naming the source
                    // and the error value.
                    string activeError = source + " halted: " + error;
                    Debug.LogError(activeError);
                    
                    if ((source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY && !isScreensharing) || 
                        (source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY && isPublished == false))
                    {
                        eventHandler.ReportCameraError("AV_VIDEO_FAILURE_REASON", activeError);
                        Error?.Invoke(false);
                    }
                    break;
                }
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_DEVICE_NO_PERMISSION:
                {
                    Debug.Log("Camera permissions error: " + error);
                    if ((source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY && !isScreensharing) || 
                        (source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY && isPublished == false))
                    {
                        eventHandler.ReportCameraError("AV_ERROR_CAMERA_PERMISSIONS", "");
                        Error?.Invoke(false);
                    }

                    break;
                }
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_DEVICE_BUSY:
                {
                    Debug.Log("Camera in use error: " + error);
                    if ((source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY && !isScreensharing) || 
                        (source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY && isPublished == false))
                    {
                        eventHandler.ReportCameraError("AV_ERROR_CAMERA_BUSY", "");
                        Error?.Invoke(false);
                    }

                    break;
                }
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_DEVICE_DISCONNECTED:
                {
                    Debug.Log("Your " + source + " disconnected unexpectedly: " + error);
                    localCameraDisconnected = true;
                    if ((source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY && !isScreensharing) ||  
                        (source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY && isPublished == false))
                    {
                        eventHandler.ReportCameraError("AV_ERROR_CAMERA_DISCONNECTED", "");
                        Error?.Invoke(false);
                    }

                    break;
                }
                // Unlike the other errors, this one reports and raises Error for any source and
                // screenshare state, and raises Prepping first when published.
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_DEVICE_NOT_FOUND:
                {
                    Debug.Log(source + " not found: " + error);
                    eventHandler.ReportCameraError("AV_ERROR_NO_CAMERA", "");
                    if (isPublished)
                    {
                        Prepping?.Invoke();
                    }

                    Error?.Invoke(false);
                    localCameraNotFound = true;
                    break;
                }
                // Only reported, with no Error event, since a minimized window doesn't end the
                // share.
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_SCREEN_CAPTURE_WINDOW_MINIMIZED:
                {
                    Debug.Log("Screen share minimized : " + error);
                    if (source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY && isPublished == false)
                    {
                        eventHandler.ReportCameraError("AV_ERROR_SCREEN_MINIMIZED", "");
                    }

                    break;
                }
                case LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_SCREEN_CAPTURE_WINDOW_CLOSED:
                {
                    Debug.Log("Screen share closed : " + error);
                    if (source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY && isPublished == false)
                    {
                        eventHandler.ReportCameraError("AV_ERROR_SCREEN_CLOSED", "");
                        // Error(true) is raised only here; every other path passes false.
                        Error?.Invoke(true);
                    }

                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(error), error, null);
            }

            switch (state)
            {
                case LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_FAILED:
                    if ((source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY && !isScreensharing) || 
                        (source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY && isPublished == false))
                    {
                        Error?.Invoke(false);
                    }
                    break;
                case LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_STOPPED:

                    if ((source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY && !isScreensharing) || 
                        (source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY && isPublished == false))
                    {
                        // After a disconnect, Stopped is held back and recovery runs through the
                        // CAPTURING branch.
                        if (localCameraDisconnected == false)
                        {
                            Stopped?.Invoke();
                            _streaming = false;
                        }
                    }
                    
                    break;
                // A camera that starts capturing while unpublished or screensharing is switched
                // off again. Otherwise it is enabled and unmuted, and Started is raised if it is
                // recovering from a disconnect. localCameraNotFound is cleared for any source.
                case LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_CAPTURING:
                    if (source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY)
                    {
                        if (isPublished == false || isScreensharing)
                        {
                            StreamingConnection.AgoraInstance.Engine.EnableLocalVideo(false);
                        }
                        else
                        {
                            StreamingConnection.AgoraInstance.Engine.EnableLocalVideo(true);
                            StreamingConnection.AgoraInstance.Engine.MuteLocalVideoStream(false);
                            
                            if (localCameraDisconnected == true)
                            {
                                Prepping?.Invoke();
                                Started?.Invoke();
                                _streaming = true;
                                localCameraDisconnected = false;
                            }
                        }
                    }
                    localCameraNotFound = false;
                    break;
                case LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_ENCODING:
                    // Raises Prepping and Started for any source while published or screensharing,
                    // which can repeat events already raised by SetPublishTo.
                    if (isPublished || isScreensharing)
                    {
                        Prepping?.Invoke();
                        Started?.Invoke();
                        _streaming = true;
                    }
                    
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        /// <summary>
        /// Acts only on a device change after a not-found camera error while published. Re-running
        /// SetPublishTo(true) re-enables local video, and it can throw ErrorCodeException inside
        /// this callback.
        /// </summary>
        private void AudioConfigurationChanged(bool deviceChange)
        {
            // Fix cameras that lock the mic on Windows (Logitech, I'm looking at you)
            if (deviceChange && localCameraNotFound)
            {
                if (isPublished == true)
                {
                    // Stop and start camera and cam back    
                    SetPublishTo(true);
                }
            }
        }

        #endregion

        #region Configs

        /// <summary>
        /// The enum value is the width, and the height is the width divided by 4/3, rounded. For
        /// example, 1280 gives 1280 / 1.3333 ≈ 959.99, which rounds to 960; 320 gives 240.
        /// </summary>
        private static VideoDimensions ConvertEncoderResToDimensions(EncoderResolutions resolution)
        {
            VideoDimensions dimensions = new VideoDimensions();

            var width = (int)resolution;
            var height = (int) Math.Round(Convert.ToSingle(width) / (4f/3f), 0);
            dimensions.width = width;
            dimensions.height = height;
            
            return dimensions;
        }
        
        /// <summary>
        /// Frame rate and bitrate are cast to int, and the dimensions come from the 4:3 conversion
        /// of the quality's resolution.
        /// </summary>
        private static VideoEncoderConfiguration GetEncoderConfig(VideoQuality quality, 
            VIDEO_MIRROR_MODE_TYPE mirrorMode)
        {
            VideoEncoderConfiguration config = new VideoEncoderConfiguration();

            config.degradationPreference = quality.DegradationPreference;
            config.frameRate = (int)quality.FrameRate;
            config.dimensions = ConvertEncoderResToDimensions(quality.Resolution);
            config.bitrate = (int)quality.Bitrate;
            config.mirrorMode = mirrorMode;
            return config;
        }
        
        private static SimulcastStreamConfig GetSecondStreamConfig(VideoQuality quality)
        {
            SimulcastStreamConfig config = new SimulcastStreamConfig();
            config.framerate = (int)quality.FrameRate;
            config.dimensions = ConvertEncoderResToDimensions(quality.Resolution);

            return config;
        }

        /// <summary>
        /// Resolves quality to resolution to dimensions through the overloads below.
        /// </summary>
        private static CameraCapturerConfiguration GetCaptureConfig(VideoQuality quality)
        {
            return GetCaptureConfig(quality.Resolution);
        }

        private static CameraCapturerConfiguration GetCaptureConfig(EncoderResolutions resolution)
        {
            VideoDimensions dimensions = ConvertEncoderResToDimensions(resolution);
            return GetCaptureConfig(dimensions);
        }

        private static CameraCapturerConfiguration GetCaptureConfig(VideoDimensions dimensions)
        {
            // Fixed at 6 whatever the quality's frame rate; the result is not applied by
            // SetEncoders.
            int frameRate = 6;
            VideoFormat format = new VideoFormat(dimensions.width, dimensions.height, frameRate);

            CameraCapturerConfiguration cameraConfig = new CameraCapturerConfiguration
            {
                format = format,
                cameraDirection = CAMERA_DIRECTION.CAMERA_REAR
            };
            return cameraConfig;
        }

        #endregion
    }
}
