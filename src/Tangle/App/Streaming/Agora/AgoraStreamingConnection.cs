/*
 * Joins and leaves the session's Agora channel and owns its streams. PrepareInternal drops any
 * standalone preview, hooks the shared event handler, joins the channel, and waits for
 * OnJoinChannelSuccess, which creates the outgoing audio and video. OnRemoteUserJoined and
 * OnRemoteUserOffline add and dispose incoming streams keyed by uid, then raise the stream state
 * events. DisconnectInternal unhooks the handler, leaves the channel, and disposes every stream.
 * The preview methods drive the camera alone while not joined and defer to the session's stream
 * once joined. _joined is the flag that separates these two modes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Agora.Rtc;
using Cysharp.Threading.Tasks;
using OneOf.Types;
using Tangle.App.Preferences;

namespace Tangle.App.Streaming.Agora
{
    /// <summary>
    /// The session's Agora channel, named by the server's uuid, which the local user joins under
    /// their user id. Remote users' streams start unsubscribed; the subscription manager picks them.
    /// </summary>
    public class AgoraStreamingConnection : AbstractStreamingConnection
    {
        public readonly AgoraEngineInstance AgoraInstance;

        private readonly IPreferencesProvider _preferences;
        /// <summary>
        /// Keyed by remote uid: entries are added on join and disposed on offline or disconnect.
        /// </summary>
        private readonly Dictionary<uint, IVideoStreamIn> _videoIn = new Dictionary<uint, IVideoStreamIn>();
        private readonly Dictionary<uint, IAudioStreamIn> _audioIn = new Dictionary<uint, IAudioStreamIn>();
        private IVideoStreamOut _videoOut;
        private IAudioStreamOut _audioOut;
        /// <summary>
        /// Remembered so that streams from users who join later start at the current quality.
        /// </summary>
        private IVideoStreamOut.VideoQualityType _quality;
        /// <summary>
        /// _joined is set by the join callback and cleared on disconnect; _videoOutError follows
        /// the outgoing video's Error and Started events.
        /// </summary>
        private bool _joined, _previewing, _videoOutError;

        private IRtcEngine Engine => AgoraInstance.Engine;
        private AgoraEventHandler Handler => AgoraInstance.EventHandler;

        public AgoraStreamingConnection(AgoraEngineInstance agoraInstance, IPreferencesProvider preferences, ITangleLogger logger,
            IRemoteConfiguration config) : base(logger, config)
        {
            AgoraInstance = agoraInstance;
            _preferences = preferences;
        }

        public override event Action<string, string> OSAudioFailure
        {
            // Forwarded to the shared handler, so a subscriber stays attached across sessions
            // until it removes itself.
            add => Handler.OSAudioFailure += value;
            remove => Handler.OSAudioFailure -= value;
        }

        public override event Action<string, string> OSVideoFailure
        {
            add => Handler.CameraFailedToStart += value;
            remove => Handler.CameraFailedToStart -= value;
        }

        public override IVideoStreamOut OutgoingVideoStream() => _videoOut;
        public override IAudioStreamOut OutgoingAudioStream() => _audioOut;
        public override Dictionary<uint, IVideoStreamIn> AvailableIncomingVideoStreams() => _videoIn;
        public override Dictionary<uint, IAudioStreamIn> AvailableIncomingAudioStreams() => _audioIn;
        public override bool WaitForStreamOnTransition() => false;

        public bool Previewing() => _previewing;

        /// <summary>
        /// The outgoing video reported an error and has not started since.
        /// </summary>
        public bool EncounteredVideoOutError() => _videoOutError;

        protected override async Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, CancellationToken cancellationToken)
        {
            // Runs while _joined is still false, so any preview video out is dropped before the
            // session creates its own.
            TeardownPreviewStream();
            var connectConfig = new ConnectionConfig(sessionContext.ServerInfo.uuid, sessionContext.User.userId, sessionContext.User.userId,
                sessionContext.User.authToken);
            Handler.JoinChannelSuccess += OnJoinChannelSuccess;
            Handler.RemoteUserJoined += OnRemoteUserJoined;
            Handler.RemoteUserOffline += OnRemoteUserOffline;
            Handler.SecurityFailure += OnSecurityFailure;

            _logger.Info("Joining channel " + connectConfig.ChannelName);
            int result = Engine.JoinChannel("", connectConfig.ChannelName, connectConfig.Uid, AgoraInstance.Options);
            // A nonzero join result fails immediately, without waiting for the join callback.
            if (result != 0)
                return new ServiceConnectionError(new UnhandledError(new ErrorCodeException(ErrorCode.AV_ConnectFailed, "JoinChannel: " + result)));
            try
            {
                // Polls every Update until OnJoinChannelSuccess sets _joined; cancellation turns
                // into a Cancelled result instead of an exception.
                await UniTask.WaitUntil(() => _joined, PlayerLoopTiming.Update, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return new Cancelled();
            }
            return new Success();
        }

        protected override Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            // Unhooking comes before leaving the channel, so a late join or user callback cannot
            // add streams after they have been cleared below.
            Handler.JoinChannelSuccess -= OnJoinChannelSuccess;
            Handler.RemoteUserJoined -= OnRemoteUserJoined;
            Handler.RemoteUserOffline -= OnRemoteUserOffline;
            Handler.SecurityFailure -= OnSecurityFailure;
            Engine.LeaveChannel();

            foreach (var video in _videoIn.Values)
                video.Dispose();
            foreach (var audio in _audioIn.Values)
                audio.Dispose();
            _videoIn.Clear();
            _audioIn.Clear();
            _audioOut?.Dispose();
            _audioOut = null;
            // Clearing the video out also ends any screen share and disposes the stream.
            SetVideoOut(null);
            Engine.EnableLocalVideo(false);
            // Once cleared, the preview methods act on the camera on their own again.
            _joined = false;
            _logger.Info("Left channel");
            return Task.CompletedTask;
        }

        private void OnJoinChannelSuccess(string channel, uint uid, int elapsed)
        {
            // The outgoing streams exist only after a join, so OutgoingAudioStream and
            // OutgoingVideoStream return null before one.
            _audioOut = new AgoraAudioStreamOut(this, Handler, _preferences, _logger);
            SetVideoOut(new AgoraVideoStreamOut(this, Handler, AgoraInstance.VideoConfig));
            // Set last, so PrepareInternal finishes only once both outgoing streams exist.
            _joined = true;
        }

        private void OnRemoteUserJoined(uint uid, int elapsed)
        {
            // The engine receives a newcomer's streams until told otherwise; stop that so the
            // engine agrees with the new streams, which start unsubscribed.
            Engine.MuteRemoteAudioStream(uid, true);
            Engine.MuteRemoteVideoStream(uid, true);
            var video = new AgoraVideoStreamIn(this, Handler, uid);
            // Uses the stored scenario, so a newcomer matches the quality chosen before they
            // joined.
            video.SetQualityScenario(_quality);
            _videoIn[uid] = video;
            _audioIn[uid] = new AgoraAudioStreamIn(Engine, Handler, this, uid, AgoraInstance.AudioConfig.useSpatialAudio);
            // Raised after both dictionaries hold the user's streams, so listeners can find them.
            SendRemoveStreamStateChangedEvent(uid, StreamState.Added);
        }

        private void OnRemoteUserOffline(uint uid, USER_OFFLINE_REASON_TYPE reason)
        {
            // An offline uid with no streams still produces a Removed event.
            if (_videoIn.Remove(uid, out var video))
                video.Dispose();
            if (_audioIn.Remove(uid, out var audio))
                audio.Dispose();
            SendRemoveStreamStateChangedEvent(uid, StreamState.Removed);
        }

        private void OnSecurityFailure(string message)
        {
            _logger.Error("Agora security failure: " + message);
            SendStreamDisconnectedEvent(StreamStateChangedReason.SECURITY);
        }

        /// <summary>
        /// Replaces the outgoing video, ending the old one's screen share.
        /// </summary>
        private void SetVideoOut(IVideoStreamOut videoOut)
        {
            // The old stream is unhooked before it is disposed, so its final events do not reach
            // this connection.
            if (_videoOut != null)
            {
                if (_videoOut.IsScreensharing())
                    _videoOut.DisableScreenshare();
                _videoOut.LocalScreenshareStateChanged -= OnLocalScreenshareChanged;
                _videoOut.Error -= OnVideoOutError;
                _videoOut.Started -= OnVideoOutStarted;
                _videoOut.Dispose();
            }
            _videoOut = videoOut;
            // Any replacement, including null, clears the error flag; for example, after a camera
            // error, a new preview stream reports no error until it raises one itself.
            _videoOutError = false;
            if (videoOut == null)
                return;
            videoOut.LocalScreenshareStateChanged += OnLocalScreenshareChanged;
            videoOut.Error += OnVideoOutError;
            videoOut.Started += OnVideoOutStarted;
        }

        private void OnLocalScreenshareChanged(bool isScreensharing) => SendScreenshareStateChangedEvent();
        /// <summary>
        /// Both recoverable and unrecoverable errors set the flag.
        /// </summary>
        private void OnVideoOutError(bool unrecoverable) => _videoOutError = true;
        private void OnVideoOutStarted() => _videoOutError = false;

        /// <summary>
        /// Outside a session the preview has an outgoing video of its own; in a session it shows the
        /// session's.
        /// </summary>
        public override void SetupPreviewStream()
        {
            // In a session _videoOut is already the session's stream, so it is kept.
            if (_videoOut == null)
                SetVideoOut(new AgoraVideoStreamOut(this, Handler, AgoraInstance.VideoConfig));
        }

        public override void TeardownPreviewStream()
        {
            // Does nothing while joined, so the session's outgoing video survives.
            if (_joined)
                return;
            if (_previewing)
                PreviewStream(false);
            SetVideoOut(null);
        }

        /// <summary>
        /// Outside a session this turns the camera on or off; in a session the camera stays as the
        /// user published it.
        /// </summary>
        public override void PreviewStream(bool enabled)
        {
            // The flag and the engine preview follow every call, even while joined.
            _previewing = enabled;
            if (enabled)
                Engine.StartPreview();
            else
                Engine.StopPreview();
            // Publishing is switched only outside a session.
            if (!_joined)
                _videoOut?.SetPublishTo(enabled);
        }

        public override void SetQualityScenario(IVideoStreamOut.VideoQualityType quality)
        {
            _quality = quality;
            // Applied to existing incoming streams now and stored in _quality for later ones.
            foreach (var video in _videoIn.Values)
                video.SetQualityScenario(quality);
        }

        /// <summary>
        /// Each audio processing switch is passed to the engine as a named parameter.
        /// </summary>
        public override void SetAutomaticGainControl(bool enabled) => Engine.SetParameter("che.audio.agc.enable", enabled);
        public override void SetAcousticEchoCancellation(bool enabled) => Engine.SetParameter("che.audio.aec.enable", enabled);
        public override void SetNoiseSuppression(bool enabled) => Engine.SetParameter("che.audio.ns.enable", enabled);
    }
}
