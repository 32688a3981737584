/*
 * Shows one user's panel in a room: their avatar, their video, audio-driven mouth waves, a
 * per-user volume slider, a heart button and a buffering indicator. The panel also moves itself
 * into the layout of the room the user is in. Zenject calls Construct, which only stores
 * dependencies. Load must then be awaited: it applies the avatar, chooses the local outgoing
 * stream or the remote incoming streams, sets up child components, replays the current state and
 * subscribes to change events. The buffering indicator is shown during transitions and hidden by
 * state changes, by the first video frame or by audio activity. OnDestroy removes the
 * subscriptions.
 */
using System;
using System.Threading;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Tangle.App;
using Tangle.App.Input;
using Tangle.App.Preferences;
using Tangle.App.Streaming;
using Tangle.App.UI;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Avatar;
using Tangle.Avatar.Unity;
using Tangle.Messaging;
using Tangle.PersistentData;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;


namespace Tangle.App.Unity
{
    /// <summary>
    /// Pointer enter and exit show and hide the volume slider, but only on panels for remote users.
    /// </summary>
    public class UserPanelUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Receives the local outgoing video stream or the remote stream for _userId. Its
        /// first-frame event is what normally hides the buffering indicator.
        /// </summary>
        [SerializeField]
        private JalroLix.Core.Unity.Ref<IVideoRenderTarget> renderTarget = null;
        /// <summary>
        /// Active while the user is transitioning. Several handlers deactivate it once a stream,
        /// audio or a state change shows it is no longer needed.
        /// </summary>
        [SerializeField]
        private GameObject buffering = null;

        /// <summary>
        /// The slider value is stored per user id in the UserVolumesDictionary preference.
        /// </summary>
        [Space]
        [SerializeField]
        private Slider volumeSlider = null;
        /// <summary>
        /// Active when the volume is exactly 0, and updated only on remote panels.
        /// </summary>
        [SerializeField]
        private GameObject volumeMuteIndicator = null;

        /// <summary>
        /// Shown and given a listener only on remote panels.
        /// </summary>
        [SerializeField]
        private Button userHeartButton = null;

        [Space]
        [SerializeField]
        private Avatar.Unity.Avatar avatar = null;

        /// <summary>
        /// Set up only when the avatar state is an ILocalAvatarState, and torn down in OnDestroy
        /// only when _isLocal is true.
        /// </summary>
        [SerializeField]
        private LocalAvatarControls avatarControls = null;
        /// <summary>
        /// Driven by the avatar's mouth openness.
        /// </summary>
        [SerializeField]
        private AudioWiggleMotor volumeWaves = null;

        /// <summary>
        /// Invoked once at the end of Load with the local flag.
        /// </summary>
        [Space]
        [SerializeField]
        private UnityEvent<bool> onIsLocal = null;

        /// <summary>
        /// Its visibility decides whether a remote video stream is marked visible and its
        /// subscription recalculated.
        /// </summary>
        [SerializeField]
        private UIVisibilityCheck uiVisibilityCheck = null;

        /// <summary>
        /// A sequence that is still playing is killed before the panel is re-added to a room
        /// layout.
        /// </summary>
        private Sequence                               _changeRoomSequence;
        private FingieUI                               _fingieUI;
        private IAudioStream                           _audioStream;
        private UserHeartGenerator                     _userHeartGenerator;
        private UserPanelStatus                        _userPanelStatus;
        /// <summary>
        /// Stays false until Load inspects the runtime type of the panel state.
        /// </summary>
        private bool                                   _isLocal = false;
        private IVideoStreamOut                        _localVideoStream;
        /// <summary>
        /// Null until an incoming video stream for _userId exists. Visibility and screen-share
        /// updates do nothing to the stream while it is null.
        /// </summary>
        private IVideoStreamIn                         _remoteVideoStream;
        private ISubscriptionManager                   _videoSubscriptionManager;
        /// <summary>
        /// The last visibility passed in, reused when a remote stream arrives later.
        /// </summary>
        private bool                                   _isVisible;
        private EntitySystem                           _entitySystem;
        private IInputSystem                           _inputSystem;
        private uint                                   _userId;
        private ILocalUserPanelState                   _localUserPanelState;
        private IUserPanelState                        _userPanelState;
        private IPreferencesProvider                   _prefs;
        private IAvatarState                           _avatarState;
        private MembershipProfile<MemberProfileData>   _memberProfile;
        private IStreamingConnection                   _streamingConnection;
        private IMessageProvider                       _messageProvider;
        private INotificationService                   _notifications;
        private RoomOperations                         _roomOperations;
        private ITangleLogger                          _logger;
        private IUserPanelStateProvider                _userPanelStateProvider;


