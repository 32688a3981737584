/*
 * Presents one remote user's video from a TRTC connection. The constructor registers this object
 * as the BGRA32 buffer render callback for the user's big and sub streams, and subscribes to
 * remote video-available and first-frame events. Availability changes start or stop the SDK's
 * remote view and raise Prepping, Stopped or Error. Each rendered frame is wrapped, moved to
 * Unity's main thread and raised as VideoFrameDataReceived, with Started raised before the first
 * one. Dispose raises Stopped and undoes every registration.
 */
using Cysharp.Threading.Tasks;
using System;
using trtc;
using static Tangle.App.Streaming.IVideoStreamOut;
using UnityEngine;

namespace Tangle.App.Streaming.Tencent
{
    public class TencentVideoStreamIn : TencentVideoStreamAbstract, ITRTCVideoRenderCallback, IVideoStreamIn
    {
        public bool IsSubscribed { get; private set; }

        public event Action Prepping;
        public event Action Started;
        public event Action Stopped;
        public event Action<bool> Error;
        public event Action<VideoFrameData> VideoFrameDataReceived;
        public bool IsVisible { get; set; }


        private const double HIGH_QUALITY_TIME = 10;
        private System.Timers.Timer QualityCheckTimer;
        private DateTime LastFrozen;
        private bool LowQuality = false;
        private VideoQualityType lastRequestedQuality;
        
        private TRTCVideoStreamType lastStreamType = TRTCVideoStreamType.TRTCVideoStreamTypeBig;

        private bool isScreenSharing = false;
        /// <summary>
        /// Setting this re-applies the last requested quality; SetQualityScenario only records it.
        /// </summary>
        public bool IsScreenSharing
        {
            get => isScreenSharing;
            set
            {
                isScreenSharing = value;
                // making sure we set the proper video quality for the given type
                SetQualityScenario(lastRequestedQuality);
            }
        }

        public bool NeedToFlipStream()
        {
            return !isScreenSharing;
        }

        private bool _streaming = false;
        private bool _firstFrameReceived = false;

        public bool Streaming() => _streaming;
        public bool FirstFrameReceived() => _firstFrameReceived;

        public TencentVideoStreamIn(TencentStreamingConnection tencentConnection, uint uid, ITangleLogger logger) : base(tencentConnection, uid, logger)
        {
            // Both stream types are registered because the sender captures camera video on the big
            // stream and screen shares on the sub stream.
            tencentConnection.TRTCCloud.setRemoteVideoRenderCallback(uid.ToString(), TRTCVideoStreamType.TRTCVideoStreamTypeBig, TRTCVideoPixelFormat.TRTCVideoPixelFormat_BGRA32, TRTCVideoBufferType.TRTCVideoBufferType_Buffer, this);
            tencentConnection.TRTCCloud.setRemoteVideoRenderCallback(uid.ToString(), TRTCVideoStreamType.TRTCVideoStreamTypeSub, TRTCVideoPixelFormat.TRTCVideoPixelFormat_BGRA32, TRTCVideoBufferType.TRTCVideoBufferType_Buffer, this);
            
            
            // Publish event handler to recieve video
            tencentConnection.eventHandler.RemoteVideoAvailable += OnRemoteVideoStateChanged;
            tencentConnection.eventHandler.FirstRemoteVideoFrame += OnFirstRemoteVideoFrame;
        }
        
        public void Dispose()
        {
            Stopped?.Invoke();
            _eventHandler.RemoteVideoAvailable -= OnRemoteVideoStateChanged;
            _eventHandler.FirstRemoteVideoFrame -= OnFirstRemoteVideoFrame;
            // A null callback unregisters this object for each stream type before the remote views
            // are stopped.
            _tencentConnection.TRTCCloud.setRemoteVideoRenderCallback(_uid.ToString(), TRTCVideoStreamType.TRTCVideoStreamTypeBig, TRTCVideoPixelFormat.TRTCVideoPixelFormat_BGRA32, TRTCVideoBufferType.TRTCVideoBufferType_Buffer, null);
            _tencentConnection.TRTCCloud.setRemoteVideoRenderCallback(_uid.ToString(), TRTCVideoStreamType.TRTCVideoStreamTypeSub, TRTCVideoPixelFormat.TRTCVideoPixelFormat_BGRA32, TRTCVideoBufferType.TRTCVideoBufferType_Buffer, null);
            _tencentConnection.TRTCCloud.stopRemoteView(_uid.ToString(), TRTCVideoStreamType.TRTCVideoStreamTypeBig);
            _tencentConnection.TRTCCloud.stopRemoteView(_uid.ToString(), TRTCVideoStreamType.TRTCVideoStreamTypeSub);
            _streaming = false;
        }

        private void OnFirstRemoteVideoFrame(uint uid, TRTCVideoStreamType streamType, int width, int height)
        {
            // The event fires for every remote user, so other IDs are ignored.
            if (uid != _uid) return;
        
            Started?.Invoke();
            _firstFrameReceived = true;
        }

        private void OnRemoteVideoStateChanged(uint uid, bool available, TRTCVideoStreamType streamType)
        {
            if (uid != _uid)
                return;
            _logger.Info("Remote video state changed.  Available: "+available+"  StreamType: "+streamType);
        
            // A newly available stream becomes the tracked type, and the first-frame flag is reset
            // so its first rendered frame raises Started.
            if (available)
            {
                _tencentConnection.TRTCCloud.startRemoteView(uid.ToString(), streamType, null);

                Prepping?.Invoke();
                _streaming = true;
                lastStreamType = streamType;
                _firstFrameReceived = false;
            }
            else if (lastStreamType == streamType)
            {
                _tencentConnection.TRTCCloud.stopRemoteView(uid.ToString(), streamType);
                Stopped?.Invoke();
                _streaming = false;
                _firstFrameReceived = false;
            }
            else if (!_firstFrameReceived)
            {
                Error?.Invoke(false);
            }
        }

        /// <summary>
        /// Runs on an SDK callback thread. The string user ID is parsed back to a number to filter
        /// out other users' frames.
        /// </summary>
        public async void onRenderVideoFrame(string userId, TRTCVideoStreamType streamType, TRTCVideoFrame frame)
        {
            
            if (Convert.ToUInt32(userId) != _uid)
                return;

            VideoFrameData frameData = new VideoFrameData(
                Convert.ToInt32(frame.width), 
                Convert.ToInt32(frame.height),
                frame.data);
            
            // Events are raised only after switching to Unity's main thread, so handlers can touch
            // Unity objects.
            await UniTask.SwitchToMainThread();
            VideoFrameDataReceived?.Invoke(frameData);
            
            // Raises Started here unless OnFirstRemoteVideoFrame has already set the flag.
            if (!_firstFrameReceived)
            {
                Started?.Invoke();
            }

            _firstFrameReceived = true;
        }

        public bool Subscribe()
        {
            return SetSubscription(true);
        }

        public bool Unsubscribe()
        {
            return SetSubscription(false);
        }

        /// <summary>
        /// Unsubscribing mutes this user's remote video in the SDK; the stored flag is returned.
        /// </summary>
        private bool SetSubscription(bool subscribe)
        {
            _tencentConnection.TRTCCloud.muteRemoteVideoStream(_uid.ToString(), !subscribe);
            IsSubscribed = subscribe;
            return IsSubscribed;
        }

        /// <summary>
        /// Only records the quality; nothing is sent to the SDK from this class.
        /// </summary>
        public void SetQualityScenario(VideoQualityType quality)
        {
            lastRequestedQuality = quality;
        }
    }
}
