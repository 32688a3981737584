/*
 * A toggle that shows an Addressables sprite icon and, when switched on, passes its stored data to
 * a selection callback. Setup wires the listener, sets the initial state silently, fetches the
 * tooltip text and loads the icon. Teardown releases the sprite handle and removes the listener.
 * UpdateTooltipData hands out the tooltip text cached in Setup.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Tangle.App.Localization;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
    public class DataSelectionToggle : MonoBehaviour, ITooltipTarget
    {
        [SerializeField]
        Image iconImage;
        [SerializeField]
        Toggle toggle;

        AsyncOperationHandle<Sprite> _iconHandle;
        Action _selectionCallback;
        string _tooltipText;

        public async UniTask Setup<TData>(TData data, string iconAddress, ILocalizedResult tooltip, bool isOn, Action<TData> selectionCallback)
        {
            _selectionCallback = () => selectionCallback(data);
            toggle.onValueChanged.AddListener(OnToggleValueChanged);
            // Setting the initial state without notifying keeps a preselected toggle from firing
            // the callback during setup.
            toggle.SetIsOnWithoutNotify(isOn);
            
            name = data.ToString();
            gameObject.SetActive(true);

            // With no icon address, neither the tooltip nor the icon is loaded, so the handle
            // stays default and Teardown's IsValid check skips releasing it.
            if (string.IsNullOrEmpty(iconAddress))
            {
                Debug.LogWarning($"Icon Address for {data} is null. Did you mean to create a toggle for it?");
            }
            else
            {
                if (tooltip != null)
                {
                    _tooltipText = await tooltip.GetLocalizedStringAsync();
                }
                else
                {
                    _tooltipText = null;
                }
                
                try
                {
                    _iconHandle = Addressables.LoadAssetAsync<Sprite>(iconAddress);
                    var img = iconImage;
                    var sprite = await _iconHandle;
                    img.sprite = sprite;
                }
                catch (InvalidKeyException e)
                {
                    Debug.LogWarning(e.Message);
                }
            }
        }

        public void Teardown()
        {
            if (_iconHandle.IsValid()) Addressables.Release(_iconHandle);
            if (toggle)
                toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
        }

        void OnToggleValueChanged(bool isOn)
        {
            // Only switching on reports a selection; switching off does nothing.
            if (isOn)
                _selectionCallback?.Invoke();
        }

        public async UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation)
        {
            tooltipData.Text = _tooltipText;
            await UniTask.CompletedTask;
        }
    }
}
