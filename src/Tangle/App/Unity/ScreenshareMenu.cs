/*
 * Drives a modal picker for choosing what to screenshare. Setup stores the caller's source list
 * and config, shows the panel and overlay, and builds one preview button per entry through the
 * injected factory, sorting Screen and Window entries into separate lists so the category control
 * can show one group at a time. Clicking a preview copies its capture mode and IDs into the held
 * config and enables confirm. Confirm raises OnScreenshareSelection with that config and the
 * display name; overlay, cancel, close and the input Cancel action raise OnScreenshareCancelled.
 * Close destroys the buttons, drops the input subscriptions and resets the panel to the Window
 * category.
 */
using System;
using System.Collections.Generic;
using JalroLix.Core.Unity;
using Tangle.App.Input;
using Tangle.App.Streaming;
using UnityEngine;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
    public class ScreenshareMenu : MonoBehaviour
    {
        [SerializeField] private GameObject panel;
        [SerializeField] private RectTransform spawnContainer;
        [SerializeField] private Button overlayButton;
        [SerializeField] private ScreenshareCategoryUI categoryUI;
        [SerializeField] private Button cancelButton;
        [SerializeField] private Button confirmButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private ToggleGroup toggleGroup;

        /// <summary>
        /// Previews split by capture mode. These lists hold the spawned button objects until
        /// Teardown unsubscribes and destroys them.
        /// </summary>
        private readonly List<ScreensharePreviewButton> _screenPreviewUIs = new List<ScreensharePreviewButton>();
        private readonly List<ScreensharePreviewButton> _windowPreviewUIs = new List<ScreensharePreviewButton>();

        private ScreensharePreviewButton.Factory _screensharePreviewFactory;
        /// <summary>
        /// The held config whose capture mode, window ID and display ID ScreenshareSelected
        /// overwrites; confirm sends it out together with _displayName.
        /// </summary>
        private List<IVideoStreamOut.ScreenshareInfo> _displayList;
        private IVideoStreamOut.ScreenshareConfig _config;
        private string _displayName;
        private ITangleLogger _logger;
        private IInputSystem _inputSystem;

        public event Action<IVideoStreamOut.ScreenshareConfig, string> OnScreenshareSelection;
        public event Action OnScreenshareCancelled;

        [Zenject.Inject]
        private void Construct(ScreensharePreviewButton.Factory screensharePreviewFactory, ITangleLogger logger, IInputSystem inputSystem)
        {
            _screensharePreviewFactory = screensharePreviewFactory;
            _logger = logger;
            _inputSystem = inputSystem;
        }

        /// <summary>
        /// Keeps the panel hidden until Setup and starts with confirm disabled, so nothing can be
        /// confirmed before a preview is clicked.
        /// </summary>
        private void Start()
        {
            panel.SetActive(false);
            overlayButton.gameObject.SetActive(false);
            overlayButton.onClick.AddListener(HandleCancelButton);
            cancelButton.onClick.AddListener(HandleCancelButton);
            closeButton.onClick.AddListener(HandleCancelButton);
            confirmButton.onClick.AddListener(HandleConfirmButton);
            confirmButton.interactable = false;
            categoryUI.CategorySelected += UpdateScreenshareUI;
        }

        /// <summary>
        /// These checks use Unity's object truthiness, because referenced components may already be
        /// destroyed when this runs.
        /// </summary>
        public void OnDestroy()
        {
            if (overlayButton)
                overlayButton.onClick.RemoveListener(HandleCancelButton);

            if (cancelButton)
                cancelButton.onClick.RemoveListener(HandleCancelButton);
            
            if (closeButton)
                closeButton.onClick.RemoveListener(HandleCancelButton);

            if (confirmButton)
                confirmButton.onClick.RemoveListener(HandleConfirmButton);

            if (categoryUI)
                categoryUI.CategorySelected -= UpdateScreenshareUI;
        }

        /// <summary>
        /// Needs Construct to have run first, since InitializeScreenshareState uses the injected
        /// preview factory and input system.
        /// </summary>
        public void Setup(List<IVideoStreamOut.ScreenshareInfo> displayList, IVideoStreamOut.ScreenshareConfig config)
        {
            _displayList = displayList;
            _config = config;
            
            panel.SetActive(true);
            overlayButton.gameObject.SetActive(true);
            
            InitializeScreenshareState();
        }

        /// <summary>
        /// Each button is unsubscribed before it is destroyed. The input Submit and Cancel handlers
        /// are then removed, so those actions stop confirming or cancelling once the menu is
        /// closed.
        /// </summary>
        private void Teardown()
        {
            foreach (var uiButton in _screenPreviewUIs)
            {
                uiButton.Clicked -= ScreenshareSelected;
                Destroy(uiButton.gameObject);
            }

            foreach (var uiButton in _windowPreviewUIs)
            {
                uiButton.Clicked -= ScreenshareSelected;
                Destroy(uiButton.gameObject);
            }

            if (_inputSystem != null && _inputSystem.TangleActions != null)
            {
                _inputSystem.TangleActions.UI.Submit.Performed -= HandleConfirmButton;
                _inputSystem.TangleActions.UI.Cancel.Performed -= HandleCancelButton;
            }
                
            _screenPreviewUIs.Clear();
            _windowPreviewUIs.Clear();
        }

        private void HandleCancelButton()
        {
            // Every cancel path ends here: the overlay, cancel and close buttons and the input
            // Cancel action.
            OnScreenshareCancelled?.SafeInvoke(_logger.Exception);
        }

        private void HandleConfirmButton()
        {
            // The input Submit action is subscribed whatever the button's state, so this check is
            // what stops Submit from sending the config before any preview has been chosen.
            if (!confirmButton.interactable)
                return;
            
            OnScreenshareSelection?.SafeInvoke(_config, _displayName, _logger.Exception);
        }
        

        public void Close()
        {
            // Teardown runs even when the panel is already hidden, so buttons and input
            // subscriptions are released either way.
            Teardown();

            // skip closing if panel isn't even open
            if (!panel.activeSelf)
                return;
            
            // Silently resets the category control to Window, the same category
            // InitializeScreenshareState shows on the next Setup, without triggering
            // UpdateScreenshareUI.
            categoryUI.SelectWithoutNotify(ScreenshareCategory.Category.Window);
            confirmButton.interactable = false;
            panel.SetActive(false);
            overlayButton.gameObject.SetActive(false);
        }

        private void InitializeScreenshareState()
        {
            _screenPreviewUIs.Clear();
            _windowPreviewUIs.Clear();

            if (_inputSystem != null && _inputSystem.TangleActions != null)
            {
                _inputSystem.TangleActions.UI.Submit.Performed += HandleConfirmButton;
                _inputSystem.TangleActions.UI.Cancel.Performed += HandleCancelButton;
            }

            // The list index i goes to the factory; the preview uses it for the Screen label and
            // for the display resolution lookup.
            for (int i = 0; i < _displayList.Count; i++)
            {
                var previewButton = _screensharePreviewFactory.Create(i, _displayList[i], toggleGroup);
                previewButton.transform.SetParent(spawnContainer);
                previewButton.Clicked += ScreenshareSelected;

                if (_displayList[i].captureMode == IVideoStreamOut.ScreenshareMode.Screen)
                {
                    _screenPreviewUIs.Add(previewButton);
                    continue;
                }
                
                if (_displayList[i].captureMode == IVideoStreamOut.ScreenshareMode.Window)
                {
                    _windowPreviewUIs.Add(previewButton);
                    continue;
                }
                
            }

            // Window is the category shown when the menu opens.
            UpdateScreenshareUI(ScreenshareCategory.Category.Window);
        }

        /// <summary>
        /// Shows one group and hides the other. For example, choosing Screen activates every screen
        /// preview and deactivates any active window preview. The closing layout rebuild makes the
        /// container reposition the changed children at once rather than on a later frame.
        /// </summary>
        private void UpdateScreenshareUI(ScreenshareCategory.Category category)
        {
            if (category == ScreenshareCategory.Category.Window)
            {
                foreach (var screenButton in _screenPreviewUIs)
                {
                    if (screenButton.gameObject.activeSelf)
                        screenButton.gameObject.SetActive(false);
                }

                foreach (var windowButton in _windowPreviewUIs)
                {
                    windowButton.gameObject.SetActive(true);
                }
            }
            else
            {
                foreach (var screenButton in _screenPreviewUIs)
                {
                    screenButton.gameObject.SetActive(true);
                }
                
                foreach (var windowButton in _windowPreviewUIs)
                {
                    if (windowButton.gameObject.activeSelf)
                        windowButton.gameObject.SetActive(false);
                }
            }
            
            LayoutRebuilder.ForceRebuildLayoutImmediate(spawnContainer);
        }

        /// <summary>
        /// Fired when a preview's toggle turns on. Only the capture mode, window ID and display ID
        /// are copied; other config fields keep the values the caller passed to Setup.
        /// </summary>
        private void ScreenshareSelected(IVideoStreamOut.ScreenshareInfo screenInfo, string displayName)
        {
            _config.captureMode = screenInfo.captureMode;
            _config.windowID  = screenInfo.windowID;
            _config.displayID = screenInfo.displayID;
            _displayName = displayName;

            confirmButton.interactable = true;
        }
    }
}
