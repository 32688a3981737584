/*
 * One shortcut row. Load sets the description text, then places each key combination's keys in
 * order into the key container. A separator of the given type goes between combinations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;

namespace Tangle.App.Unity.Settings
{
    public class ShortcutsSettingsLineItem : MonoBehaviour
    {
        [SerializeField] private Text contentText;
        [SerializeField] private Transform keyContainer;

        [SerializeField] private ShortcutsSettingsKey shortcutKeyPrefab;
        [SerializeField] private ShortcutsSettingsKeySeparator separatorPrefab;
        
        public void Load(LocalizedString contentLocalizedString, List<InputActionExtensions.InputStringArray> inputStringArrays,
            ShortcutsSettingsKeySeparator.SeparatorType separatorType = ShortcutsSettingsKeySeparator.SeparatorType.Or)
        {
            contentText.LocalizedString = contentLocalizedString;

            for (var inputStringArrayIndex = 0; inputStringArrayIndex < inputStringArrays.Count; inputStringArrayIndex++)
            {
                var keyArray = inputStringArrays[inputStringArrayIndex].KeyArray;

                for (var keyIndexInArray = 0; keyIndexInArray < keyArray.Length; keyIndexInArray++)
                {
                    var key = Instantiate(shortcutKeyPrefab, keyContainer);
                    // Every key but the last in a combination counts as a modifier. For Ctrl,
                    // Shift, S, the first two get the modifier width and S does not. A single-key
                    // combination has no modifier.
                    var isModifierKey = !(keyIndexInArray == keyArray.Length - 1);
                    key.Load(keyArray[keyIndexInArray], isModifierKey);
                }

                // No separator follows the last combination, so two combinations get one separator
                // and a single combination gets none.
                if (inputStringArrayIndex + 1 < inputStringArrays.Count)
                {
                    var separator = Instantiate(separatorPrefab, keyContainer);
                    separator.Load(separatorType);
                }
            }
        }
    }
}
