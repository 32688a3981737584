/*
 * Keeps a session toolbar of toggles in step with stored preferences for mic, video, screen
 * sharing, the user status popup and environmental volume. User clicks and keyboard shortcuts only
 * write preferences. The PrefChanged handlers then set animator flags and toggle states without
 * notifying, so a value travels from toggle to preference to UI without looping back. Zenject
 * calls Construct before Start, which reads the initial values, fetches animators, adds listeners
 * and subscribes to preferences, the optional local user panel and connection transitions;
 * OnDestroy undoes these. Shortcut handlers are wired only while a qualifying focusable holds
 * focus, and Start and OnDestroy also set up and tear down the three device submenus.
 */
using Tangle.App.Input;
using Tangle.App.Services.AudioFX;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Tangle.App.DeviceManagement;
using Tangle.App.Preferences;
using Tangle.App.Streaming;

namespace Tangle.App.Unity
{
    public class ControlBar : MonoBehaviour
    {
        [SerializeField]
        Toggle audioMuteToggle = default;
        [SerializeField] 
        Toggle videoMuteToggle = default;
        [SerializeField]
        Toggle userStatusToggle = default;
        [SerializeField]
        GameObject userStatusIndicator = default;
        [SerializeField]
        Toggle screenShareToggle = default;
        [SerializeField] 
        Toggle environmentalVolumeToggle = default;
        /// <summary>
        /// Serves as both the volume display and the source of the current value that the volume
        /// shortcuts step from.
        /// </summary>
        [SerializeField]
        EnvironmentalVolumeSlider environmentalVolumeSlider = default;
        [Header("Device Selection Menus")]
        [SerializeField]
        DeviceSelectionSubmenu videoOutput;
        [SerializeField]
        DeviceSelectionSubmenu audioInput;
        [SerializeField]
        DeviceSelectionSubmenu audioOutput;

        [Header("SoundFX")] [SerializeField]
        SoundCue clickSound;
        [SerializeField]
        SoundCue dismissSound;
        
        [Space]
        [SerializeField]
        float environmentalVolumeAdjustmentValue = 0.25f;

        /// <summary>
        /// Fetched from each toggle's own GameObject in SetupUI, so they stay null until Start has
        /// run and the preference handlers rely on that order.
        /// </summary>
        Animator _audioToggleAnimator = default;
        Animator _videoToggleAnimator = default;
        Animator _screenshareToggleAnimator = default;
        Animator _userStatusToggleAnimator = default;
        Animator _environmentalToggleAnimator = default;
        
        /// <summary>
        /// Bool parameter names that the toggles' animator controllers must define. Screen share
        /// uses both: Active_CTA while the preference is on, and Active once the local user panel
        /// reports sharing.
        /// </summary>
        const string ANIMATOR_BOOL_ACTIVE = "Active";
        const string ANIMATOR_BOOL_ACTIVE_CTA = "Active_CTA";

        IPreferencesProvider _prefs = default;
        DeviceManager _deviceManager = default;
        ITangleActions _tangleActions = default;
        IStreamingConnection _connection = default;
        IUserPanelStateProvider _userPanels = default;
        IFocusManager _focusManager = default;

        /// <summary>
        /// Zenject injection runs before Start. userPanels is optional and may be null, so every
        /// use of it is null-checked. Shortcuts are wired only from OnCurrentFocusChanged, so they
        /// stay unwired until the first focus change after this subscription.
        /// </summary>
        [Inject]
        public void Construct(
            IPreferencesProvider preferences,
            DeviceManager deviceManager, 
            IInputSystem inputSystem, 
            IFocusManager focusManager, 
            IStreamingConnection connection, 
            [InjectOptional] IUserPanelStateProvider userPanels
            )
        {
            _prefs = preferences;
            _deviceManager = deviceManager;
            _tangleActions = inputSystem.TangleActions;
            _connection = connection;
            _userPanels = userPanels;
            _focusManager = focusManager;
            
            _focusManager.CurrentFocusChanged += OnCurrentFocusChanged;
        }

