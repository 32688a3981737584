/*
 * Base for modal pop-ups. Setup fills in the localized title and message, takes input focus and
 * shows the screen blocker. It wires the dismiss button and blocker clicks to Dismiss, lets the
 * subclass Configure itself, and then reveals the pop-up through its CanvasGroup alpha. Dismiss
 * undoes this wiring, destroys the GameObject cached in Setup, releases focus and completes the
 * task returned by AwaitClose. While the pop-up holds input focus, the UI cancel action also
 * dismisses it.
 */
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Tangle.App.Input;
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using Image = UnityEngine.UI.Image;
using Text = Tangle.Unity.UI.Text.Text;

namespace Tangle.App.Unity
{
    [RequireComponent(typeof(CanvasGroup))]
    public abstract class PopUp : MonoBehaviour, UI.IPopUp
    {
        [Header("Icons")]
        [SerializeField] private PopUpIconIndex popUpIconIndex;
        
        [Header("Sound FX")] 
        [SerializeField] private SoundCue dismissSound;
        
        public Text title;
        public Text message;
        public Image icon;
        public Button dismissButton;

        protected IFocusManager FocusManager;
        protected IInputSystem InputSystem;
        protected ITangleLogger Logger;
        
        private CanvasGroup _canvasGroup;
        private IScreenBlocker _screenBlocker;
        private GameObject _gameObject;
        /// <summary>
        /// Dismiss completes this; TrySetResult keeps a repeated Dismiss from throwing.
        /// </summary>
        private readonly UniTaskCompletionSource _closed = new UniTaskCompletionSource();

        public event System.Action<bool> FocusChanged;
        public event System.Action<UI.IPopUp, bool> PopupVisibilityChanged;
        
        protected abstract void Configure(UI.IPopUpData data);
        
        /// <summary>
        /// True only while the focus manager's current focusable is this pop-up.
        /// </summary>
        public bool IsInputFocused => FocusManager.CurrentFocusable == this;

        /// <summary>Completes when the pop-up is dismissed.</summary>
        public UniTask AwaitClose() => _closed.Task;

        public async Task Setup(UI.IPopUpData data, IScreenBlocker screenBlocker, IInputSystem inputSystem, IFocusManager focusManager, ITangleLogger logger)
        {
            _gameObject = gameObject;
            
            //Handle null texts
            if (title && data.Title != null) {
                // Both texts are awaited before focus is taken or the blocker is shown, so those
                // steps wait for localization to finish.
                string text = await data.Title.GetLocalizedStringAsync();
                this.title.text = text;
            }

            if (message && data.Message != null) {
                string messageText = await data.Message.GetLocalizedStringAsync();
                this.message.text = messageText;
            }

            _screenBlocker = screenBlocker;
            FocusManager = focusManager;
            InputSystem = inputSystem;
            Logger = logger;
            // RequireComponent ensures the CanvasGroup that ChangePopUpVisibility writes to is
            // present.
            this.TryGetComponent(out _canvasGroup);
            FocusManager.GetInputFocus(this);
            _screenBlocker.ShowBlocker();
            
            this.dismissButton.onClick.AddListener(DismissButtonClicked);
            _screenBlocker.HasClickedOnBlocker += Dismiss;
            
            // Configure runs after the dependencies are stored, so subclasses can use
            // FocusManager, InputSystem and Logger inside it.
            this.Configure(data);
            this.ChangePopUpVisibility(true);
        }
        
        protected void ConfigurePopUpSprite(UI.IPopUpData.PopUpIcon popUpContext) {
            // The index throws ArgumentOutOfRangeException for any icon value it has no sprite
            // for.
            this.icon.sprite = popUpIconIndex[popUpContext];
        }

        private void ChangePopUpVisibility(bool visible) {
            this._canvasGroup.alpha = visible ? 1 : 0;
        }

        public virtual void DismissButtonClicked()
        {
            if (dismissSound != null) {
                AudioManager.Play(dismissSound);
            }
            Dismiss();
        }

        public virtual void Dismiss()
        {
            // Clearing _screenBlocker makes the hide and the unsubscribe happen only once, even if
            // Dismiss is reached again.
            if (this._screenBlocker != null) {
                _screenBlocker.HideBlocker();
                _screenBlocker.HasClickedOnBlocker -= Dismiss;
                _screenBlocker = null;
            }
            
            if (this.dismissButton)
                this.dismissButton.onClick.RemoveListener(DismissButtonClicked);
            
            this.PopupVisibilityChanged?.Invoke(this, false);
            if (_gameObject != null)
                Destroy(this._gameObject);
            
            if (FocusManager.ContainsFocusable(this))
               FocusManager?.ReleaseInputFocus(this);
            _closed.TrySetResult();
        }
        
        public void OnInputFocusChanged(bool gainedFocus)
        {
            FocusChanged?.Invoke(gainedFocus);
            // Removing the handler before adding it keeps Dismiss subscribed at most once, and
            // only while this pop-up has focus.
            InputSystem.TangleActions.UI.Cancel.Performed -= Dismiss;
            if(gainedFocus)
                InputSystem.TangleActions.UI.Cancel.Performed += Dismiss;
        }
    }
}
