/*
 * Opens the context menu on a right click that releases within one pixel of where it was pressed.
 * The press stores the pointer position. The release waits for the last late-update timing of the
 * frame, then takes the input module's latest raycast hit. It gathers menu items from every active
 * provider on the hit object and its parents and passes them to ContextMenuUI. Each new
 * right-click event, press or release, cancels the token of the menu shown before.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using Zenject;
using static Tangle.Unity.ConversionExtensions;

namespace Tangle.App.UI.Unity
{
    /// <summary>
    /// This is a cross-cutting concern that will need to respond to input on any registered UI elements.
    /// Therefore, we put it in its own place.
    /// </summary>
    public class ContextMenuInput : MonoBehaviour
    {
        [SerializeField] private ContextMenuUI contextMenuUI;
        [SerializeField] private InputSystemUIInputModule inputModule;
        [SerializeField] private bool printClicks;

        private Vector2 _pressPoint;
        private CancellationTokenSource _cancellationTokenSource;

        private ITangleLogger _logger;

        [Inject]
        public void Construct(ITangleLogger logger)
        {
            _logger = logger;
        }

        private void OnEnable() => inputModule.rightClick.action.performed += OnRightClick;

        private void OnDisable() => inputModule.rightClick.action.performed -= OnRightClick;

        private async void OnRightClick(InputAction.CallbackContext ctx)
        {
            // Cancelling here closes any menu still open from the previous click, since its Show
            // was given this source's token.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            
            var pressed = ctx.ReadValueAsButton();
            if (pressed)
            {
                _pressPoint = inputModule.point.action.ReadValue<Vector2>();
                return;
            }

            // Yielding to LastPostLateUpdate lets the input module finish this frame's raycast
            // first; if a newer right-click event cancels the token, this release is dropped.
            if (await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate, _cancellationTokenSource.Token)
                    .SuppressCancellationThrow()) return;

            var result = inputModule.GetLastRaycastResult(0);
            if (!result.isValid) return;
            var releasePoint = inputModule.point.action.ReadValue<Vector2>();
            
            // A move of more than one pixel between press and release is not treated as a click.
            if (Vector2.Distance(_pressPoint, releasePoint) > 1f) return;
            
            OnClickGameObjectForContext(result.gameObject, releasePoint);
        }

        private readonly List<ContextMenuItem> _menuItems = new();
        private readonly List<IContextMenuItemProvider> _providerPool = new();

        private void OnClickGameObjectForContext(GameObject clickedGameObject, Vector2 clickPoint)
        {
            if (printClicks)
            {
                string fullSearchResult = "";
                for (Transform iter = clickedGameObject.transform; iter != null; iter = iter.parent)
                {
                    // Prepends each ancestor's name, giving a path such as /Canvas/Panel/Button.
                    fullSearchResult = fullSearchResult.Insert(0, "/" + iter.name);
                }

                print(fullSearchResult);
            }

            _providerPool.Clear();
            _menuItems.Clear();

            // Passing false leaves out inactive providers; components on the clicked object itself
            // are included.
            clickedGameObject.GetComponentsInParent<IContextMenuItemProvider>(false, _providerPool);

            foreach (var provider in _providerPool)
            {
                try
                {
                    provider.ProvideMenuItems(_menuItems, clickPoint.AsFloat2());
                }
                catch (System.Exception e)
                {
                    _logger.Error($"{provider} threw an exception when providing context menu items.\n{e}");
                }
            }

            contextMenuUI.Show(clickPoint.AsFloat2(), _menuItems, _cancellationTokenSource.Token).Forget();
        }
    }
}
