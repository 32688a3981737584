/*
 * Actionable pop-up built around a TMP input field. Configure sets the starting text and the
 * character limit, sets up both action buttons and selects the field. Selecting the field creates
 * an InputFieldMonitor, whose submit and cancel are re-raised as this pop-up's events, and whose
 * finish callback unsubscribes from it and disposes it. Each change to the text updates a
 * localized characters-remaining counter. The monitor's failure callback plays an error sound and
 * raises onHitLimit.
 */
using System;
using JalroLix.Core;
using JalroLix.Core.Unity;
using Cysharp.Threading.Tasks;
using Tangle.App.Unity.Entities;
using Tangle.App.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

namespace Tangle.App.Unity
{
    public class TextInputPopup : ActionablePopUp
    {
        [SerializeField]
        private TextMeshProUGUI  charactersRemainingText;

        [SerializeField] private SoundCue inputError;

        [SerializeField] 
        private UnityEvent onHitLimit;

        [SerializeField]
        private TMP_InputField textInput;
        
        [Header("Localization")]
        [SerializeField] 
        private LocalizedString inputCharactersRemaining;
        
        /// <summary>
        /// Kept alongside textInput.characterLimit so CharactersRemaining can be computed.
        /// </summary>
        private int _characterLimit;

        private int _inputTextLength;
        
        public event Action InputFieldCancelPressed;
        public event Action<string> InputFieldSubmitPressed;

        private InputFieldMonitor _inputFieldMonitor;

        public string TextInput => textInput.text;

        /// <summary>
        /// For example, a limit of 20 with 5 characters typed gives 15.
        /// </summary>
        private int CharactersRemaining => _characterLimit - _inputTextLength;
        
        /// <summary>
        /// Replaces the base Configure, so no icon sprite is set here.
        /// </summary>
        protected override void Configure(IPopUpData data) {
            TextInputPopUpData textInputPopUpData = (TextInputPopUpData)data;
            // The starting text is set before onValueChanged is subscribed, so it does not update
            // the counter.
            textInput.text = textInputPopUpData.InputString;
            
            _characterLimit = textInputPopUpData.InputCharacterLimit;
            textInput.characterLimit = _characterLimit;
            
            ConfigurePopUpActions(textInputPopUpData.PrimaryActionData,textInputPopUpData.SecondaryActionData);
            
            textInput.onValueChanged.AddListener(CheckCharacterLimit);
            textInput.onSelect.AddListener(BeginEditingText);
            
            // Select comes after the listeners are added, so the onSelect handler can create the
            // monitor for this first focus.
            textInput.Select();
        }
        
        /// <summary>
        /// Unlike the base version, this never hides the secondary button and sets it up whether or
        /// not it has a label.
        /// </summary>
        private void ConfigurePopUpActions(NotificationActionData primaryActionData, NotificationActionData secondaryActionData = default) {
            //Primary button is always present
            this.primaryActionButton.Setup(primaryActionData, this);
            
            //Secondary button is always present 
            this.secondaryActionButton.Setup(secondaryActionData, this);
        }
        
        private void BeginEditingText(string input)
        {
            // Each selection builds a new monitor, with FinishEditingText and InputFailedCallback
            // as its callbacks.
            this._inputFieldMonitor = new InputFieldMonitor(this.textInput,FinishEditingText,InputFailedCallback, FocusManager,InputSystem, true, Logger);
            this._inputFieldMonitor.SubmitPressed += InputFieldMonitorOnSubmitPressed;
            this._inputFieldMonitor.CancelPressed += InputFieldMonitorOnCancelPressed;
        }
        
        /// <summary>
        /// Re-raises the monitor's cancel through SafeInvoke, passing Logger.Error.
        /// </summary>
        private void InputFieldMonitorOnCancelPressed() => this.InputFieldCancelPressed?.SafeInvoke(Logger.Error);
        
        private void InputFieldMonitorOnSubmitPressed(string inputFieldContents) => this.InputFieldSubmitPressed?.SafeInvoke(inputFieldContents, Logger.Error);

        private void InputFailedCallback()
        {
            AudioManager.Play(inputError);
            onHitLimit.Invoke();
        }


        private void FinishEditingText()
        {
            // A later finish (the field's end of edit after submit or cancel) finds no monitor.
            if (this._inputFieldMonitor == null) return;
            this._inputFieldMonitor.SubmitPressed -= InputFieldMonitorOnSubmitPressed;
            this._inputFieldMonitor.CancelPressed -= InputFieldMonitorOnCancelPressed;
            this._inputFieldMonitor?.Dispose();
            this._inputFieldMonitor = null;
        }
        
        private void CheckCharacterLimit(string text) {
            _inputTextLength = text.Length;
            // The counter is hidden while the field is empty.
            charactersRemainingText.gameObject.SetActive(_inputTextLength > 0);
            charactersRemainingText.text = inputCharactersRemaining.GetLocalizedString(CharactersRemaining);
        }

        public override void Dismiss() {
            // The listeners are removed before the base Dismiss destroys the GameObject.
            textInput.onValueChanged.RemoveAllListeners();
            textInput.onSelect.RemoveAllListeners();
            
            base.Dismiss();
        }
    }
}
