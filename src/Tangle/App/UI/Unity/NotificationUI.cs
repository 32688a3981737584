/*
 * Stacks toasts under toastParent and shows pop-ups under this object. Toasts are ordered by
 * sibling index: the error toast first, actionable toasts next with the newest on top, then
 * default toasts. Only the first _maxToastsInQueue children stay active. Each queued toast
 * deactivates the one it pushed past the limit, and Update reactivates toasts that move back
 * inside it. QueuePopup spawns the pop-up that matches its data, awaits its setup and then its
 * closing, and destroys it before returning it.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Tangle.App.Input;
using Tangle.App.Unity;
using UnityEngine;
using Zenject;

namespace Tangle.App.UI.Unity
{
    public class NotificationUI : MonoBehaviour, INotificationService, IDisposable
    {
        #region Accessors

        [Header("Toast Settings")]
        [SerializeField] private Transform toastParent;

        [Space]
        [SerializeField] private DefaultToast defaultToastSeed;
        [SerializeField] private ActionableToast actionableToastSeed;
        [SerializeField] private ErrorToast errorToastSeed;

        [Header("Pop Up Settings")]
        [SerializeField] private ActionablePopUp actionablePopUpSeed;
        [SerializeField] private TextInputPopup textInputPopupSeed;

        [Header("Patcher Settings")]
        [SerializeField] private PatchNotesPopup patchNotesPopupSeed;

        #endregion

        #region Members

        /// <summary>
        /// Visible toast limit: children at index 3 and beyond are deactivated.
        /// </summary>
        private int _maxToastsInQueue = 3;

        /// <summary>
        /// The current error toast, used to dismiss it when a new one arrives and to shift other
        /// toasts down by one slot.
        /// </summary>
        private Toast _errorToast;
        private IScreenBlocker _screenBlocker;
        private CancellationTokenSource _popUpCancellationTokenSource;

        private IFocusManager _focusManager;
        private IInputSystem _inputSystem;
        private ITangleLogger _logger;

        #endregion

        #region EventHandlers

        public event Action QueuedToast;

        #endregion

        #region UnityEvents

        [Inject]
        public void Construct(IScreenBlocker screenBlocker, IFocusManager focusManager, IInputSystem inputSystem, ITangleLogger logger)
        {
            _screenBlocker = screenBlocker;
            _focusManager = focusManager;
            _inputSystem = inputSystem;
            _logger = logger;
        }

        public void Dispose()
        {
            // Returns when toastParent is unassigned or already destroyed.
            if (toastParent == null) return;
            for (var i = 0; i < toastParent.childCount; i++)
            {
                if (toastParent.GetChild(i).TryGetComponent(out Toast toast))
                {
                    toast.Dismiss();
                }
            }

            _screenBlocker = null;
        }

        private void Update()
        {
            // Checks only on frames where Unity reports toastParent's transform as changed.
            if (!toastParent.transform.hasChanged) return;

            ReactivateVisibleToasts();
        }

        #endregion

        #region ToastQueueUtilities

        private int GetToastIndex(IToastData data)
        {
            switch (data)
            {
                // The error toast takes the top slot.
                case ErrorToastData:
                    return 0;

                case ActionableToastData:
                    // Actionable toasts go right below the error toast, above older actionable
                    // ones.
                    return _errorToast == null ? 0 : 1;

                case DefaultToastData:
                {
                    // Example: with an error toast and two actionable toasts present, the default
                    // toast lands at index 3, above older default toasts.
                    var toastIndex = _errorToast == null ? 0 : 1;

                    // NOTE: Default toasts always go under ActionableToasts, so we must count how many ActionableToasts there are.
                    for (int i = 0; i < toastParent.childCount; i++)
                    {
                        if (toastParent.GetChild(i).TryGetComponent(out Toast toast))
                        {
                            if (toast is ActionableToast) toastIndex++;
                        }
                    }

                    return toastIndex;
                }

                default: return 0;
            }
        }

        private Toast SpawnToast(Toast toastSeed, int siblingIndex)
        {
            var toast = Instantiate(toastSeed, toastParent);
            toast.gameObject.SetActive(true);
            toast.transform.SetSiblingIndex(siblingIndex);
            return toast;
        }

        private void DeactivateOverflowToasts()
        {
            if (toastParent != null && toastParent.childCount > _maxToastsInQueue)
            {
                // Only the child at the limit index is deactivated, the one a single new toast
                // pushes out; with the limit of 3 that is the fourth toast.
                if (toastParent.GetChild(_maxToastsInQueue).TryGetComponent(out Toast toast))
                {
                    toast.Deactivate();
                }
            }
        }

        private void ReactivateVisibleToasts()
        {
            for (var i = 0; i < toastParent.childCount; i++)
            {
                if (i < _maxToastsInQueue)
                {
                    if (toastParent.GetChild(i).TryGetComponent(out Toast toast))
                    {
                        // Brings back toasts that have re-entered the visible slots.
                        if (toast.Deactivated) toast.Reactivate();
                    }
                }
            }
        }

        #endregion

        #region ToastMethods

        /// <summary>
        /// Spawns the toast for the data's type at its place in the stack (only one error toast is
        /// kept: a new one dismisses the last), then deactivates the toast pushed past the limit.
        /// </summary>
        public IToast QueueToast<TData>(TData data) where TData : IToastData
        {
            // The seed follows data.Type, while the slot follows the data's runtime class in
            // GetToastIndex.
            Toast toastSeed = data.Type switch
            {
                IToastData.ToastType.Error => errorToastSeed,
                IToastData.ToastType.Actionable => actionableToastSeed,
                _ => defaultToastSeed,
            };
            if (data.Type == IToastData.ToastType.Error && _errorToast != null) _errorToast.Dismiss();

            var toast = SpawnToast(toastSeed, GetToastIndex(data));
            if (data.Type == IToastData.ToastType.Error) _errorToast = toast;
            toast.Setup(data);
            // Runs after the new toast is in place, so the child past the limit is the one it
            // displaced.
            DeactivateOverflowToasts();
            QueuedToast?.Invoke();
            return toast;
        }

        public void DismissErrorToast()
        {
            // The GameObject is only hidden, not dismissed; clearing the reference makes new
            // actionable and default toasts count their slot from 0.
            if (_errorToast != null) _errorToast.gameObject.SetActive(false);
            _errorToast = null;
        }

        #endregion

        #region PopUpMethods

        public async UniTask<TPopUp> QueuePopup<TPopUp, TData>(TData data) where TPopUp : class, IPopUp where TData : IPopUpData
        {
            TPopUp popUp = null;

            // The pop-up is chosen from the data's runtime type; TPopUp must match the spawned
            // pop-up or the cast yields null.
            switch (data)
            {
                case TextInputPopUpData textInputData:
                    var textInputPopUp = SpawnPopUp(textInputPopupSeed);
                    await textInputPopUp.Setup(textInputData, _screenBlocker, _inputSystem, _focusManager, _logger);
                    popUp = textInputPopUp as TPopUp;
                    break;

                case ActionablePopUpData actionableData:
                    var actionablePopUp = SpawnPopUp(actionablePopUpSeed);
                    await actionablePopUp.Setup(actionableData, _screenBlocker, _inputSystem, _focusManager, _logger);
                    popUp = actionablePopUp as TPopUp;
                    break;

                case PatchNotesPopupData patchNotesPopupData:
                    var patchNotesPopUp = ShowPatcherModal();
                    await patchNotesPopUp.Setup(patchNotesPopupData, _screenBlocker, _inputSystem, _focusManager, _logger);
                    popUp = patchNotesPopUp as TPopUp;
                    break;
            }

            // Unhandled data types and mismatched TPopUp both end here.
            if (popUp == null) throw new Exception($"Tried to spawn {typeof(TData)}, but it wasn't handled properly!");

            // The finally destroys the pop-up even when waiting for it to close throws or is
            // cancelled.
            try
            {
                await popUp.AwaitClose();
            }
            finally
            {
                var popUpGameObject = (popUp as PopUp)?.gameObject;
                if (popUpGameObject != null) Destroy(popUpGameObject);
            }
            
            // The returned pop-up's GameObject has already been queued for destruction.
            return popUp;
        }

        private PopUp SpawnPopUp(PopUp popUpSeed)
        {
            var popUp = Instantiate(popUpSeed, transform);
            popUp.gameObject.SetActive(true);
            return popUp;
        }

        private PopUp ShowPatcherModal()
        {
            // Same as SpawnPopUp, but always uses the patch notes seed.
            var popUp = Instantiate(patchNotesPopupSeed, transform);
            popUp.gameObject.SetActive(true);
            return popUp;
        }

        #endregion
    }
}
