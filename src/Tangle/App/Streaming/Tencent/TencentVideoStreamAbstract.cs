/*
 * Base for the incoming and outgoing TRTC video streams. It holds the connection, its event
 * handler, the logger and the user ID that both share, plus a render target that can be set only
 * once.
 */
using trtc;
using UnityEngine;

namespace Tangle.App.Streaming.Tencent
{
    public abstract class TencentVideoStreamAbstract
    {
        protected IVideoRenderTarget _videoRenderTarget;
        
        protected TencentStreamingConnection _tencentConnection;
        protected TencentEventHandler _eventHandler;
        protected ITangleLogger _logger;
        protected uint _uid;

        public TencentVideoStreamAbstract(TencentStreamingConnection tencentConnection, uint uid, ITangleLogger logger)
        {
            _tencentConnection = tencentConnection;
            _eventHandler = tencentConnection.eventHandler;
            _uid = uid;
            _logger = logger;
        }

        /// <summary>
        /// Only the first non-null target is kept. A second call, or a null target, logs an error
        /// and leaves the field unchanged.
        /// </summary>
        public void SetVideoStreamTargetTo(IVideoRenderTarget target)
        {
            if (_videoRenderTarget != null)
            {
                Debug.LogError("target already set?");
            }
            else if (target == null)
            {
                Debug.LogError("Cannot set a null videoRenderTarget");
            }
            else
                _videoRenderTarget = target;
        }
    }
}
