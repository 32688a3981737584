/*
 * Forwards every captured local frame with its buffer config, and every rendered remote frame with
 * its channel and remote uid, unchanged to the one handler given at construction, then always
 * returns true to the engine.
 */
using Agora.Rtc;
using Tangle.App.Streaming.Agora;

namespace AgoraStreaming
{
    /// <summary>
    /// Hands the engine's pictures, local (captured) and remote (rendered), to the handler's frame
    /// events.
    /// </summary>
    public class AgoraVideoFrameObserver : IVideoFrameObserver
    {
        /// <summary>
        /// Set only in the constructor; both callbacks use it with no null check.
        /// </summary>
        private readonly AgoraEventHandler _handler;

        public AgoraVideoFrameObserver(AgoraEventHandler handler)
        {
            _handler = handler;
        }

        public override bool OnCaptureVideoFrame(VideoFrame videoFrame, VideoFrameBufferConfig config)
        {
            _handler.OnCaptureVideoFrame(videoFrame, config);
            return true;
        }

        public override bool OnRenderVideoFrame(string channelId, uint remoteUid, VideoFrame videoFrame)
        {
            _handler.OnRenderVideoFrame(channelId, remoteUid, videoFrame);
            return true;
        }
    }
}