        public void Start()
        {
            // SetupUI assigns toggle isOn values before AddButtonListeners runs, so those initial
            // assignments do not fire SetMicEnabled or SetVideoEnabled and write preferences back.
            SetupUI();
            AddButtonListeners();
            // Resets the screen share preference at startup before ToggleScreenshareUI is
            // subscribed below, so this reset plays no dismiss sound.
            SetScreenshareEnabled(false);
     
            _prefs.MicEnabled.           PrefChanged += ToggleMicUI;
            _prefs.VideoEnabled.         PrefChanged += ToggleVideoUI;
            _prefs.ScreenSharingEnabled. PrefChanged += ToggleScreenshareUI;
            _prefs.UserStatusPopupState. PrefChanged += ToggleUserStatusUI;
            
            _connection.Transitioning += HandleTransitioning;
            if(_userPanels?.LocalUserPanel != null)
            {
                _userPanels.LocalUserPanel.UserStatusChanged += ToggleUserStatusIndicator;
                _userPanels.LocalUserPanel.IsScreenShareOnChanged += ToggleScreenshareButton;
            }

            // Each submenu only stores the supplier and preference here; its device list is built
            // when the submenu is next enabled.
            audioInput.Setup(_deviceManager.AudioRecording, _prefs.AudioRecordingDeviceId);
            audioOutput.Setup(_deviceManager.AudioPlayback, _prefs.AudioPlaybackDeviceId);
            videoOutput.Setup(_deviceManager.Video, _prefs.VideoDeviceId);
        }

        public void OnDestroy()
        {
            // Toggle listeners are removed without null checks, because they rely on the
            // serialized references still being assigned.
            RemoveButtonListeners();
            
            audioInput.Teardown();
            audioOutput.Teardown();
            videoOutput.Teardown();

            if(_focusManager != null)
                _focusManager.CurrentFocusChanged -= OnCurrentFocusChanged;

            // Unsubscribing here is harmless when focus never qualified and the handlers were
            // never added.
            if (_tangleActions != null)
            {
                _tangleActions.Session.ToggleMic.Performed -= HandleMicEnableShortcutPerformed;
                _tangleActions.Session.ToggleVideo.Performed -= HandleVideoEnableShortcutPerformed;
                _tangleActions.Session.EnvironmentalVolumeUp.Performed -= HandleEnvironmentalVolumeUpShortcutPerformed;
                _tangleActions.Session.EnvironmentalVolumeDown.Performed -= HandleEnvironmentalVolumeDownShortcutPerformed;
            }
            
            if (_prefs != null)
            {
                _prefs.MicEnabled.           PrefChanged -= ToggleMicUI;
                _prefs.VideoEnabled.         PrefChanged -= ToggleVideoUI;
                _prefs.ScreenSharingEnabled. PrefChanged -= ToggleScreenshareUI;
                _prefs.UserStatusPopupState. PrefChanged -= ToggleUserStatusUI;
                // Clearing the reference makes this block run only once if OnDestroy is reached
                // again.
                _prefs = null;
            }
            
            if(_userPanels?.LocalUserPanel != null)
            {
                _userPanels.LocalUserPanel.UserStatusChanged -= ToggleUserStatusIndicator;
                _userPanels.LocalUserPanel.IsScreenShareOnChanged -= ToggleScreenshareButton;
            }

            if (_connection != null) _connection.Transitioning -= HandleTransitioning;
        }
        
        void OnCurrentFocusChanged()
        {
            // All four handlers are removed first so that repeated focus changes never stack
            // duplicate subscriptions. If the new focusable does not qualify, the method returns
            // with the shortcuts left off.
            _tangleActions.Session.ToggleMic.Performed -= HandleMicEnableShortcutPerformed;
            _tangleActions.Session.ToggleVideo.Performed -= HandleVideoEnableShortcutPerformed;
            _tangleActions.Session.EnvironmentalVolumeUp.Performed -= HandleEnvironmentalVolumeUpShortcutPerformed;
            _tangleActions.Session.EnvironmentalVolumeDown.Performed -= HandleEnvironmentalVolumeDownShortcutPerformed;

            //Only these focusables should have access to toggle in ControlBar actions.
            if (!(_focusManager.CurrentFocusable is SessionFocusable 
                  || _focusManager.CurrentFocusable is ServerSelectFocusable 
                  || _focusManager.CurrentFocusable is Entity 
                  || _focusManager.CurrentFocusable is FocusableBehaviour))
                return;

            // A FocusableBehaviour passes the filter above only when its GameObject also carries a
            // SessionDirectoryUISpawner. Any other FocusableBehaviour returns here with the
            // shortcuts unwired.
            if (_focusManager.CurrentFocusable is FocusableBehaviour focusableBehaviour)
            {
                // We care bout this consistency only if it's tagged by the SessionDirectoryFocusable
                if (!focusableBehaviour.gameObject.GetComponent<SessionDirectoryUISpawner>())
                {
                    return;
                }
            }

            // Reached for SessionFocusable, ServerSelectFocusable, Entity, or a FocusableBehaviour
            // tagged with SessionDirectoryUISpawner.
            _tangleActions.Session.ToggleMic.Performed += HandleMicEnableShortcutPerformed;
            _tangleActions.Session.ToggleVideo.Performed += HandleVideoEnableShortcutPerformed;
            _tangleActions.Session.EnvironmentalVolumeUp.Performed += HandleEnvironmentalVolumeUpShortcutPerformed;
            _tangleActions.Session.EnvironmentalVolumeDown.Performed += HandleEnvironmentalVolumeDownShortcutPerformed;
        }

