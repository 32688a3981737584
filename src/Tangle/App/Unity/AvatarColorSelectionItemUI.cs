/*
 * Drives one color swatch toggle. Setup paints its three images, sets its initial state, stores
 * the selection callback and shows the object. Turning the toggle on runs that callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace Tangle.App.Unity
{
    public class AvatarColorSelectionItemUI : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;
        [SerializeField] private Image imageColor;
        [SerializeField] private Image outlineColor;
        [SerializeField] private Image checkmarkColor;

        private Action _onSelected;
        
        public void Setup(Color primaryColor, Color secondaryColor, Color checkmark, bool isSelected, Action onSelected)
        {
            // The initial state is applied silently, so marking the avatar's current color as
            // selected is not reported as a new choice.
            toggle.SetIsOnWithoutNotify(isSelected);
            toggle.onValueChanged.AddListener(OnValueChanged);
            
            imageColor.color = primaryColor;
            outlineColor.color = secondaryColor;
            checkmarkColor.color = checkmark;

            _onSelected = onSelected;
            
            gameObject.SetActive(true);
        }

        public void Teardown()
        {
            toggle.onValueChanged.RemoveListener(OnValueChanged);
        }

        private void OnValueChanged(bool isOn)
        {
            // Only a switch to on reports a choice; a toggle turning off is ignored.
            if(isOn)
                _onSelected?.Invoke();
        }
    }
}
