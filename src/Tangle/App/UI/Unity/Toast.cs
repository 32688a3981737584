/*
 * Shows one toast message and drives its appear/deactivate animation. Setup caches the Animator
 * and the toast's own Button, wires the dismiss button, waits for the localized message text, then
 * passes the data and a fresh cancellation token to the subclass's Configure. Deactivate releases
 * that token source and sets the animator flag; Reactivate makes a new token and reruns Configure
 * on the stored data, so Setup must have run before either. Dismiss disables the toast's own
 * button and destroys its GameObject.
 */
using System;
using System.Threading;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using Tangle.App.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tangle.App.UI.Unity
{
    /// <summary>
    /// Setup and Dismiss depend on the Animator and Button this attribute keeps on the object; the
    /// CanvasGroup is required but not touched here.
    /// </summary>
    [RequireComponent(typeof(Animator), typeof(CanvasGroup), typeof(Button))]
    public abstract class Toast : MonoBehaviour, IToast
    {
        public TextMeshProUGUI message;
        public Image icon;
        [SerializeField]
        private Button dismissButton;
        [SerializeField]
        private ToastIconIndex toastIconIndex;
        [SerializeField] 
        protected float defaultHeight = 104;

        private Animator _animator;
        private CancellationTokenSource _cancellationTokenSource;
        private IToastData _data;
        private GameObject _gameObject;
        private Button _toastButton;
        /// <summary>
        /// The parameter name is hashed once and shared by every toast, so each SetBool call uses
        /// the int id instead of the string.
        /// </summary>
        private static readonly int ANIM_BOOL_DEACTIVATED = Animator.StringToHash("Deactivated");

        /// <summary>
        /// Subclasses get the token that Deactivate releases, so work started here should watch it;
        /// Reactivate calls this again with a new token.
        /// </summary>
        protected abstract void Configure(IToastData data, CancellationToken cancellationToken);

        public bool Deactivated { get; protected set; } 

        public async void Setup(IToastData data)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = _cancellationTokenSource.Token;

            TryGetComponent(out _animator);
            TryGetComponent(out _toastButton);
            dismissButton.onClick.AddListener(Dismiss);
            _gameObject = gameObject;
            _data = data;
            
            TextMeshProUGUI messageText = message;
            // Configure runs only after this await finishes, so subclasses see the message text
            // already set.
            string localizedMessage = await _data.Message.GetLocalizedStringAsync();
            messageText.text = localizedMessage;
            Configure(_data, cancellationToken);
        }

        protected void ConfigureToastSprite(IToastData.ToastContext toastContext)
        {
            icon.sprite = toastIconIndex[toastContext];
        }
        
        public virtual void Deactivate()
        {
            Deactivated = true;
            CancellationTokenSourceUtility.Release(ref _cancellationTokenSource);
            _animator.SetBool(ANIM_BOOL_DEACTIVATED, Deactivated);
        }

        public virtual void Reactivate()
        {
            Deactivated = false;
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;
            _animator.SetBool(ANIM_BOOL_DEACTIVATED, Deactivated);
            Configure(_data, cancellationToken);
        }

        public void Dismiss()
        {
            // Disables the toast's own button and removes the toast at the end of the frame.
            _toastButton.interactable = false;
            Destroy();
        }

        public void Destroy()
        {
            // _gameObject is assigned only in Setup, so a toast that was never set up is not
            // destroyed here; once destroyed, Unity's null comparison also makes this false.
            if (_gameObject != null)
                Destroy(gameObject);
        }
    }
}
