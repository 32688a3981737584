/*
 * Shows a context menu of pooled rows at a screen position and waits for a single choice. Show
 * cancels any menu it is already showing and takes one row per item from the pool. It waits until
 * any row is clicked or either token is cancelled, then cancels the other rows' waits and hides.
 * Rows are clones of an inactive seed under the same parent. They are appended in item order while
 * in use and moved back beside the seed when released.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Pool;
using Tangle.Unity;
using static Tangle.Unity.ConversionExtensions;

namespace Tangle.App.UI.Unity
{
    public class ContextMenuUI : MonoBehaviour, IContextMenu
    {
        [SerializeField] private RectTransform menuContainer;
        [SerializeField] private CanvasGroup menuCanvasGroup;
        [SerializeField] private ContextMenuItemUI menuItemUISeed;

        private IObjectPool<ContextMenuItemUI> _menuItemUIPool;
        private CancellationTokenSource _internalCancellationSource;

        private void Awake()
        {
            // The seed stays inactive, so Hide's child search, which skips inactive objects, never
            // releases it.
            menuItemUISeed.Release();
            ToggleMenuVisibility(false);
        }

        public async UniTask Show(Float2 position, IEnumerable<ContextMenuItem> items, CancellationToken cancellationToken)
        {
            _internalCancellationSource?.Cancel();
            _internalCancellationSource = new CancellationTokenSource();
            // Linked so that either the caller's token or a later Show ends this menu's waits.
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken,
                _internalCancellationSource.Token);
            try
            {
                menuContainer.position = position.AsVector3();
                
                InitializeMenuItemPool(ref _menuItemUIPool);
                
                var itemSelectTasks = ListPool<UniTask>.Get();
                
                foreach (var item in items)
                {
                    var menuItemUI = _menuItemUIPool.Get();
                    var selectTask = menuItemUI.OnSelect(item, linkedTokenSource.Token);
                    itemSelectTasks.Add(selectTask);
                }

                ToggleMenuVisibility(true);
                if (itemSelectTasks.Count > 0)
                    await UniTask.WhenAny(itemSelectTasks).SuppressCancellationThrow();

                // Cancels the rows not chosen so their OnSelect tasks stop waiting and never run
                // their actions.
                _internalCancellationSource.Cancel();
                ListPool<UniTask>.Release(itemSelectTasks);
                Hide();
            }
            finally
            {
                linkedTokenSource?.Dispose();
            }
        }

        public void Hide()
        {
            // Every active row under the seed's parent goes back to the pool.
            using var listScope = ListPool<ContextMenuItemUI>.Get(out var itemUIs);
            menuItemUISeed.transform.parent.GetComponentsInChildren(itemUIs);
            
            foreach (var itemUI in itemUIs)
                _menuItemUIPool.Release(itemUI);

            ToggleMenuVisibility(false);
        }

        private void InitializeMenuItemPool(ref IObjectPool<ContextMenuItemUI> pool)
        {
            pool ??= new ObjectPool<ContextMenuItemUI>(CreateMenuItem, GetMenuItem, ReleaseMenuItem);
        }

        private ContextMenuItemUI CreateMenuItem()
        {
            var item = Instantiate(menuItemUISeed, menuItemUISeed.transform.parent);
            return item;
        }

        private void GetMenuItem(ContextMenuItemUI pooledItemUI)
        {
            pooledItemUI.Get();
            pooledItemUI.transform.SetAsLastSibling();
        }
        
        private void ReleaseMenuItem(ContextMenuItemUI pooledItemUI)
        {
            pooledItemUI.Release();
            var seedSiblingIndex = menuItemUISeed.transform.GetSiblingIndex();
            pooledItemUI.transform.SetSiblingIndex(seedSiblingIndex);
        }

        private void ToggleMenuVisibility(bool isVisible)
        {
            // Visibility is changed through alpha alone.
            menuCanvasGroup.alpha = isVisible ? 1 : 0;
        }
    }
}