        /// <summary>
        /// Seconds that the render target is given to clean up after a remote stream is removed.
        /// </summary>
        public const float PreviewCleanupTimeout = 5.0f;

        private         ScreenShareInfo _screenShareInfo;

        /// <summary>
        /// Reparents with world position kept, then only stores references. No events are
        /// subscribed until Load runs.
        /// </summary>
        [Inject]
        public void Construct(
            Transform                                  parent,
            uint                                       userId,
            IMessageProvider                           messaging,
            IAvatarState                               avatarState,
            IUserPanelState                            userPanelState,
            ILocalUserPanelState                       localUserPanelState,
            MembershipProfile<MemberProfileData>       membershipProfile,
            INotificationService                       notifications,
            IStreamingConnection                       streamingConnection,
            ISubscriptionManager                       videoSubscriptionManager,
            IPreferencesProvider                       prefs,
            EntitySystem                               entitySystem,
            IInputSystem                               inputSystem,
            ITangleLogger                              logger,
            ScreenShareInfo                            info,
            RoomOperations                             roomOperations,
            IUserPanelStateProvider                    userPanelStateProvider)
        {
            transform.SetParent(parent, true);

            _userPanelStateProvider = userPanelStateProvider;
            _messageProvider = messaging;
            _memberProfile   = membershipProfile;
            _userId          = userId;

            _avatarState       = avatarState;
            _userPanelState    = userPanelState;
            _localUserPanelState    = localUserPanelState;

            _notifications     = notifications;

            _streamingConnection     = streamingConnection;
            _videoSubscriptionManager = videoSubscriptionManager;
            _prefs             = prefs;
            _entitySystem      = entitySystem;
            _inputSystem       = inputSystem;

            _logger = logger;

            _screenShareInfo = info;
            _roomOperations = roomOperations;
        }

        /// <summary>
        /// Null checks guard the state that Load may never have set. Detaching a handler that was
        /// never attached has no effect in C#, so the visibility and first-frame lines run
        /// unconditionally.
        /// </summary>
        public void OnDestroy()
        {
            uiVisibilityCheck.VisibilityChanged -= OnUserPanelVisibilityChanged;
            if (_userPanelState != null)
            {
                _userPanelState.CurrentRoomIdChanged -= OnRoomChanged;
                _userPanelState.IsVideoOnChanged -= OnVideoStatusChanged;
                _userPanelState.IsTransitioningChanged -= OnTransitioningChanged;
                _userPanelState.IsScreenShareOnChanged -= OnScreenShareStatusChanged;
                _userPanelState = null;
            }

            if (_localUserPanelState != null)
            {
                _localUserPanelState.IsScreenShareOnChanged -= OnScreenShareStatusChanged;
            }

            if (_avatarState != null)
            {
                _avatarState.MouthOpennessChanged -= OnAvatarMouthOpennessChanged;
                _avatarState.ReactionChanged -= this.OnReactionsStateChange;
            }

            if (volumeSlider)
            {
                volumeSlider.onValueChanged.RemoveListener(OnVolumeSliderChanged);
            }
            
            if (_audioStream != null)
            {
                _audioStream.TransmittingStateChanged -= AudioChanged;
            }

            // Local panels own the avatar controls; remote panels own the heart listener and the
            // remote stream subscription.
            if (_isLocal)
            {
                if (avatarControls) avatarControls.Teardown();
            }
            else
            {
                if (userHeartButton) userHeartButton.onClick.RemoveListener(OnUserHeartButtonPressed);

                if (_streamingConnection != null)
                {
                    _streamingConnection.RemoteStreamStateChanged -= OnStreamConnectionChanged;
                    _streamingConnection.Transitioning            -= LocalUserTransitioned;
                    _streamingConnection                          =  null;
                }
            }
            
            if (_userPanelStatus)
            {
                _userPanelStatus.Teardown();
                _userPanelStatus = null;
            }

            if (_memberProfile?.data != null)
            {
                _memberProfile.data.AvatarDataChanged  -= OnAvatarDataChanged;
                _memberProfile.data.DisplayNameChanged -= OnDisplayNameChanged;
                _memberProfile = null;
            }

            if (_fingieUI)
            {
                _fingieUI.Teardown();
                _fingieUI = null;
            }
            
            renderTarget.Value.OnFirstFrameReceived -= VideoStarted;
        }

