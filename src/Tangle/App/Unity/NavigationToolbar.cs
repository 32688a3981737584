/*
 * Connects the toolbar toggles and buttons, and the matching session shortcuts, to cursor
 * visibility, move mode, fit to view, zoom and return home. Start caches the toggle animators
 * before it hooks the UI listeners, and OnDestroy removes every listener and shortcut handler
 * again. Shortcut handlers are detached and then reattached on each focus change, and only while
 * the focused element allows them. SetCursorVisibility and SetMoveMode each switch the other mode
 * off first. They then sync both toggle visuals without raising change events and report the new
 * mode to NavigationModeChanged subscribers. When the app loses focus, cursors are hidden and
 * their earlier visibility is remembered for when focus returns.
 */
using System;
using JalroLix.UI;
using Tangle.App.Input;
using Tangle.App.Services.AudioFX;
using Tangle.App.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Toolbar buttons and shortcuts for cursor visibility, move mode, fit view, zoom and home.
    /// Cursors and move mode are kept mutually exclusive.
    /// </summary>
    public class NavigationToolbar : MonoBehaviour, INavigationToolbar
    {
        /// <summary>
        /// Scene references assigned in the inspector; Start and OnDestroy dereference each of them
        /// without a null check.
        /// </summary>
        [Header("Toolbar Buttons")]
        [SerializeField] private Toggle cursorToggle;
        [SerializeField] private Toggle moveModeToggle;
        [SerializeField] private Button fitToViewButton;
        [SerializeField] private Button returnHomeButton;
        [SerializeField] private Button zoomInButton;
        [SerializeField] private Button zoomOutButton;

        [Header("Zoom Settings")]
        [SerializeField] private float zoomAmount = 0.9f;
        /// <summary>
        /// Duration passed to Viewport.Zoom for each zoom step, 0.2 seconds by default.
        /// </summary>
        [SerializeField] private float zoomSeconds = 0.2f;

        /// <summary>
        /// Taken from the toggles' own GameObjects in SetupUI and driven only through the two
        /// UI-state helpers.
        /// </summary>
        private Animator _cursorToggleAnimator;
        private Animator _moveModeToggleAnimator;
        /// <summary>
        /// Name of the bool parameter shared by both toggle animators.
        /// </summary>
        private const string ANIMATOR_BOOL_IS_ON = "isOn";

        /// <summary>
        /// Raised from SetMoveMode with Move when move mode is requested and Select otherwise.
        /// </summary>
        public event Action<NavigationMode> NavigationModeChanged;

        private ICursorStatesProvider _cursors;
        private IContextMenu _contextMenu;
        private ViewportSystem _viewportSystem;
        /// <summary>
        /// Cached from the ViewportSystem at injection; zoom goes through it, while move mode is
        /// read and written on the system itself.
        /// </summary>
        private Viewport _viewport;
        private Focus _cameraFocus;
        private ITangleActions _tangleActions;
        private IFocusManager _focusManager;
        private RoomOperations _roomOps;
        private IAudioFXService _audioFX;
        private Observer _zoomInObserver;
        private Observer _zoomOutObserver;
        private Observer _moveModeObserver;
        /// <summary>
        /// Written only when the app loses focus and read only when it regains focus.
        /// </summary>
        private bool _wasCursorEnabledWhenLeavingFocus;

        [Inject]
        public void Construct(ICursorStatesProvider cursors, IContextMenu contextMenu, ViewportSystem viewportSystem, Focus focus, IInputSystem inputSystem, IFocusManager focusManager,
         RoomOperations roomOps, IAudioFXService audioFX)
        {
            _cursors = cursors;
            _contextMenu = contextMenu;
            _viewportSystem = viewportSystem;
            _viewport = viewportSystem.Viewport;
            _cameraFocus = focus;
            // Source of the session shortcut actions that OnCurrentFocusChanged binds and
            // OnDestroy releases.
            _tangleActions = inputSystem.TangleActions;
            _focusManager = focusManager;
            // Subscribed at injection time, before Start, so focus changes during load still bind
            // the shortcuts.
            _focusManager.CurrentFocusChanged += OnCurrentFocusChanged;
            _roomOps = roomOps;
            _audioFX = audioFX;
        }

        private void Start()
        {
            // Animators must be cached before any listener can fire, because the UI-state helpers
            // call them.
            SetupUI();

            cursorToggle.onValueChanged.AddListener(SetCursorVisibility);
            moveModeToggle.onValueChanged.AddListener(SetMoveMode);
            fitToViewButton.onClick.AddListener(FitViewToCamera);
            returnHomeButton.onClick.AddListener(ReturnHome);
            zoomOutButton.onClick.AddListener(ZoomOut);
            zoomInButton.onClick.AddListener(ZoomIn);

            Application.focusChanged += OnAppFocusChanged;
        }

        public void OnDestroy()
        {
            // These fields are filled only by injection, so the checks cover a component that was
            // destroyed without Construct having run.
            if (_focusManager is not null)
            {
                _focusManager.CurrentFocusChanged -= OnCurrentFocusChanged;
            }
            
            // Which handlers are attached depends on the last focus change, so every handler is
            // removed regardless.
            if (_tangleActions is not null)
            {
                ITangleSessionActions tangleSessionActions = _tangleActions.Session;
                tangleSessionActions.ToggleCursors.Performed -= HandleToggleCursorsShortcutPerformed;
                tangleSessionActions.ToggleMoveMode.Performed -= HandleToggleMoveModeShortcutPerformed;
                tangleSessionActions.CameraFit.Performed -= HandleFitToViewShortcutPerformed;
                tangleSessionActions.ZoomOut.Performed -= HandleZoomOutShortcutPerformed;
                tangleSessionActions.ZoomIn.Performed -= HandleZoomInShortcutPerformed;
                tangleSessionActions.Home.Performed -= HandleReturnHomeShortcutPerformed;
            }

            cursorToggle.onValueChanged.RemoveListener(SetCursorVisibility);
            moveModeToggle.onValueChanged.RemoveListener(SetMoveMode);
            fitToViewButton.onClick.RemoveListener(FitViewToCamera);
            zoomOutButton.onClick.RemoveListener(ZoomOut);
            zoomInButton.onClick.RemoveListener(ZoomIn);
            returnHomeButton.onClick.RemoveListener(ReturnHome);

            Application.focusChanged -= OnAppFocusChanged;
        }

        private void SetupUI()
        {
            // Animators are looked up on the same GameObject as each toggle.
            cursorToggle.TryGetComponent(out _cursorToggleAnimator);
            moveModeToggle.TryGetComponent(out _moveModeToggleAnimator);
            // Both toggle visuals start off; the Toggles' own isOn values are not changed here.
            _cursorToggleAnimator.SetBool(ANIMATOR_BOOL_IS_ON, false);
            _moveModeToggleAnimator.SetBool(ANIMATOR_BOOL_IS_ON, false);
        }

        private void OnCurrentFocusChanged()
        {
            if (_tangleActions is null) return;
            ITangleSessionActions tangleSessionActions = _tangleActions.Session;
            // Detaching first means each focus change starts with nothing bound, so a focus that
            // fails the checks below leaves every shortcut unbound.
            tangleSessionActions.ToggleCursors.Performed -= HandleToggleCursorsShortcutPerformed;
            tangleSessionActions.ToggleMoveMode.Performed -= HandleToggleMoveModeShortcutPerformed;
            tangleSessionActions.CameraFit.Performed -= HandleFitToViewShortcutPerformed;
            tangleSessionActions.ZoomOut.Performed -= HandleZoomOutShortcutPerformed;
            tangleSessionActions.ZoomIn.Performed -= HandleZoomInShortcutPerformed;
            tangleSessionActions.Home.Performed -= HandleReturnHomeShortcutPerformed;
            // Same gate as SessionShortcutHandler, but here a focused SessionFocusable is enough;
            // its input focus is not checked.
            if (_focusManager.CurrentFocusable is not SessionFocusable && _focusManager.CurrentFocusable is not Entity && _focusManager.CurrentFocusable is not FocusableBehaviour) return;

            // A focused FocusableBehaviour qualifies only when its GameObject also carries a
            // SessionDirectoryUISpawner.
            if (_focusManager.CurrentFocusable is FocusableBehaviour focusableBehaviour && !focusableBehaviour.gameObject.GetComponent<SessionDirectoryUISpawner>()) return;

            tangleSessionActions.ToggleCursors.Performed += HandleToggleCursorsShortcutPerformed;
            tangleSessionActions.ToggleMoveMode.Performed += HandleToggleMoveModeShortcutPerformed;
            tangleSessionActions.CameraFit.Performed += HandleFitToViewShortcutPerformed;
            tangleSessionActions.ZoomOut.Performed += HandleZoomOutShortcutPerformed;
            tangleSessionActions.ZoomIn.Performed += HandleZoomInShortcutPerformed;
            tangleSessionActions.Home.Performed += HandleReturnHomeShortcutPerformed;
        }

        private void OnAppFocusChanged(bool appHasFocus)
        {
            // Application focus events can arrive before injection has supplied the cursor
            // provider.
            if (_cursors is null) return;
            ICursorState localState = _cursors.LocalCursorState;

            if (!appHasFocus)
            {
                // Remembers the cursor state so it is restored only if it was visible when the app
                // lost focus.
                _wasCursorEnabledWhenLeavingFocus = localState.IsVisible;
                // Because this goes through SetCursorVisibility, move mode is also switched off if
                // it was on, and it is not turned back on when focus returns.
                SetCursorVisibility(false);
            }
            else
            {
                // Example: cursors visible on leaving gives true, so they are shown again; hidden
                // on leaving gives false, so they stay hidden.
                if (_wasCursorEnabledWhenLeavingFocus)
                {
                    SetCursorVisibility(true);
                }
            }
        }

        /// <summary>
        /// Reached from the cursor toggle's onValueChanged, from the shortcut through
        /// ToggleCursorVisibility, and from app focus changes.
        /// </summary>
        private void SetCursorVisibility(bool cursorEnabled)
        {
            // Turning cursors on or off always leaves move mode off, because the two are
            // exclusive.
            if (_viewportSystem.MoveMode)
            {
                // Setting isOn raises onValueChanged, which calls SetMoveMode again; the direct
                // call below repeats it with the same value.
                moveModeToggle.isOn = false;
                SetMoveModeToggleUIState(false);
                SetMoveMode(false);
            }

            // Cursor state is written first, then the toggle visual follows without raising a
            // notification.
            ICursorState localState = _cursors.LocalCursorState;
            localState.IsVisible = cursorEnabled;
            SetCursorToggleUIState(cursorEnabled);
        }

        /// <summary>
        /// Example: cursors visible and move mode requested. The cursors are hidden through the
        /// branch below, MoveMode becomes true, the context menu closes, and subscribers receive
        /// Move.
        /// </summary>
        private void SetMoveMode(bool moveModeEnabled)
        {
            // SetMoveMode and SetCursorVisibility call each other. Recursion stops because each
            // one only acts when the other mode is currently on.
            if (_cursors.LocalCursorState.IsVisible)
            {
                // This raises onValueChanged, which runs SetCursorVisibility(false); move mode is
                // still off at that point, so that call only hides the cursors.
                cursorToggle.isOn = false;
                SetCursorToggleUIState(false);
                // Hide cursor to avoid remaining visible during pan
                SetCursorVisibility(false);
            }

            // Written only after the cursors are hidden, so the SetCursorVisibility calls above
            // never see move mode on and never call back here.
            _viewportSystem.MoveMode = moveModeEnabled;
            // The context menu is closed whenever move mode is turned on.
            if (_viewportSystem.MoveMode) _contextMenu.Hide();

            SetMoveModeToggleUIState(moveModeEnabled);

            if (NavigationModeChanged is not null)
            {
                // Each subscriber is invoked on its own, so one throwing listener doesn't stop the
                // rest from hearing the mode change.
                foreach (Action<NavigationMode> act in NavigationModeChanged.GetInvocationList())
                {
                    try
                    {
                        // The mode comes from the requested value, not from what MoveMode reads
                        // back.
                        NavigationMode mode = moveModeEnabled ? NavigationMode.Move : NavigationMode.Select;
                        act(mode);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Flips from the live cursor state rather than the toggle's isOn, so a shortcut works even
        /// when the toggle visual is out of step.
        /// </summary>
        private void ToggleCursorVisibility()
        {
            SetCursorVisibility(!_cursors.LocalCursorState.IsVisible);
        }

        /// <summary>
        /// Flips from the ViewportSystem's current MoveMode, so the shortcut and the toggle share
        /// one source of truth.
        /// </summary>
        private void ToggleMoveMode()
        {
            SetMoveMode(!_viewportSystem.MoveMode);
        }

        private void FitViewToCamera()
        {
            // Button clicks and shortcuts both arrive here, so both play the click sound before
            // acting.
            _audioFX.Play(AudioKey.CLICK, 1f);
            _cameraFocus.FitToCamera();
        }

        private void ZoomIn()
        {
            _audioFX.Play(AudioKey.CLICK, 1f);
            _viewport.Zoom(zoomAmount, zoomSeconds);
        }

        private void ZoomOut()
        {
            _audioFX.Play(AudioKey.CLICK, 1f);
            _viewport.Zoom(-zoomAmount, zoomSeconds);
        }

        private void ReturnHome()
        {
            _audioFX.Play(AudioKey.CLICK, 1f);
            _roomOps.ReturnLocalUserHome();
        }

        /// <summary>
        /// SetIsOnWithoutNotify keeps the visual sync from raising onValueChanged and re-entering
        /// SetMoveMode or SetCursorVisibility.
        /// </summary>
        private void SetMoveModeToggleUIState(bool isOn)
        {
            _moveModeToggleAnimator.SetBool(ANIMATOR_BOOL_IS_ON, isOn);
            moveModeToggle.SetIsOnWithoutNotify(isOn);
        }

        private void SetCursorToggleUIState(bool isOn)
        {
            _cursorToggleAnimator.SetBool(ANIMATOR_BOOL_IS_ON, isOn);
            cursorToggle.SetIsOnWithoutNotify(isOn);
        }
        
        /// <summary>
        /// Kept as named methods so OnCurrentFocusChanged and OnDestroy can detach exactly the
        /// handlers they attached.
        /// </summary>
        private void HandleToggleCursorsShortcutPerformed()
        {
            ToggleCursorVisibility();
        }

        private void HandleToggleMoveModeShortcutPerformed()
        {
            ToggleMoveMode();
        }

        private void HandleFitToViewShortcutPerformed()
        {
            FitViewToCamera();
        }

        private void HandleReturnHomeShortcutPerformed()
        {
            ReturnHome();
        }

        private void HandleZoomInShortcutPerformed()
        {
            ZoomIn();
        }

        private void HandleZoomOutShortcutPerformed()
        {
            ZoomOut();
        }
    }
}
