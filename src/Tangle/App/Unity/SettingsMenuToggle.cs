/*
 * Toggle that opens and closes the settings menu, from a click, a keyboard action or a click on
 * the screen blocker. Turning it on plays a sound, takes input focus and shows a blocker whose
 * click toggles it again, and turning it off undoes each step. Requests through SetToggle take
 * effect only in the server-select or session view and when CanBeFocused allows. Every opened view
 * resets it to off and shows it only in those two views.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using JalroLix.Core.Unity;
using Tangle.App.Input;
using Tangle.App.Services.AudioFX;
using Zenject;

namespace Tangle.App.Unity
{
    /// <summary>
    /// UI component that allows the settings menu to be open and closed
    /// </summary>
    public class SettingsMenuToggle : Toggle, IFocusable
    {
        private IAudioFXService _audioFX;
        private ITangleLogger _logger;
        private IInputSystem _inputSystem;
        private IFocusManager _focusManager;

        private IScreenBlocker _screenBlocker;

        private IAppViewController _appViewController;

        private Toggle _toggle;

        public event Action<bool> FocusChanged;

        public bool IsInputFocused => _focusManager.CurrentFocusable == this;

        [Inject]
        private void Construct(IAppViewController appViewController, IAudioFXService audioFX, IInputSystem inputSystem, IFocusManager focusManager, IScreenBlocker screenBlocker, ITangleLogger logger)
        {
            _appViewController = appViewController;
            _audioFX = audioFX;
            _focusManager = focusManager;
            _inputSystem = inputSystem;
            _screenBlocker = screenBlocker;
            _logger = logger;

            // These subscriptions and the enabled action map are all undone in OnDestroy.
            _focusManager.CurrentFocusChanged += OnCurrentFocusChanged;

            _appViewController.ViewOpened += MakeVisibleInServerSelectAndSessionScenes;

            _inputSystem.TangleActions.SettingsMenuActions.Enable();

            _inputSystem.TangleActions.SettingsMenuActions.ToggleSettingsMenu.Performed += ToggleManually;
        }

        protected override void Awake()
        {
            // Reads the Toggle on this same object, which this component itself is, and listens to
            // its value changes.
            TryGetComponent(out _toggle);

            _toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }

        protected override void OnDestroy()
        {
            if (_toggle) _toggle.onValueChanged.RemoveListener(OnToggleValueChanged);

            if (_focusManager != null)
            {
                _focusManager.ReleaseInputFocus(this);
                _focusManager.CurrentFocusChanged -= OnCurrentFocusChanged;
            }

            if (_screenBlocker != null) _screenBlocker.HasClickedOnBlocker -= ToggleManually;

            if (_appViewController != null) _appViewController.ViewOpened -= MakeVisibleInServerSelectAndSessionScenes;

            if (_inputSystem != null)
            {
                _inputSystem.TangleActions.SettingsMenuActions.ToggleSettingsMenu.Performed -= ToggleManually;
                _inputSystem.TangleActions.SettingsMenuActions.Disable();
            }
        }

        private void OnToggleValueChanged(bool isToggleOn)
        {            
            _audioFX?.Play(isToggleOn ? AudioKey.CLICK : AudioKey.DISMISS);

            if (isToggleOn)
            {
                if (_focusManager != null) _focusManager.GetInputFocus(this);

                if (_screenBlocker != null)
                {
                    _screenBlocker.ShowBlocker();
                    // Subscribed only while the menu is open, so a click on the blocker closes it
                    // through ToggleManually. The subscription is removed when the toggle turns
                    // off.
                    _screenBlocker.HasClickedOnBlocker += ToggleManually;
                }
            }
            else
            {
                if (_focusManager != null) _focusManager.ReleaseInputFocus(this);

                if (_screenBlocker != null)
                {
                    _screenBlocker.HideBlocker();

                    _screenBlocker.HasClickedOnBlocker -= ToggleManually;
                }
            }
        }

        public void ToggleManually()
        {
            // Flips the current state, going through the same view and focus checks as SetToggle.
            SetToggle(!_toggle.isOn);
        }

        public void SetToggle(bool toggleOn)
        {
            if (!InSeverSelectOrSessionView()) return;

            if (CanBeFocused()) _toggle.isOn = toggleOn;
        }

        /// <summary>
        /// Runs for every opened view. It hides the toggle outside the two views and forces it off,
        /// which, if it was on, also hides the blocker and releases focus through
        /// OnToggleValueChanged.
        /// </summary>
        private void MakeVisibleInServerSelectAndSessionScenes(IView currentView)
        {
            var isInSelectedSceneView = InSeverSelectOrSessionView();
            gameObject.SetActive(isInSelectedSceneView);

            _toggle.isOn = false;
        }

        public void OnInputFocusChanged(bool gainedFocus)
        {
            if (_inputSystem == null || _inputSystem.TangleActions == null) return;

            // SafeInvoke is given the logger's error method for failures raised by subscribers.
            FocusChanged?.SafeInvoke(gainedFocus, _logger.Error);
        }

        private void OnCurrentFocusChanged()
        {
            if (_focusManager.CurrentFocusable is FocusableBehaviour focusableBehaviour) {
                if (!focusableBehaviour.gameObject.GetComponent<SessionDirectoryUISpawner>())
                {
                    return;
                }
            }
        }

        private bool InSeverSelectOrSessionView()
        {
            var view = _appViewController.CurrentView;
            return (view is IServerSelectView || view is ISessionView);
        }

        private bool CanBeFocused()
        {
            // True when the current focusable is of exactly one of the two focusable types.
            var serverSelectOrSession = _focusManager.CurrentFocusable is ServerSelectFocusable ^ _focusManager.CurrentFocusable is SessionFocusable;
            // Color picker returns false if we are in its popup and the main settings are in its backgound.
            var hideSettingsFromColorPicker = _focusManager.ContainsFocusable(this) ^ (_focusManager.CurrentFocusable is FocusableBehaviour playerAvatarKeyColorPicker && (bool)playerAvatarKeyColorPicker.GetComponent<SessionDirectoryUISpawner>());

            // The second term is true when this toggle is in the focus manager's set or the
            // current focusable carries a SessionDirectoryUISpawner, but not when both hold. For
            // example, with the menu in the set and the color picker popup focused, it is false,
            // so the request is refused unless the first term holds.
            return serverSelectOrSession || hideSettingsFromColorPicker;
        }
    }
}