        void SetupUI()
        {
            audioMuteToggle.isOn = _prefs.MicEnabled.GetValue();
            videoMuteToggle.isOn = _prefs.VideoEnabled.GetValue();
            environmentalVolumeSlider.UpdateVolumeSlider(_prefs.EnvironmentalVolume.GetValue());

            // TryGetComponent leaves an animator null when it is missing, and the SetBool calls
            // below expect every toggle to carry an Animator.
            audioMuteToggle.TryGetComponent(out _audioToggleAnimator);
            videoMuteToggle.TryGetComponent(out _videoToggleAnimator);
            screenShareToggle.TryGetComponent(out _screenshareToggleAnimator);
            userStatusToggle.TryGetComponent(out _userStatusToggleAnimator);
            environmentalVolumeToggle.TryGetComponent(out _environmentalToggleAnimator);

            _audioToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE, audioMuteToggle.isOn);
            _videoToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE, videoMuteToggle.isOn);
            
            // Screen share, user status and environmental volume animators start inactive whatever
            // their preferences hold; their handlers set them only when values change later.
            _screenshareToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE, false);
            _screenshareToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE_CTA, false);
            
            _userStatusToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE, false);
            _environmentalToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE, false);
        }

        void AddButtonListeners()
        {
            audioMuteToggle.onValueChanged.AddListener(SetMicEnabled);
            videoMuteToggle.onValueChanged.AddListener(SetVideoEnabled);
            screenShareToggle.onValueChanged.AddListener(SetScreenshareEnabled);
            userStatusToggle.onValueChanged.AddListener(SetUserStatusVisibility);
            environmentalVolumeToggle.onValueChanged.AddListener(SetEnvironmentalVolumeSliderVisibility);
            environmentalVolumeSlider.VolumeSlider.onValueChanged.AddListener(SetEnvironmentalVolume);
        }

        /// <summary>
        /// Turns off both interactability and the components themselves, so transitions block
        /// clicks as well as the components' own updates. For the volume, the
        /// EnvironmentalVolumeSlider component is disabled while the Slider itself is made
        /// non-interactable.
        /// </summary>
        void SetButtonInteractability(bool interactable)
        {
            audioMuteToggle.interactable = interactable;
            videoMuteToggle.interactable = interactable;
            screenShareToggle.interactable = interactable;
            userStatusToggle.interactable = interactable;
            environmentalVolumeToggle.interactable = interactable;
            environmentalVolumeSlider.VolumeSlider.interactable = interactable;
            
            audioMuteToggle.enabled = interactable;
            videoMuteToggle.enabled = interactable;
            screenShareToggle.enabled = interactable;
            userStatusToggle.enabled = interactable;
            environmentalVolumeToggle.enabled = interactable;
            environmentalVolumeSlider.enabled = interactable;
        }
        
        void RemoveButtonListeners()
        {
            audioMuteToggle.onValueChanged.RemoveListener(SetMicEnabled);
            videoMuteToggle.onValueChanged.RemoveListener(SetVideoEnabled);
            screenShareToggle.onValueChanged.RemoveListener(SetScreenshareEnabled);
            userStatusToggle.onValueChanged.RemoveListener(SetUserStatusVisibility);
            environmentalVolumeToggle.onValueChanged.RemoveListener(SetEnvironmentalVolumeSliderVisibility);
            environmentalVolumeSlider.VolumeSlider.onValueChanged.RemoveListener(SetEnvironmentalVolume);
        }

        /// <summary>
        /// Reads the stored preference rather than the toggle, then writes its inverse; ToggleMicUI
        /// updates the toggle when PrefChanged fires.
        /// </summary>
        void ToggleMicEnabled()
        {
            SetMicEnabled(!_prefs.MicEnabled.GetValue());
        }

        void ToggleVideoEnabled()
        {
            SetVideoEnabled(!_prefs.VideoEnabled.GetValue());
        }

        /// <summary>
        /// Steps from the slider's current value instead of the preference, because the slider
        /// holds the clamped value that was last set.
        /// </summary>
        void IncreaseEnvironmentalVolume()
        {
            SetEnvironmentalVolume(environmentalVolumeSlider.VolumeSlider.value + environmentalVolumeAdjustmentValue);
        }

        void DecreaseEnvironmentalVolume()
        {
            SetEnvironmentalVolume(environmentalVolumeSlider.VolumeSlider.value - environmentalVolumeAdjustmentValue);
        }

        /// <summary>
        /// Writing the preference is the only effect; the visual state follows through the
        /// PrefChanged handler subscribed in Start.
        /// </summary>
        void SetMicEnabled(bool isMicOn)
        {
            _prefs.MicEnabled.SetValue(isMicOn);
        }

        void SetVideoEnabled(bool isVideoOn)
        {
            _prefs.VideoEnabled.SetValue(isVideoOn);
        }

        void SetScreenshareEnabled(bool isScreenshareEnabled)
        {
            _prefs.ScreenSharingEnabled.SetValue(isScreenshareEnabled);
        }

        void SetUserStatusVisibility(bool isUserStatusInputVisible)
        {
            _prefs.UserStatusPopupState.SetValue(isUserStatusInputVisible);
        }

        void SetEnvironmentalVolumeSliderVisibility(bool isSliderVisible)
        {
            // Plays the click sound when opening the slider and the dismiss sound when closing it.
            AudioManager.Play(isSliderVisible ? clickSound : dismissSound);
            
            environmentalVolumeSlider.VolumeSlider.gameObject.SetActive(isSliderVisible);
            ToggleEnvironmentalVolumeUI(isSliderVisible);
        }

        /// <summary>
        /// The value is clamped to 0..1 for both the slider display and the preference, so 1.15
        /// is saved as 1 while the slider shows 1.
        /// </summary>
        void SetEnvironmentalVolume(float environmentalVolume)
        {
            environmentalVolume = Mathf.Clamp01(environmentalVolume);
            // Called from a shortcut, assigning the slider value fires its onValueChanged, which
            // re-enters this method once. The second assignment has the same value, so it raises
            // no further event.
            environmentalVolumeSlider.UpdateVolumeSlider(environmentalVolume);
            _prefs.EnvironmentalVolume.SetValue(environmentalVolume);
        }

        // Sets visual status of the mic button UI
        void ToggleMicUI(bool isMicEnabled)
        {
            // SetIsOnWithoutNotify keeps this update from firing onValueChanged and calling
            // SetMicEnabled again.
            _audioToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE, isMicEnabled);
            audioMuteToggle.SetIsOnWithoutNotify(isMicEnabled);
        }

        void ToggleVideoUI(bool isVideoEnabled)
        {
            _videoToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE, isVideoEnabled);
            videoMuteToggle.SetIsOnWithoutNotify(isVideoEnabled);
        }

        /// <summary>
        /// The preference drives only the call-to-action flag; a panel update later sets Active.
        /// Turning the preference on leaves the toggle's isOn untouched, and turning it off resets
        /// the toggle silently.
        /// </summary>
        void ToggleScreenshareUI(bool isScreensharingEnabled)
        {
            AudioManager.Play(isScreensharingEnabled ? clickSound : dismissSound);
            
            _screenshareToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE_CTA, isScreensharingEnabled);
            if (!isScreensharingEnabled)
                screenShareToggle.SetIsOnWithoutNotify(false);
        }

        /// <summary>
        /// Raised by the local user panel with the actual sharing state. It clears the
        /// call-to-action flag and shows Active when sharing is on.
        /// </summary>
        void ToggleScreenshareButton(IUserPanelState userPanelState, bool isScreensharingEnabled)
        {
            _screenshareToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE_CTA, false);
            _screenshareToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE, isScreensharingEnabled);
        }

        void ToggleUserStatusUI(bool isUserStatusScreenEnabled) 
        {
            // Only opening the popup plays a sound; closing it is silent, unlike screen share and
            // the volume slider.
            if (isUserStatusScreenEnabled)
                AudioManager.Play(clickSound);
            
            _userStatusToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE, isUserStatusScreenEnabled);
            
            userStatusToggle.SetIsOnWithoutNotify(isUserStatusScreenEnabled);
        }

        void ToggleUserStatusIndicator(IUserPanelState userPanelState, string userStatus)
        {
            // Shows the indicator for any non-empty status, and hides it for null or an empty
            // string.
            userStatusIndicator.SetActive(!string.IsNullOrEmpty(userStatus));
        }

        void ToggleEnvironmentalVolumeUI(bool isSliderEnabled)
        {
            _environmentalToggleAnimator.SetBool(ANIMATOR_BOOL_ACTIVE, isSliderEnabled);
        }

        void HandleMicEnableShortcutPerformed()
        {
            ToggleMicEnabled();
        }

        void HandleVideoEnableShortcutPerformed()
        {
            ToggleVideoEnabled();
        }

        void HandleEnvironmentalVolumeUpShortcutPerformed()
        {
            IncreaseEnvironmentalVolume();
        }

        void HandleEnvironmentalVolumeDownShortcutPerformed()
        {
            DecreaseEnvironmentalVolume();
        }

        void HandleTransitioning(bool transitioning)
        {
            // While the connection is transitioning, every control is disabled; the controls come
            // back when it reports false.
            SetButtonInteractability(!transitioning);
        }
    }
}