        /// <summary>
        /// Renames the GameObject, so a display name N gives "UserPanelUI N", which makes panels
        /// easy to tell apart in the scene hierarchy.
        /// </summary>
        private void SetDisplayName(string displayName)
        {
            name = $"UserPanelUI {displayName}";
        }

        /// <summary>
        /// The order matters: the avatar is customized before it is bound to its state, and current
        /// state is replayed through the change handlers before those handlers are subscribed. That
        /// way the panel starts correct and later events only apply deltas.
        /// </summary>
        public async UniTask Load(CancellationToken cancellationToken)
        {
            // A panel is local when its state object also implements ILocalUserPanelState.
            _isLocal           = _userPanelState is ILocalUserPanelState;

            // Missing avatar data is replaced by an empty string before customization.
            avatar.Customization.SetData(_memberProfile.data.AvatarData ?? "");
            await avatar.Customization.Apply(cancellationToken, true);
            _avatarState.MouthOpennessChanged += OnAvatarMouthOpennessChanged;
            _avatarState.ReactionChanged += this.OnReactionsStateChange;
            avatar.BindTo(_avatarState);

            // Avatar controls depend on the avatar state type, not on _isLocal.
            if (_avatarState is ILocalAvatarState localAvatarState)
            {
                avatarControls.Setup(localAvatarState, _streamingConnection.OutgoingAudioStream());
            }

            SetDisplayName(_memberProfile.data.DisplayName);

            _memberProfile.data.DisplayNameChanged += OnDisplayNameChanged;
            _memberProfile.data.AvatarDataChanged += OnAvatarDataChanged;
            // Called once with an empty previous value so the current avatar data goes through the
            // same path as later changes. It is async void, so Load does not wait for it.
            OnAvatarDataChanged(_memberProfile.data, string.Empty, _memberProfile.data.AvatarData);

            if (_isLocal)
            {
                _localVideoStream = _streamingConnection.OutgoingVideoStream();
                renderTarget.Value.Initialize(_localVideoStream);
            }
            else
            {
                // Remote streams are keyed by user id. If none exists yet,
                // OnStreamConnectionChanged fills the stream in when it is added.
                var incomingStreams = _streamingConnection.AvailableIncomingVideoStreams();
                if (incomingStreams.TryGetValue(_userId, out var stream))
                {
                    _remoteVideoStream = stream;
                    renderTarget.Value.Initialize(stream);
                }

                var incomingAudio = _streamingConnection.AvailableIncomingAudioStreams();
                if (incomingAudio.TryGetValue(_userId, out var audioStreamIn))
                {
                    _audioStream = audioStreamIn;
                }

                _streamingConnection.RemoteStreamStateChanged += OnStreamConnectionChanged;

                userHeartButton.onClick.AddListener(OnUserHeartButtonPressed);
            }
            
            // On local panels _audioStream is not assigned in Load, so no audio subscription is
            // made here.
            if (_audioStream != null)
            {
                _audioStream.TransmittingStateChanged += AudioChanged;
            }
           
            // Subscribed for both local and remote panels. LocalUserTransitioned itself ignores
            // local panels.
            _streamingConnection.Transitioning += LocalUserTransitioned;
            renderTarget.Value.OnFirstFrameReceived += VideoStarted;

            // FingieUI, UserHeartGenerator and UserPanelStatus are expected among the children; if
            // one is absent, the Setup call on the null result fails.
            _fingieUI = GetComponentInChildren<FingieUI>();
            _fingieUI.Setup(_userPanelState, gameObject);
          
            _userHeartGenerator = GetComponentInChildren<UserHeartGenerator>();
            _userHeartGenerator.Setup(_userId);

            _userPanelStatus = GetComponentInChildren<UserPanelStatus>();
            _userPanelStatus.Setup(_userPanelState, _prefs, _notifications);

            // The slider stays hidden until the pointer enters. The saved volume is restored
            // before the change listener is added, so restoring it does not write back to
            // preferences.
            volumeSlider.gameObject.SetActive(false);
            userHeartButton.gameObject.SetActive(!_isLocal);
            SetVolumeSlider();

            // An old room id of 0 is passed because there is no previous room on first load.
            OnRoomChanged(_userPanelState, 0, _userPanelState.CurrentRoomId);
            OnVideoStatusChanged(_userPanelState, _userPanelState.IsVideoOn);
            OnScreenShareStatusChanged(_userPanelState, _userPanelState.IsScreenShareOn);

            volumeSlider.onValueChanged.AddListener(OnVolumeSliderChanged);
            _userPanelState.CurrentRoomIdChanged += OnRoomChanged;
            _userPanelState.IsVideoOnChanged += OnVideoStatusChanged;
            _userPanelState.IsScreenShareOnChanged += OnScreenShareStatusChanged;
            _userPanelState.IsTransitioningChanged += OnTransitioningChanged;

            onIsLocal?.Invoke(_isLocal);

            // The current visibility is applied right after subscribing so the remote stream
            // starts with the right state.
            uiVisibilityCheck.VisibilityChanged += OnUserPanelVisibilityChanged;
            OnUserPanelVisibilityChanged(uiVisibilityCheck.IsVisible);

            // Set last, so it overrides any hiding done by the replayed handlers while the user is
            // still transitioning.
            buffering.SetActive(_userPanelState.IsTransitioning);
        }

