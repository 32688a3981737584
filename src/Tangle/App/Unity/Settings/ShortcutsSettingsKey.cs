/*
 * One key cap on a shortcut line: Load sets the display text after mapping a few input names to
 * other labels, and gives modifier keys a minimum width of 53.
 */
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.UI;
using Text = Tangle.Unity.UI.Text.Text;

namespace Tangle.App.Unity.Settings
{
    [RequireComponent(typeof(LayoutElement))]
    public class ShortcutsSettingsKey : MonoBehaviour
    {
        private const int ModifierKeyWidth = 53;
        
        [SerializeField] private Text keyText;
        private LayoutElement _layoutElement;
        
        private void Awake()
        {
            TryGetComponent(out _layoutElement);
        }
        
        public void Load(string inputActionKey, bool isModifierKey)
        {
            keyText.text = FormattedKey(inputActionKey);
            
            if (isModifierKey)
            {
                // Fetches the layout element here if Awake has not yet set it.
                if (!_layoutElement) TryGetComponent(out _layoutElement);;
                _layoutElement.minWidth = ModifierKeyWidth;
            }
        }

        private static string FormattedKey(string inputActionKey)
        {
            // Names not listed pass through unchanged, so "Shift" stays "Shift".
            return inputActionKey switch
            {
                "Esc" => "ESC",
                "Cancel" => "ESC",
                "Left System" => "Cmd",
                "Control" => "Ctrl",
                "/" => "?",
                "=" => "+",
                "Num Del" => "Delete",
                _ => inputActionKey
            };
        }
    }
}
