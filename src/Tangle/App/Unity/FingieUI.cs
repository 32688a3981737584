/*
 * Animates a user panel's fingie indicator and, for the local user, turns pointer input on a
 * fingie button into state changes. Setup subscribes to FingieStateChanged; each change clamps the
 * value, forwards it through onChangeStatus and starts a slide of this RectTransform unless one is
 * already running. On the local panel the button appears while the pointer is over the user panel.
 * A press released within 330 ms steps the state through 0.3, 0.6, 1 and back to 0, while holding
 * longer or dragging onto the button raises it every frame. A release, an exit or a new press
 * stops the raise by cancelling the shared token source.
 */
using System;
using System.Threading;
using JalroLix.Core;
using JalroLix.UI;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
    [RequireComponent(typeof(RectTransform))]
    public class FingieUI : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Button fingieButton;
        
        [SerializeField]
        private FingieTooltipTarget fingieTooltipTarget;
        
        [SerializeField]
        private UnityEvent<float> onChangeStatus;

        [SerializeField, Min(0)]
        private float smoothedFingieAnimationSpeed = 8.0f;

        /// <summary>
        /// Set for every panel and used for reads. _localUserPanelState is set only when the state
        /// also implements ILocalUserPanelState, and every write goes through it.
        /// </summary>
        private IUserPanelState _userPanelState;
        private ILocalUserPanelState _localUserPanelState;

        private RectTransform _rectTransform;
        
        private Observer _userPanelUIObserver;
        private Observer _fingieButtonObserver;
        
        /// <summary>
        /// A press released before this delay is treated as a tap and snaps to the next step; a
        /// longer hold starts the smooth increment.
        /// </summary>
        private const int FingieButtonCheckHoldInMilliseconds = 330;
        /// <summary>
        /// This amount is added per awaited frame, so the rate depends on frame rate: going from 0
        /// to 1 takes about 67 frames, a little over a second at 60 fps.
        /// </summary>
        private const float FingieHoldVelocity = 0.015f;

        private float _targetStatus;
        private bool _isLocal;
        private bool _isAnimating;
        private bool _isPointerInsideFingieButton;
        private bool _currentlySmoothIncrementingFingies;

        /// <summary>
        /// One source is shared by the hold and drag paths, so releasing it cancels whichever
        /// increment loop holds its token.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public void Setup(IUserPanelState userPanelState, GameObject userPanelUIGameObject)
        {
            _userPanelState = userPanelState;
            _userPanelState.FingieStateChanged += OnFingieStatusChanged;

            _userPanelUIObserver = new Observer(userPanelUIGameObject);
            _fingieButtonObserver = new Observer(fingieButton.gameObject);
            _isLocal = userPanelState is ILocalUserPanelState;
            
            // The button stays hidden until the pointer enters the user panel. Remote panels never
            // show it because the enter handler is only registered for the local panel.
            fingieButton.gameObject.SetActive(false);
            if (_isLocal)
            {
                _localUserPanelState = userPanelState as ILocalUserPanelState;
                _fingieButtonObserver.Enter(OnFingieButtonEnter);
                _fingieButtonObserver.Exit(OnFingieButtonExit);
                _fingieButtonObserver.Down(pointerEventData=>OnFingieButtonPressedDown().Forget());
                _fingieButtonObserver.Up(OnFingieButtonReleased);
                
                _userPanelUIObserver.Enter(UserPanelUIPointerEnter);
                _userPanelUIObserver.Exit(UserPanelUIPointerExit);

                fingieTooltipTarget.Setup(_localUserPanelState);
            }
            
            TryGetComponent(out _rectTransform);
            // Feeds the current state through the change handler once, so the indicator starts
            // moving to the right place without waiting for the first event.
            OnFingieStatusChanged(userPanelState, userPanelState.FingieState);
        }

        public void Teardown()
        {
            if (_isLocal)
            {
                _fingieButtonObserver?.Stop();
                _fingieButtonObserver = null;
                
                _userPanelUIObserver?.Stop();
                _userPanelUIObserver = null;
            }

            if (_userPanelState is not null)
            {
                _userPanelState.FingieStateChanged -= OnFingieStatusChanged;
                _userPanelState = null;
            }

            _localUserPanelState = null;
            
            CancellationTokenSourceUtility.Release(ref _cancellationTokenSource);
        }
        
        void Update()
        {
            // Backup release check: while a smooth increment runs with the pointer over the
            // button, a left mouse-up this frame cancels it even if the observer's Up callback did
            // not.
            if(!_isPointerInsideFingieButton)
                return;
            if(!_currentlySmoothIncrementingFingies)
                return;
            //this check is here because for some reason my observer approach is not perfect since it causes bugs.
            //i wasnt able to find the root cause so rather than spending 2 days figuring it out, i decided to put this catch here.
            if (!UnityEngine.Input.GetMouseButtonUp(0))
                return;

            CancellationTokenSourceUtility.Release(ref _cancellationTokenSource);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A click on the indicator itself resets the local state to 0.
            if (_isLocal)
                _localUserPanelState.SetFingieState(0);
        }

        private void OnFingieButtonEnter(PointerEventData pointerEventData)
        {
            _isPointerInsideFingieButton = true;
            // Entering the button while dragging (the pointer was pressed elsewhere) starts
            // raising at once, without the hold delay. Entering without a drag cancels any running
            // increment.
            if (pointerEventData.dragging)
            {
                var ct = GenerateSmoothIncrementCancellationToken();
                SmoothIncrementFingieStatus(ct).Forget();
            }
                
            if(!pointerEventData.dragging)
                CancellationTokenSourceUtility.Release(ref _cancellationTokenSource);
        }
        
        private void OnFingieButtonExit(PointerEventData pointerEventData)
        {
            _isPointerInsideFingieButton = false;
            CancellationTokenSourceUtility.Release(ref _cancellationTokenSource);
        }
        
        private async UniTaskVoid OnFingieButtonPressedDown()
        {
            CancellationTokenSourceUtility.Release(ref _cancellationTokenSource);
            // The token is created before the delay, so a release during the delay cancels it. The
            // loop started after the delay then sees the cancellation on its first check and exits
            // without changing the state.
            CancellationToken ct = GenerateSmoothIncrementCancellationToken();

            // The delay is tied to the destroy token rather than ct, so it always runs the full
            // 330 ms unless the object is destroyed.
            await UniTask.Delay(FingieButtonCheckHoldInMilliseconds, cancellationToken: this.GetCancellationTokenOnDestroy());
            SmoothIncrementFingieStatus(ct).Forget();
        }

        private void OnFingieButtonReleased(PointerEventData pointerEventData)
        {
            if (pointerEventData.dragging)
                return;
            
            // If the hold loop has not started, the release counts as a tap: the state steps once
            // and the pending hold is cancelled.
            if (!_currentlySmoothIncrementingFingies)
            {
                SnapIncrementFingieStatus();
                CancellationTokenSourceUtility.Release(ref _cancellationTokenSource);
            }
            else if (!pointerEventData.dragging)
            {
                CancellationTokenSourceUtility.Release(ref _cancellationTokenSource);
            }
        }

        private void SnapIncrementFingieStatus()
        {
            // Example: a state of 0.45 is below 0.6, so it becomes 0.6; a state of 1 wraps to 0.
            var clampedCurrentFingieState = Mathf.Clamp01(_userPanelState.FingieState);
            float newFingieState = 0.3f;
            float newFingieState2 = 0.6f;
            float newFingieState3 = 1f;
            if (clampedCurrentFingieState < newFingieState)
                clampedCurrentFingieState = newFingieState;
            else if (clampedCurrentFingieState < newFingieState2)
                clampedCurrentFingieState = newFingieState2;
            else if (clampedCurrentFingieState < newFingieState3)
                clampedCurrentFingieState = newFingieState3;
            else
                clampedCurrentFingieState = 0f; 
            var newState = Mathf.Clamp01(clampedCurrentFingieState);
            _localUserPanelState.SetFingieState(newState);
        }

        /// <summary>
        /// The state is read back from _userPanelState each frame, so changes from elsewhere are
        /// added to rather than overwritten. The flag lets OnFingieButtonReleased tell a hold from
        /// a tap.
        /// </summary>
        private async UniTaskVoid SmoothIncrementFingieStatus(CancellationToken cancellationToken)
        {
            _currentlySmoothIncrementingFingies = true;
            
            while (!cancellationToken.IsCancellationRequested)
            {
                var currentFingieState = Mathf.Clamp01(_userPanelState.FingieState);
                currentFingieState = Mathf.Clamp01(currentFingieState + FingieHoldVelocity);
                _localUserPanelState.SetFingieState(currentFingieState);
                await UniTask.Yield();
            }

            _currentlySmoothIncrementingFingies = false;
        }


        private void OnFingieStatusChanged(IUserPanelState userPanelState, float newStatus)
        {
            _targetStatus = Mathf.Clamp01(newStatus);
            onChangeStatus?.Invoke(_targetStatus);

            // _isAnimating keeps a single loop running. Later changes only move _targetStatus,
            // which the running loop reads every frame.
            if (!_isAnimating)
                AnimateToTargetPosition(this.GetCancellationTokenOnDestroy()).Forget();
        }

        private async UniTaskVoid AnimateToTargetPosition(CancellationToken ct)
        {
            _isAnimating = true;
            
            while (!ct.IsCancellationRequested)
            {
                await UniTask.Yield(ct);

                var anchoredPosition = _rectTransform.anchoredPosition;
                // The target y is height × (status − 1): status 1 gives 0, and status 0 gives
                // minus the full height. For example, a 100-unit rect at status 0.3 targets −70.
                float targetY = _rectTransform.rect.size.y * _targetStatus - _rectTransform.rect.size.y;
                float currentY = anchoredPosition.y;
                _rectTransform.anchoredPosition =
                    new Vector2(anchoredPosition.x, Mathf.Lerp(currentY, targetY, smoothedFingieAnimationSpeed * Time.deltaTime));
                // The loop stops once the position is within 1 unit of the target, leaving that
                // last small gap as it is.
                if (Mathf.Abs(targetY - currentY) < 1.0)
                {
                    break;
                }
            }

            _isAnimating = false;
        }

        private void UserPanelUIPointerEnter(PointerEventData pointerEventData)
        {
            fingieButton.gameObject.SetActive(true);
        }
        
        private void UserPanelUIPointerExit(PointerEventData pointerEventData)
        {
            fingieButton.gameObject.SetActive(false);
        }

        private CancellationToken GenerateSmoothIncrementCancellationToken()
        {
            // Cancels any previous increment before handing out a new token.
            CancellationTokenSourceUtility.Release(ref _cancellationTokenSource);
            _cancellationTokenSource = new CancellationTokenSource();
            return _cancellationTokenSource.Token;
        }
    }
}