        private void OnDisplayNameChanged(MemberProfileData memberProfileData, string previous, string current)
        {
            SetDisplayName(current);
        }

        /// <summary>
        /// async void, so failures in Apply are not seen by the caller. Cancellation is tied to
        /// this object's destruction.
        /// </summary>
        private async void OnAvatarDataChanged(MemberProfileData data, string previous, string current)
        {
            avatar.Customization.SetData(current);
            await avatar.Customization.Apply(this.GetCancellationTokenOnDestroy(), true);
        }

        /// <summary>
        /// The mouth openness value is passed through as the target volume of the waves.
        /// </summary>
        private void OnAvatarMouthOpennessChanged(IAvatarState avatarState, float openness)
        {
            volumeWaves.SetTargetVolume(openness);
        }

        /// <summary>
        /// Events arrive for all users, so anything not for _userId is ignored.
        /// </summary>
        private void OnStreamConnectionChanged(uint uid, StreamState state)
        {
            if (uid != _userId) return;

            // Resubscribe/unsubscribe when streams come in/are removed
            // Clear video when stream ends
            if (state == StreamState.Added)
            {
                // The new stream inherits the current screen-share flag and the last recorded
                // visibility, so its subscription is recalculated straight away.
                _remoteVideoStream = _streamingConnection.AvailableIncomingVideoStreams()[uid];
                renderTarget.Value.Initialize(_remoteVideoStream);
                _remoteVideoStream.IsScreenSharing = _userPanelState.IsScreenShareOn;
                UpdateVisibilityAndRecalculateSubscription(_isVisible);

                var incomingAudio = _streamingConnection.AvailableIncomingAudioStreams();
                if (incomingAudio.TryGetValue(_userId, out var audioStreamIn))
                {
                    _audioStream = audioStreamIn;
                    _audioStream.TransmittingStateChanged += AudioChanged;
                }
            }
            else if (state == StreamState.Removed)
            {
                // Cleanup is bounded by PreviewCleanupTimeout (5 seconds), and the audio handler
                // is detached so a removed stream no longer affects buffering.
                using var cts = new CancellationTokenSource();
                cts.CancelAfter(TimeSpan.FromSeconds(UserPanelUI.PreviewCleanupTimeout));
                renderTarget.Value.Cleanup(cts.Token);
                if (_audioStream != null)
                {
                    _audioStream.TransmittingStateChanged -= AudioChanged;
                }
            }
        }

