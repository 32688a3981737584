/*
 * Keeps the room-name text field bound to the room bit while the component is enabled. Enabling
 * loads the stored name into the field and wraps the field in an InputFieldMonitor, and disabling
 * submits whatever the field holds before disposing that monitor. Each text change rebuilds the
 * layout and, at the end of the frame, caps the character count once the rendered text reaches
 * MaxWidth. Submitting restores the stored name for blank input and ignores an unchanged name.
 * Otherwise it writes the trimmed name into the bit and persists it through the
 * PersistentDataStore.
 */
using System;
using JalroLix.AbsurdServer;
using JalroLix.Core.Unity;
using Cysharp.Threading.Tasks;
using TMPro;
using Tangle;
using Tangle.App.Input;
using Tangle.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity.Entities
{
    /// <summary>
    /// Handles the editing of the room name.
    ///
    /// The RoomNameUI component is responsible for handling the visual aspects of the room title.
    /// This component handles the user wishing to change it while the room is being edited.
    /// </summary>
    public class EditRoomName : MonoBehaviour
    {
        [SerializeField] private TMP_InputField roomNameInputField;
        [SerializeField] private UnityEvent onCharacterLimitReached;
        [SerializeField] private SoundCue inputError;
        
        private RectTransform _rectTransform;
        private ITangleLogger _logger;
        private InputFieldMonitor _inputFieldMonitor;
        private IFocusManager _focusManager;
        private IInputSystem _inputSystem;
        private Bit<RoomBitModel> _roomBit;
        private PersistentDataStore _persistentDataStore;
        /// <summary>
        /// Width threshold compared with the field's preferredWidth; at or beyond it, the character
        /// limit freezes at the current text length.
        /// </summary>
        private const int MaxWidth = 1240;

        [Inject]
        public void Construct(PersistentDataStore persistentDataStore, IFocusManager focusManager,
            IInputSystem inputSystem, Bit<RoomBitModel> roomBit, ITangleLogger logger)
        {
            _persistentDataStore = persistentDataStore;
            _roomBit = roomBit;
            _focusManager = focusManager;
            _inputSystem = inputSystem;
            _logger = logger;
            // Fetches the RectTransform on this GameObject that RefreshInputFieldLayout rebuilds
            // after each text change.
            TryGetComponent(out _rectTransform);
        }

        private void OnEnable()
        {
            if (!roomNameInputField.isActiveAndEnabled)
            {
                _logger.Warning("room name input field will not be selected when entering room edit " +
                                "because the input field is not enabled");
            }

            roomNameInputField.text = _roomBit.data.Name;
            roomNameInputField.ActivateInputField();
            RefreshInputFieldLayout();
            BeginEditingText();
        }

        private void OnDisable()
        {
            // Submit runs before the monitor is disposed, so a name that was typed but never
            // confirmed is still saved when editing closes.
            OnInputFieldSubmit(roomNameInputField.text);
            EndEditingText();
        }
        private void BeginEditingText()
        {
            _inputFieldMonitor = new InputFieldMonitor(
                roomNameInputField,
                OnInputFieldSubmit,
                InputFailedCallback,
                _focusManager, _inputSystem, false, _logger);
            _inputFieldMonitor.OnValueChanged += OnInputFieldValueChanged;
        }

        private void EndEditingText()
        {
            // Returns early when no monitor exists, so calling this a second time does nothing.
            if (_inputFieldMonitor == null) return;
            _inputFieldMonitor.OnValueChanged -= OnInputFieldValueChanged;
            _inputFieldMonitor.Dispose();
            _inputFieldMonitor = null;
        }
        /// <summary>
        /// Passed to the monitor as its failure callback; it plays the error cue and then raises
        /// the character-limit event.
        /// </summary>
        private void InputFailedCallback()
        {
            AudioManager.Play(inputError);
            onCharacterLimitReached.Invoke();
        }
        
        private void OnInputFieldValueChanged(string value)
        {
            OnInputFieldValueChangedAsync(value).Forget();
        }
        
        private async UniTask OnInputFieldValueChangedAsync(string value)
        {
            RefreshInputFieldLayout();
            // Texts of zero or one character skip the width check and keep whatever limit was set
            // last.
            if (roomNameInputField.text.Length > 1)
            {
                // we need to wait for the end of frame so that the text mesh updates the preferred width size
                await UniTask.WaitForEndOfFrame(this);
                // TMP treats a limit of 0 as unlimited. For example, a 40-character name with a
                // preferred width of 1250 gets a limit of 40, which blocks further typing.
                // Deleting text until the width drops below 1240 resets the limit to 0.
                roomNameInputField.characterLimit =
                    roomNameInputField.preferredWidth >= MaxWidth ? roomNameInputField.text.Length : 0;
            }
        }
        
        private void OnInputFieldSubmit() => OnInputFieldSubmit(roomNameInputField.text);
        private async void OnInputFieldSubmit(string value)
        {
            // empty string -> reset the textField to the current room bit name
            if (string.IsNullOrWhiteSpace(value))
            {
                // Blank or whitespace-only input is discarded, and the field shows the stored name
                // again without saving.
                roomNameInputField.text = _roomBit.data.Name;
                return;
            }
            // trim leading and trailing spaces
            string newRoomName = roomNameInputField.text.Trim(' ');
            // same room name -> no op
            if (_roomBit.data.Name == newRoomName) return;
            
            // The bit changes in memory before the save is awaited. Cancellation on destroy is
            // swallowed, so the new name stays on the local bit even if the update is cut off.
            _roomBit.data.Name = newRoomName;

            await _persistentDataStore
                .UpdateBits(new[] { _roomBit }, this.GetCancellationTokenOnDestroy())
                .AsUniTask()
                .SuppressCancellationThrow();
        }
        
        private void RefreshInputFieldLayout()
        {
            LayoutRebuilder.MarkLayoutForRebuild(_rectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
        }
    }
}
