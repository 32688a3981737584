using System;
using System.Collections.Generic;
using JalroLix.Core.Unity;

namespace Tangle.App.Streaming
{
    /// <summary>
    /// A streaming provider's connection as a session service: Connect joins the server's channel,
    /// Disconnect leaves it.
    /// </summary>
    public abstract class AbstractStreamingConnection : SessionService, IStreamingConnection
    {
        public event Action<bool> Transitioning;
        public event Action<uint, StreamState> RemoteStreamStateChanged;
        /// <summary>
        /// The local user started or stopped sharing a screen.
        /// </summary>
        public event Action ScreenshareStateChanged;

        public abstract event Action<string, string> OSAudioFailure;
        public abstract event Action<string, string> OSVideoFailure;

        protected AbstractStreamingConnection(ITangleLogger logger, IRemoteConfiguration config) : base(logger)
        {
        }

        public abstract IVideoStreamOut OutgoingVideoStream();
        public abstract IAudioStreamOut OutgoingAudioStream();
        public abstract Dictionary<uint, IVideoStreamIn> AvailableIncomingVideoStreams();
        public abstract Dictionary<uint, IAudioStreamIn> AvailableIncomingAudioStreams();

        public abstract void SetupPreviewStream();
        public abstract void TeardownPreviewStream();
        public abstract void PreviewStream(bool enabled);
        public abstract void SetQualityScenario(IVideoStreamOut.VideoQualityType quality);
        public abstract void SetAutomaticGainControl(bool enabled);
        public abstract void SetAcousticEchoCancellation(bool enabled);
        public abstract void SetNoiseSuppression(bool enabled);
        public abstract bool WaitForStreamOnTransition();

        public virtual bool IsVideoEnabled => true;

        public virtual StreamState GetCurrentConnectionState() =>
            IsConnected ? StreamState.CONNECTED : IsConnecting ? StreamState.CONNECTING : StreamState.DISCONNECTED;

        // Only a provider that can move the user to a room's own channel overrides these.
        public virtual void EnterPrivateRoom(string roomID) => throw new NotSupportedException();
        public virtual void ExitPrivateRoom() => throw new NotSupportedException();

        protected void SendTransitioningEvent(bool transitioning) => Transitioning?.SafeInvoke(transitioning, _logger.Exception);

        protected void SendRemoveStreamStateChangedEvent(uint uid, StreamState state) =>
            RemoteStreamStateChanged?.SafeInvoke(uid, state, _logger.Exception);

        protected void SendScreenshareStateChangedEvent() => ScreenshareStateChanged?.SafeInvoke(_logger.Exception);

        /// <summary>
        /// The channel was lost. Unless the local user left it, the connected service disconnects,
        /// so the session hears of it through ServiceDisconnected.
        /// </summary>
        protected void SendStreamDisconnectedEvent(StreamStateChangedReason reason)
        {
            if (!IsConnected || reason == StreamStateChangedReason.LOCAL)
                return;
            _logger.Warning("Streaming channel lost: " + reason);
            _ = Disconnect(new ServiceConnectionError(new UnhandledError(new ErrorCodeException(ErrorCode.AV_ConnectFailed, reason.ToString()))));
        }
    }
}