        /// <summary>
        /// Builds a VFXData from this panel's user id, the context user's id, the panel's world x
        /// and y, and the local user's current room. The data is serialized to JSON and broadcast
        /// as a realtime VFX message.
        /// </summary>
        private void OnUserHeartButtonPressed()
        {
            var position = gameObject.transform.position;

            VFXData       vfxData = new VFXData(_userId, _userPanelStateProvider.Context.User.userId, new Float2(position.x, position.y), _localUserPanelState.CurrentRoomId);
            var vfxDataStr = Newtonsoft.Json.JsonConvert.SerializeObject(vfxData);

            _messageProvider.SendMessageToAll(RealtimeMessageType.RealtimeVFX, vfxDataStr);
        }

        /// <summary>
        /// The room entity may not exist locally when the id changes, so it is polled once per
        /// frame for up to 10 seconds. Inner failures are rewrapped and then logged by the outer
        /// catches; the handler is async void, so nothing propagates. The timeout controller is
        /// disposed in every case.
        /// </summary>
        private async void OnRoomChanged(
            IUserPanelState userPanelState,
            uint            oldRoomID,
            uint            newRoomID)
        {
            var timeoutController = new TimeoutController();
            try
            {
                // The token fires 10 seconds after this call.
                var cancellationToken = timeoutController.Timeout(TimeSpan.FromSeconds(10));

                // Returns null while the entity is missing or is not a room entity.
                BitEntity<RoomBitModel> bit = GetRoomBitModel(newRoomID);

                // Try asynchronously awaiting this a few times to give the remote bit time to get to the client
                try
                {
                    while (bit == null && !cancellationToken.IsCancellationRequested)
                    {
                        // Wait for next frame, otherwise Unity freezes
                        await UniTask.NextFrame(cancellationToken);
                        bit = GetRoomBitModel(newRoomID);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Rethrown with the room id in the message, then caught and logged by the
                    // outer handler.
                    throw new OperationCanceledException($"{nameof(UserPanelUI)}.{nameof(OnRoomChanged)}: " +
                                                         $"Operation canceled or timed out while searching for room entity" +
                                                         $" with matching id, {newRoomID}, asynchronously");
                }
                catch (Exception e)
                {
                    throw new AggregateException($"{nameof(UserPanelUI)}.{nameof(OnRoomChanged)}: " +
                                                 $"Something happened while searching for room entity" +
                                                 $" with matching id, {newRoomID}, asynchronously", e);
                }

                if (bit == null) // is useful with cancellation as opposed to directly with exception
                {
                    _logger.Error($"{nameof(UserPanelUI)}.{nameof(OnRoomChanged)}: " +
                                  $"Timed out while searching for room entity with matching id, {newRoomID}");
                    return;
                }

                // When the local user enters their homeroom, or the lobby that
                // GetLocalUserHomeroomOrLobby returns, the microphone is turned off if
                // AutoMuteWhenGoingHome is set.
                if (_isLocal)
                {
                    var roomHomeroomId = _roomOperations.GetLocalUserHomeroomOrLobby().bitId;
                    if (roomHomeroomId == newRoomID)
                    {
                        if (_prefs.AutoMuteWhenGoingHome.GetValue())
                        {
                            _prefs.MicEnabled.SetValue(false);
                        }
                    }
                }

                // A room without a RoomLayout child raises ErrorCodeException, which the outer
                // catch logs.
                var roomObject = bit?.gameObject;
                var roomLayout = roomObject?.GetComponentInChildren<RoomLayout>();
                if (roomLayout == null)
                {
                    throw new ErrorCodeException(ErrorCode.Missing, "Could not find RoomLayout in room children");
                }

                // Stops any sequence that is still playing before the layout takes over the panel.
                if (_changeRoomSequence != null && _changeRoomSequence.IsPlaying()) _changeRoomSequence.Kill();
                CancellationToken destroy = this.GetCancellationTokenOnDestroy();


                // The room layout decides where this panel goes.
                await roomLayout.AddUserPanel(this);
                roomObject = null;
            }
            catch (OperationCanceledException)
            {
                _logger.Error($"{nameof(UserPanelUI)}.{nameof(OnRoomChanged)}: Operation canceled or timed out");
            }
            catch (Exception e)
            {
                _logger.Error($"{nameof(UserPanelUI)}.{nameof(OnRoomChanged)}: Something happened during execution, {e}");
            }
            finally
            {
                timeoutController.Dispose();
            }
        }

        /// <summary>
        /// The second parameter carries the screen-share flag, despite its name. It is copied onto
        /// the remote stream before visibility is recalculated.
        /// </summary>
        private void OnScreenShareStatusChanged(
            IUserPanelState userPanelState,
            bool            isVideoOn)
        {
            if (_remoteVideoStream != null)
            {
                _remoteVideoStream.IsScreenSharing = isVideoOn;
            }

            UpdateVisibilityAndRecalculateSubscription(uiVisibilityCheck.IsVisible);
            // Once the user is no longer transitioning, a state change is enough to clear a
            // leftover buffering indicator.
            if (!_userPanelState.IsTransitioning && buffering.activeSelf)
            {
                DisplayBuffering(false);
            }
        }

        /// <summary>
        /// Video on or off changes whether the remote stream needs a subscription, so the
        /// subscription is recalculated with the current visibility.
        /// </summary>
        private void OnVideoStatusChanged(
            IUserPanelState userPanelState,
            bool            isVideoOn)
        {
            UpdateVisibilityAndRecalculateSubscription(uiVisibilityCheck.IsVisible);
            
            if (!_userPanelState.IsTransitioning && buffering.activeSelf)
            {
                DisplayBuffering(false);
            }
        }

        /// <summary>
        /// Forwards state-driven transitions to HandleTransition.
        /// </summary>
        private void OnTransitioningChanged(IUserPanelState userPanelState, bool transitioning)
        {
            HandleTransition(transitioning);
        }

        /// <summary>
        /// Buffering starts on every transition. When the transition ends, it stays up only if
        /// WaitForStreamOnTransition is true and a frame is expected. For example, a remote user
        /// with video on, mic on and a subscribable room keeps buffering until VideoStarted runs.
        /// The same user with the mic off has buffering hidden at once. A local panel only needs
        /// video or screen share to be on.
        /// </summary>
        private void HandleTransition(bool transitioning)
        {
            if (transitioning)
            {
                DisplayBuffering(true);
            }
            else if (!_streamingConnection.WaitForStreamOnTransition())
            {
                DisplayBuffering(false);
            }
            else if ((_userPanelState.IsVideoOn || _userPanelState.IsScreenShareOn) &&
                     (_isLocal || _userPanelState.IsMicOn) &&
                     (_isLocal || _videoSubscriptionManager.IsRemoteUsersRoomSubscribable(_userId)))
            {
                // do nothing, it should be overwritten by the video being ready
            }
            else
            {
                DisplayBuffering(false);
            }
        }

        /// <summary>
        /// The first frame ends buffering, and the flip is updated for the new content.
        /// </summary>
        private void VideoStarted()
        {
            if (buffering.activeSelf)
            {
                DisplayBuffering(false);
            }

            renderTarget.Value.UpdateFlip();
            
        }

        /// <summary>
        /// The transmitting value itself is ignored. Any audio change hides buffering when the user
        /// has neither video nor screen share, since no first frame will arrive to hide it.
        /// </summary>
        private void AudioChanged(bool isTransmitting)
        {
            if (buffering.activeSelf && !_userPanelState.IsTransitioning
                                     && !_userPanelState.IsVideoOn && !_userPanelState.IsScreenShareOn)
            {
                DisplayBuffering(false);
            }
        }

        /// <summary>
        /// Remote panels in the same room as the local user show the local user's transition as
        /// their own.
        /// </summary>
        private void LocalUserTransitioned(bool transitioning)
        {
            if (!_isLocal && _userPanelState.CurrentRoomId == _localUserPanelState.CurrentRoomId)
            {
                HandleTransition(transitioning);
            }
        }

        /// <summary>
        /// Returns null when the id is unknown or belongs to an entity that is not a room entity.
        /// </summary>
        private BitEntity<RoomBitModel> GetRoomBitModel(uint roomId)
        {
            var entity = _entitySystem.GetEntityByBitID(roomId);
            if (entity is BitEntity<RoomBitModel> roomBitModel) return roomBitModel;

            return null;
        }

        /// <summary>
        /// The key is the user id as a decimal string, so id 42 reads "42". A missing key leaves
        /// the slider at its current value.
        /// </summary>
        private void SetVolumeSlider()
        {
            DictionaryPref<string, float> prefVal = _prefs.UserVolumesDictionary;
            if (prefVal.TryGetValue(_userId.ToString(), out float val)) volumeSlider.value = val;
            if (!_isLocal) volumeMuteIndicator.SetActive(volumeSlider.value == 0);
        }

        /// <summary>
        /// Saves every change at once under the same string key.
        /// </summary>
        private void OnVolumeSliderChanged(float newVolume)
        {
            DictionaryPref<string, float> prefVal = _prefs.UserVolumesDictionary;
            prefVal[_userId.ToString()] = newVolume;
            if (!_isLocal) volumeMuteIndicator.SetActive(newVolume == 0);
        }

        /// <summary>
        /// Local panels never show the volume slider.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!_isLocal)
            {
                volumeSlider.gameObject.SetActive(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!_isLocal)
            {
                volumeSlider.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only remote panels react, because only they hold an incoming stream whose subscription
        /// depends on visibility.
        /// </summary>
        private void OnUserPanelVisibilityChanged(bool isVisible)
        {
            var remoteUser = !_isLocal;
            if (!remoteUser)
                return;
                
            UpdateVisibilityAndRecalculateSubscription(isVisible);
        }

        /// <summary>
        /// The flag is recorded even with no stream, so a stream added later uses it.
        /// </summary>
        private void UpdateVisibilityAndRecalculateSubscription(bool isVisible)
        {
            _isVisible = isVisible;
            if (_remoteVideoStream is null)
            {
                return;
            }

            _remoteVideoStream.IsVisible = isVisible;
            _videoSubscriptionManager.RecalculateSubscription(_userId);

            renderTarget.Value.UpdateFlip();
        }

        /// <summary>
        /// Public so other code can show or hide the indicator directly.
        /// </summary>
        public void DisplayBuffering(bool shouldBuffer)
        {
            buffering.SetActive(shouldBuffer);
        }

        private void ToggleScreenShareInfo(bool isOn)
        {
            _screenShareInfo.Toggle(isOn);
        }

        /// <summary>
        /// Zenject factory that creates panels from a user id, both panel states, avatar state,
        /// profile and parent transform.
        /// </summary>
        public class Factory : PlaceholderFactory<uint, IUserPanelState, ILocalUserPanelState, IAvatarState, MembershipProfile<MemberProfileData>, Transform, UserPanelUI>
        {
        }

        /// <summary>
        /// Passes the reaction string straight to the avatar's reactions.
        /// </summary>
        public void OnReactionsStateChange(IAvatarState avatarState, string reactionString)
        {
            avatar.Reactions.SetReactionState(reactionString);
        }
    }
}
