/*
 * Switches a room between its display and edit states. Clicking the room name UI calls BeginEdit,
 * which takes input focus, raises EditBegan, shows the edit container and hides the name UI and
 * hover outline. Confirm, cancel and their Submit/Cancel shortcuts all lead to EndEdit, which
 * reverses those visibility changes. Start finishes with EndEdit, so the room begins out of edit
 * mode. Shortcuts are attached while this component or the focusable bound through
 * BindRoomFocusable holds focus, and each attach is preceded by a detach so a handler is not added
 * twice.
 */
using JalroLix.AbsurdServer;
using JalroLix.Core.Unity;
using Tangle.App.Input;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using ITangleLogger = Tangle.ITangleLogger;

namespace Tangle.App.Unity.Entities
{
    /// <summary>
    /// Handles the editing of the room UI.  This requires several components
    /// that handle the individual aspects of the UI.
    /// </summary>
    public class RoomEdit : MonoBehaviour, IFocusable
    {
        //Sends events for when edit begins and ends
        public System.Action EditBegan, EditEnded;

        [SerializeField] private GameObject roomEditContainer;
        [SerializeField] private Button confirmButton, cancelButton;
        /// <summary>
        /// roomOutline and lobbyOutline are mutually exclusive; Start picks one from the room type.
        /// </summary>
        [SerializeField] private GameObject roomOutline, lobbyOutline, roomHoverOutline;


        /// <summary>
        /// Captured once at construction; every shortcut handler subscribes to and unsubscribes
        /// from this same instance.
        /// </summary>
        private ITangleActions _tangleActions;
        private Bit<RoomBitModel> _roomBit;
        private RoomNameUI _roomNameUI;
        private ITangleLogger _logger;
        private IFocusManager _focusManager;
        /// <summary>
        /// A second focusable whose focus also enables the shortcuts; it stays null until
        /// BindRoomFocusable is called.
        /// </summary>
        private IFocusable _roomFocusable;

        public bool IsEditing { get; private set; }

        [Inject]
        public void Construct(Bit<RoomBitModel> roomBit, RoomNameUI roomNameUI,
            IInputSystem inputSystem, IFocusManager focusManager, ITangleLogger logger)
        {
            _roomNameUI = roomNameUI;
            _roomBit = roomBit;
            _focusManager = focusManager;
            _tangleActions = inputSystem.TangleActions;
            _logger = logger;
        }

        public void Start()
        {
            _roomNameUI.Clicked += BeginEdit;
            bool isLobby = _roomBit.data.Type == RoomBitModel.RoomType.lobby;
            roomOutline.SetActive(!isLobby);
            lobbyOutline.SetActive(isLobby);

            confirmButton.onClick.AddListener(OnConfirmClicked);
            cancelButton.onClick.AddListener(OnCancelClicked);
            _focusManager.CurrentFocusChanged += OnCurrentFocusChanged;
            // Runs with IsEditing false, so no focus is released, but EditEnded still fires and
            // the container is hidden.
            EndEdit();
        }

        public void OnDestroy()
        {
            if (_focusManager != null)
            {
                _focusManager.ReleaseInputFocus(this);
                _focusManager.CurrentFocusChanged -= OnCurrentFocusChanged;
            }

            confirmButton.onClick.RemoveListener(OnConfirmClicked);
            cancelButton.onClick.RemoveListener(OnCancelClicked);
            DisableRoomEditShortcuts();
            if (_roomNameUI) _roomNameUI.Clicked -= BeginEdit;
        }

        private void OnCurrentFocusChanged()
        {
            // clean up the bindings
            DisableRoomEditShortcuts();
            

            // If no focusable was bound and nothing holds focus, both sides are null and the
            // shortcuts are enabled.
            if (_focusManager?.CurrentFocusable == _roomFocusable)
            {
                EnableRoomEditShortcuts();
            }
        }

        public void BindRoomFocusable(IFocusable focusable)
        {
            _roomFocusable = focusable;
        }

        private void EnableRoomEditShortcuts()
        {
            _tangleActions.UI.Submit.Performed += HandleConfirmShortcutPerformed;
            _tangleActions.UI.Cancel.Performed += HandleCancelShortcutPerformed;
        }

        private void DisableRoomEditShortcuts()
        {
            _tangleActions.UI.Submit.Performed -= HandleConfirmShortcutPerformed;
            _tangleActions.UI.Cancel.Performed -= HandleCancelShortcutPerformed;
        }

        #region Entry Points

        private void HandleCancelShortcutPerformed()
        {
            OnCancelClicked();
        }

        private void HandleConfirmShortcutPerformed()
        {
            OnConfirmClicked();
        }

        #endregion

        #region UI Button Actions

        private void OnCancelClicked()
        {
            // Cancel and confirm end editing the same way; neither reverts nor saves anything
            // here.
            EndEdit();
        }

        private void OnConfirmClicked()
        {
            EndEdit();
        }

        #endregion

        #region Global Actions

        private void BeginEdit()
        {
            _focusManager.GetInputFocus(this);
            EditBegan?.SafeInvoke(_logger.Exception);
            roomEditContainer.SetActive(true);
            _roomNameUI.gameObject.SetActive(false);
            roomHoverOutline.SetActive(false);
            // This flag gates the focus release in EndEdit.
            IsEditing = true;
        }

        private void EndEdit()
        {
            // Only an edit started by BeginEdit releases focus, so the initial EndEdit in Start
            // leaves focus held by other elements untouched.
            if (IsEditing)
            {
                _focusManager.ReleaseInputFocus(this);
                IsEditing = false;
            }

            // EditEnded is raised on every call, including the first one from Start.
            EditEnded?.SafeInvoke(_logger.Exception);
            roomEditContainer.SetActive(false);
            _roomNameUI.gameObject.SetActive(true);
        }

        #endregion

        /// <summary>
        /// True if this element currently has input focus.
        /// </summary>
        public bool IsInputFocused => _focusManager.CurrentFocusable == this;


        /// <summary>
        /// Raised when this element gains or loses input focus.
        /// </summary>
        public event System.Action<bool> FocusChanged;


        /// <summary>
        /// Called when this element gains or loses focus for input handling.
        /// You may bind actions in here, which should always be unbound when 
        /// the focus is lost.  See defined utility cancel/submit bindings.
        /// </summary>
        /// <param name="gainedFocus"></param>
        public void OnInputFocusChanged(bool gainedFocus)
        {
            // Removing the handlers first keeps a single subscription when focus is gained
            // repeatedly or is also handled in OnCurrentFocusChanged.
            DisableRoomEditShortcuts();
            FocusChanged?.SafeInvoke(gainedFocus, _logger.Error);

            if (_tangleActions == null)
            {
                return;
            }

            if (gainedFocus) EnableRoomEditShortcuts();
        }
    }
}
