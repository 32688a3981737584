/*
 * Connects the app to a Tencent TRTC room for a session and maps the engine's callbacks onto the
 * app's stream objects. Connecting enters the room named by the server's ID, then waits until the
 * join callback marks the connection online or failed. On success it subscribes to remote-user,
 * leave and room-switch events and builds the outgoing audio and video streams. Each remote user
 * gets one incoming video and one incoming audio stream keyed by uid. Every leave, requested or
 * caused by a security failure, ends in DidDisconnect, which disposes the streams, unsubscribes
 * and reports the disconnect.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Tangle.App.Preferences;
using Tangle.App.Streaming.Tencent;
using Tangle.App.Telemetry;
using Tangle.App.Utility;
using trtc;
using Cysharp.Threading.Tasks;
using Debug = UnityEngine.Debug;

namespace Tangle.App.Streaming.Tencent
{
    public class TencentStreamingConnection :
        AbstractStreamingConnection
    {
        public TencentEngineInstance TencentEngine;
        private TRTCParams trtcParams;

        private bool videoWasPublished = false;
        private bool audioWasPublished = false;
        private bool screenWasShared = false;
        private IVideoStreamOut.ScreenshareConfig screenShareConfig;

        private readonly IPreferencesProvider _preferencesProvider;
        private readonly IErrorTracker _errorTracker;
        private IVideoStreamOut.VideoQualityType lastRequestedQuality;
        /// <summary>
        /// Reason reported with the next DISCONNECTED state. It is set to LOCAL when connecting and
        /// to SECURITY by OnSecurityFailure, and DidDisconnect reads it.
        /// </summary>
        private StreamStateChangedReason pendingDisconnectReason;
        private ConnectionConfig lastUsedConnectConfig;

        public ITRTCCloud TRTCCloud => TencentEngine.TRTCCloud;
        public TencentEventHandler eventHandler => TencentEngine.eventHandler;

        public VideoConfig videoConfig => TencentEngine.videoConfig;

        private IVideoStreamOut videoOut;
        private IAudioStreamOut audioOut;

        /// <summary>
        /// Incoming streams keyed by remote uid. OnRemoteUserJoined fills them, OnRemoteUserLeft
        /// and DidDisconnect empty them, and each successful join replaces them with new
        /// dictionaries.
        /// </summary>
        private Dictionary<uint, IVideoStreamIn> videoStreams = new Dictionary<uint, IVideoStreamIn>();
        private Dictionary<uint, IAudioStreamIn> audioStreams = new Dictionary<uint, IAudioStreamIn>();

        public override Dictionary<uint, IAudioStreamIn> AvailableIncomingAudioStreams() => audioStreams;

        public override Dictionary<uint, IVideoStreamIn> AvailableIncomingVideoStreams() => videoStreams;

        public override IAudioStreamOut OutgoingAudioStream() => audioOut;
        public override IVideoStreamOut OutgoingVideoStream() => videoOut;

        /// <summary>
        /// PreviewStream sets this even while online, and TeardownPreviewStream checks it to decide
        /// whether the engine preview needs stopping.
        /// </summary>
        bool previewing = false;
        public bool Previewing() => previewing;
        bool switchingChannel = false;
        bool joinFailed = false;

        /// <summary>
        /// Subscriptions go straight to the engine's event handler. Remove checks the handler for
        /// null, so unsubscribing returns quietly when the handler is absent.
        /// </summary>
        public override event Action<string, string> OSAudioFailure
        {
            add
            {
                TencentEngine.eventHandler.OSAudioFailure += value;
            }
            remove
            {
                if (TencentEngine.eventHandler != null)
                    TencentEngine.eventHandler.OSAudioFailure -= value;
            }
        }

        /// <summary>
        /// Exposes the handler's CameraFailedToStart event as the connection's video failure event,
        /// with the same null check on removal.
        /// </summary>
        public override event Action<string, string> OSVideoFailure
        {
            add
            {
                TencentEngine.eventHandler.CameraFailedToStart += value;
            }
            remove
            {
                if (TencentEngine.eventHandler != null)
                    TencentEngine.eventHandler.CameraFailedToStart -= value;
            }
        }

        public bool isVideoEnabled { get; private set; }
        /// <summary>
        /// Only OnLocalUserJoined sets this to true. ConnectToRoom and DidDisconnect set it to
        /// false.
        /// </summary>
        public bool isOnline { get; private set; }

        public override bool WaitForStreamOnTransition() => false;
        public override bool IsVideoEnabled => true;

        /// <summary>
        /// Changed only through OnStreamStateChanged.
        /// </summary>
        private StreamState _currentState = StreamState.DISCONNECTED;

        public TencentStreamingConnection(TencentEngineInstance tencentEngine, IPreferencesProvider preferencesProvider, IErrorTracker errorTracker, ITangleLogger logger, IRemoteConfiguration config) : base(logger, config)
        {
            this.TencentEngine = tencentEngine;
            _preferencesProvider = preferencesProvider;
            _errorTracker = errorTracker;
        }

        public override void SetupPreviewStream()
        {
            _logger.Info("Setting up preview stream");
            // Creates the stream only when none exists, so calling setup again keeps the current
            // one. It passes 0 where the session stream passes the user's id.
            videoOut ??= new TencentVideoStreamOut(this, 0, _logger);
        }

        public override void TeardownPreviewStream()
        {
            // Stops the engine preview only if it was started, then disposes the outgoing video
            // stream so the next setup or join builds a new one.
            if (previewing)
            {
                TencentEngine.TRTCCloud.stopLocalPreview();
            }

            if (this.videoOut != null)
            {
                this.videoOut.Dispose();
                this.videoOut = null;
            }
            previewing = false;
        }

        public override void PreviewStream(bool enabled)
        {
            previewing = enabled;
            if (isOnline) return; // in a session the camera stays as the user published it
            if (previewing)
            {
                _logger.Info("Starting preview");
                TencentEngine.TRTCCloud.startLocalPreview(true, null);
            }
            else
            {
                _logger.Info("Ending preview");
                TencentEngine.TRTCCloud.stopLocalPreview();
            }
            // Relies on SetupPreviewStream having created videoOut, because TeardownPreviewStream
            // and DidDisconnect set it to null.
            videoOut.SetPublishTo(enabled);
        }

        protected override async Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, CancellationToken cancellationToken)
        {
            // The preview stream is torn down before joining, and OnLocalUserJoined builds the
            // session's outgoing streams. A failed or cancelled join throws out of ConnectToRoom,
            // so Success is returned only after the room was entered.
            TeardownPreviewStream();
            await ConnectToRoom(Context.ServerInfo.uuid, cancellationToken, OnLocalUserJoined);
            return new OneOf.Types.Success();
        }

        protected override Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            // Exits the room only when a connection exists or is in progress. Stream cleanup
            // happens in DidDisconnect when the handler raises LeaveChannel.
            if (_currentState != StreamState.DISCONNECTED)
                LeaveChannel();
            return Task.CompletedTask;
        }

        public override void EnterPrivateRoom(string roomID)
        {
            _logger.Info("Entering private room");
            // Example: server uuid "abc" and room "7" give the room name "abc_7", and
            // ExitPrivateRoom switches back to plain "abc".
            SwapRoom(Context.ServerInfo.uuid + "_" + roomID);
        }

        public override void ExitPrivateRoom()
        {
            _logger.Info("Leaving private room");
            SwapRoom(Context.ServerInfo.uuid);
        }

        void SwapRoom(string serverID)
        {
            // The room is named by strRoomId with the numeric roomId left at zero, and userSig is
            // generated from the current user's id. OnSwitchedRoom clears the transitioning event
            // raised here once the engine reports the result.
            TRTCSwitchRoomConfig config = default;
            config.roomId = 0;
            config.strRoomId = serverID;
            config.userSig = TencentConfig.GetInstance().GenTestUserSig(Context.User.userId.ToString());
            SendTransitioningEvent(true);
            TencentEngine.TRTCCloud.switchRoom(config);
        }

        async UniTask ConnectToRoom(string uuid, CancellationToken cancellationToken, Action<int> joinChannelSuccessResponse)
        {
            // OnStreamStateChanged sends no event for CONNECTING; it only records the state.
            OnStreamStateChanged(StreamState.CONNECTING, StreamStateChangedReason.SUCCESS);

            // Reset here so a later ordinary leave reports LOCAL unless a security failure
            // replaces it.
            pendingDisconnectReason = StreamStateChangedReason.LOCAL;
            
            ConnectionConfig connectConfig = new ConnectionConfig(uuid, this.Context.User.userId, ((uint)this.Context.User.userId), this.Context.User.authToken);

            this.trtcParams = new trtc.TRTCParams
            {
                sdkAppId = 0, // SDKAppID placeholder
                privateMapKey = "",
                businessInfo = "",
                role = trtc.TRTCRoleType.TRTCRoleAnchor,
                roomId = 0,
                strRoomId = uuid,
                userId = this.Context.User.userId.ToString(),
                userSig = TencentConfig.GetInstance().GenTestUserSig(this.Context.User.userId.ToString())
            };

            _logger.Info("Entering room: " + this.trtcParams.strRoomId);
            // Both flags are cleared before enterRoom so the wait below sees only this attempt's
            // outcome.
            isOnline = false;
            joinFailed = false;

            // The join handler is attached before enterRoom so an early response is not missed,
            // and the finally block detaches it whatever happens. SecurityFailure stays attached
            // until DidDisconnect.
            TencentEngine.eventHandler.JoinChannelSuccess += joinChannelSuccessResponse;
            TencentEngine.eventHandler.SecurityFailure += OnSecurityFailure;

            try
            {
                await Task.Run(async () =>
                {
                    this.TRTCCloud.enterRoom(ref trtcParams, TencentEngine.scene);
                    // Checks on each Update until OnLocalUserJoined sets isOnline or joinFailed,
                    // or the token is cancelled. A joinFailed outcome leaves isOnline false and
                    // throws.
                    await UniTask.WaitUntil(() => isOnline || joinFailed, PlayerLoopTiming.Update, cancellationToken);
                    if (!isOnline)
                        throw new Exception("Tencent enter room failed.");
                }, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation exits the room and reports DISCONNECTED with reason SUCCESS, then
                // rethrows. This catch must come before the general one because
                // OperationCanceledException is also an Exception.
                LeaveChannel();
                OnStreamStateChanged(StreamState.DISCONNECTED, StreamStateChangedReason.SUCCESS);
                throw;
            }
            catch (Exception)
            {
                // Any other failure, including a refused join, exits the room, reports TIMEOUT and
                // rethrows. Example: a join result of -3 sets joinFailed, the wait ends, the throw
                // above is raised and lands here.
                LeaveChannel();
                OnStreamStateChanged(StreamState.DISCONNECTED, StreamStateChangedReason.TIMEOUT);
                throw;
            }
            finally
            {
                TencentEngine.eventHandler.JoinChannelSuccess -= joinChannelSuccessResponse;
            }
        }

        void OnLocalUserJoined(int result)
        {
            // Only a positive result counts as success. Zero or a negative value marks the join as
            // failed, which ConnectToRoom turns into an exception.
            if (result > 0)
            {
                _logger.Info("Tencent Enter Room Successful. A/V streaming activated. Connection result: " + result);
                TencentEngine.eventHandler.LeaveChannel += OnLeaveChannel;
                TencentEngine.eventHandler.RemoteUserJoined += OnRemoteUserJoined;
                TencentEngine.eventHandler.RemoteUserOffline += OnRemoteUserLeft;
                TencentEngine.eventHandler.SwitchRoom += OnSwitchedRoom;
                // Each join gets new dictionaries and outgoing streams, so nothing from an earlier
                // session carries over.
                videoStreams = new Dictionary<uint, IVideoStreamIn>();
                audioStreams = new Dictionary<uint, IAudioStreamIn>();
                videoOut = new TencentVideoStreamOut(this, Context.User.userId, _logger);
                audioOut = new TencentAudioStreamOut(this, _preferencesProvider.MicrophoneLevel);
                videoOut.LocalScreenshareStateChanged += OnLocalScreenshareChanged;
                // The state becomes CONNECTED before isOnline flips, and flipping isOnline is what
                // releases the wait in ConnectToRoom.
                OnStreamStateChanged(StreamState.CONNECTED, StreamStateChangedReason.SUCCESS);
                isOnline = true;
            }
            else
            {
                _logger.Error("Tencent Enter Room Unsuccessful. Connection result: " + result);
                joinFailed = true;
            }
            // Detaches itself after one response. ConnectToRoom's finally block removes the same
            // delegate as well.
            TencentEngine.eventHandler.JoinChannelSuccess -= OnLocalUserJoined;
        }

        void OnRemoteUserJoined(uint uid)
        {
            TencentVideoStreamIn newVideoStream = new TencentVideoStreamIn(this, uid, _logger);
            TencentAudioStreamIn newAudioStream = new TencentAudioStreamIn(this, uid);
            // A uid that is already present makes Dictionary.Add throw.
            videoStreams.Add(uid, newVideoStream);
            audioStreams.Add(uid, newAudioStream);
            SendRemoveStreamStateChangedEvent(uid, StreamState.CONNECTED);
        }

        void OnRemoteUserLeft(uint uid, int reason)
        {
            _logger.Info("Tencent other user left. Their sessionID: " + uid + " Reason: " + reason);
            // Each dictionary is checked on its own, so a uid missing from one is still removed
            // from the other. The disconnected event is sent even for an unknown uid.
            if (videoStreams.TryGetValue(uid, out IVideoStreamIn video))
            {
                video.Dispose();
                videoStreams.Remove(uid);
            }

            if (audioStreams.TryGetValue(uid, out IAudioStreamIn audio))
            {
                audio.Dispose();
                audioStreams.Remove(uid);
            }
           
            SendRemoveStreamStateChangedEvent(uid, StreamState.DISCONNECTED);
        }

        public void LeaveChannel()
        {
            // A null TRTCCloud is treated as the engine already being disposed, so the method only
            // logs.
            if (TencentEngine.TRTCCloud == null)
            {
                _logger.Warning("Can't call LeaveChannel after disposing of this class.");
                return;
            }
            _logger.Info("Leaving channel...");
            TencentEngine.TRTCCloud.exitRoom();
        }

        public override void SetAutomaticGainControl(bool enabled)
        {
        }

        public override void SetAcousticEchoCancellation(bool enabled)
        {
        }

        public override void SetNoiseSuppression(bool enabled)
        {
        }

        public override StreamState GetCurrentConnectionState() => _currentState;

        void OnSecurityFailure(int errorCode, string errorMsg)
        {
            _logger.Error("Tencent Security Failure: " + errorMsg);
            // Set before leaving so DidDisconnect reports SECURITY.
            pendingDisconnectReason = StreamStateChangedReason.SECURITY;
            LeaveChannel();
            // Runs the disconnect cleanup directly instead of waiting for the handler's
            // LeaveChannel event.
            OnLeaveChannel((int)errorCode);
        }

        void OnLeaveChannel(int reason)
        {
            DidDisconnect();
        }

        void DidDisconnect()
        {
            // Order: dispose each incoming stream before clearing its dictionary, then the
            // outgoing streams, then detach every session handler. Only after that is DISCONNECTED
            // reported with the pending reason.
            if (videoStreams != null)
            {
                foreach (var (_, value) in videoStreams)
                {
                    value.Dispose();
                }

                videoStreams.Clear();
            }

            if (audioStreams != null)
            {
                foreach (var kvp in audioStreams)
                {
                    kvp.Value.Dispose();
                }

                audioStreams.Clear();
            }

            if (audioOut != null)
            {
                audioOut.Dispose();
                audioOut = null;
            }

            if (videoOut != null)
            {
                // The screenshare handler is removed before disposal so the disposed stream can no
                // longer call back into this connection.
                videoOut.LocalScreenshareStateChanged -= OnLocalScreenshareChanged;
                videoOut.Dispose();
                videoOut = null;
            }

            TencentEngine.eventHandler.LeaveChannel -= OnLeaveChannel;
            TencentEngine.eventHandler.RemoteUserJoined -= OnRemoteUserJoined;
            TencentEngine.eventHandler.RemoteUserOffline -= OnRemoteUserLeft;
            TencentEngine.eventHandler.SecurityFailure -= OnSecurityFailure;
            TencentEngine.eventHandler.SwitchRoom -= OnSwitchedRoom;

            _logger.Info("Tencent: Disconnected");
            OnStreamStateChanged(StreamState.DISCONNECTED, pendingDisconnectReason);

            isOnline = false;
        }

        void OnStreamStateChanged(StreamState newState, StreamStateChangedReason reason)
        {
            // Every state is recorded, but only DISCONNECTED sends an event. CONNECTING and
            // CONNECTED change the stored state silently.
            _currentState = newState;
            
            if (newState != StreamState.DISCONNECTED)
                return;
            
            SendStreamDisconnectedEvent(reason);
        }
        
        public override void Dispose()
        {
            // With no TRTCCloud the method returns at once and skips both LeaveChannel and
            // base.Dispose.
            if (TencentEngine.TRTCCloud == null)
                return;

            LeaveChannel();
            base.Dispose();
        }

        public override void SetQualityScenario(IVideoStreamOut.VideoQualityType quality)
        {
            // Applies the quality to the incoming video streams that exist now and also keeps the
            // value in lastRequestedQuality.
            lastRequestedQuality = quality;
            foreach (var (_, value) in videoStreams)
            {
                value.SetQualityScenario(quality);
            }
        }

        void OnLocalScreenshareChanged(bool isScreenshared) => SendScreenshareStateChangedEvent();

        void OnSwitchedRoom(int errorCode, string errorStr)
        {
            SendTransitioningEvent(false);
            // A failed switch exits the room. A successful one calls CameraReady only when the
            // outgoing stream was publishing or screensharing, and the cast relies on videoOut
            // being the TencentVideoStreamOut created on join.
            if (errorCode != 0)
            {
                _logger.Error($"Error switching channel: {errorStr}");
                LeaveChannel();
            }
            else
            {
                if (videoOut.IsPublished() || videoOut.IsScreensharing())
                {
                    ((TencentVideoStreamOut)videoOut).CameraReady();
                }
            }
        }
    }
}
