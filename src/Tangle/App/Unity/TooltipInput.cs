/*
 * Drives tooltips from UI hover. Every LateUpdate it reads the input module's last raycast for
 * pointer 0. When the hovered object changes, it looks for an ITooltipTarget on that object. If
 * one is found, it starts an async task with a fresh cancellation token, which lets the target
 * fill the single shared TooltipData, waits the requested rest time and shows the UI. While
 * something stays hovered, the tooltip is repositioned each frame according to the data's movement
 * type. Leaving UI, switching target or disabling the component releases the token and hides the
 * tooltip.
 */
using System;
using System.Threading;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using JalroLix.Core.Unity;
using Tangle.Unity;

namespace Tangle.App.Unity
{
    public class TooltipInput : MonoBehaviour
    {
        [SerializeField] private TooltipUI tooltipUI;
        [SerializeField] private InputSystemUIInputModule inputModule;
        
        private GameObject _lastHoveredGameObject;

        private ITooltipTarget _lastTooltipTarget;
        /// <summary>
        /// A single instance is created in Awake, handed to tooltipUI and reused for every target,
        /// so targets write into it rather than replacing it.
        /// </summary>
        private TooltipData _tooltipData;
        private Vector2 _prevTooltipPosition;
        /// <summary>
        /// The raycast taken when a target's tooltip began. It serves as the anchor for the default
        /// movement type.
        /// </summary>
        private RaycastResult _startingTooltipRaycastResult;
        
        private CancellationTokenSource _targetChangedCancellationTokenSource;
        
        private void Awake()
        {
            _tooltipData = new TooltipData();
            tooltipUI.SetContent(_tooltipData);
        }

        private void OnDisable()
        {
            CancelCurrentTooltip();
        }

        private void LateUpdate()
        {
            var raycastResult = inputModule.GetLastRaycastResult(0);
            if (!raycastResult.isValid)
            {
                _lastHoveredGameObject = null;
                // Cancelling only hides the UI; the data keeps its last text until a later hover
                // without a target clears it.
                CancelCurrentTooltip();
            }
            else
            {
                var hoveredGameObject = raycastResult.gameObject;
                if (_lastHoveredGameObject != hoveredGameObject)
                {
                    OnHoverNewGameObject(hoveredGameObject);
                }
                
                // The position is skipped on the first frame after the pointer comes from empty
                // space, because _lastHoveredGameObject is only updated below.
                if (_lastHoveredGameObject != null && tooltipUI.isActiveAndEnabled)
                {
                    _prevTooltipPosition = GetTooltipPosition(_tooltipData, _prevTooltipPosition);
                    tooltipUI.SetPosition(_prevTooltipPosition.AsFloat2());
                }
                
                _lastHoveredGameObject = hoveredGameObject;
            }
        }

        private void OnHoverNewGameObject(GameObject newlyHoveredGameObject)
        {
            // If no ITooltipTarget is found through TryGetComponentInParent, any running tooltip
            // is stopped and its data cleared.
            if (newlyHoveredGameObject == null || !newlyHoveredGameObject.TryGetComponentInParent(out ITooltipTarget tooltipTarget))
            {
                CancelCurrentTooltip();
                _tooltipData.Clear();
                tooltipUI.Hide();
            }
            else
            {
                // Moving between child objects of the same target keeps the running tooltip
                // instead of restarting it.
                if (ReferenceEquals(tooltipTarget, _lastTooltipTarget))
                    return;

                // A disabled target is ignored without cancelling, so whatever tooltip was running
                // continues.
                if (tooltipTarget is MonoBehaviour mb && !mb.enabled)
                    return;

                CancelCurrentTooltip();
                _lastTooltipTarget = tooltipTarget;

                _targetChangedCancellationTokenSource = new CancellationTokenSource();
                // Each target gets its own token source, so the earlier target's loop stops when
                // CancelCurrentTooltip releases the previous one.
                OnHoverTooltipTarget(tooltipTarget, _targetChangedCancellationTokenSource.Token).Forget();
            }
        }

        private async UniTaskVoid OnHoverTooltipTarget(ITooltipTarget tooltipTarget, CancellationToken cancellationToken)
        {
            _startingTooltipRaycastResult = inputModule.GetLastRaycastResult(0);
            // Not awaited: the target runs synchronously up to its first await. Values it sets
            // before then, such as RestTime, are already visible on the next line.
            tooltipTarget.UpdateTooltipData(_tooltipData, cancellationToken);

            if (_tooltipData.RestTime > 0.0f)
            {
                float currentRestTime = 0.0f;
                // Example: a RestTime of 0.5 at 60 frames per second waits about 30 frames.
                // Cancellation during the wait stops the task before Show.
                while (currentRestTime < _tooltipData.RestTime)
                {
                    await UniTask.NextFrame(cancellationToken);
                    currentRestTime += Time.deltaTime;
                }
            }
            
            tooltipUI.Show();
        }

        private Vector2 GetTooltipPosition(TooltipData tooltipData, Vector2 startScreenPosition)
        {
            if (tooltipData == null) 
                return startScreenPosition;
            
            var raycastResult = inputModule.GetLastRaycastResult(0);
            if (!raycastResult.isValid)
                return startScreenPosition;
            
            switch (tooltipData.Movement)
            {
                case TooltipData.MovementType.DirectMovement:
                    var mousePosition = UnityEngine.Input.mousePosition;
                    // DirectMovement follows the mouse whenever it has moved more than 0.001
                    // pixels from the last tooltip position.
                    if (Vector2.Distance(startScreenPosition, mousePosition) > 0.001f)
                    {
                        return mousePosition;
                    }
                    break;
                default:
                    // Otherwise the tooltip snaps to the position where hovering started once the
                    // pointer drifts more than 1 pixel. Example: a start of (100,200) with the
                    // pointer at (105,200) returns (100,200).
                    if (Vector2.Distance(_startingTooltipRaycastResult.screenPosition, raycastResult.screenPosition) > 1.0f)
                        return _startingTooltipRaycastResult.screenPosition;
                    break;
            }
            
            return startScreenPosition;
        }

        private void CancelCurrentTooltip()
        {
            CancellationTokenSourceUtility.Release(ref _targetChangedCancellationTokenSource);
            _lastTooltipTarget = null;
            // Uses Unity's null check, so it is skipped if tooltipUI has already been destroyed,
            // for instance during OnDisable at teardown.
            if(tooltipUI) tooltipUI.Hide();
        }
    }
}
