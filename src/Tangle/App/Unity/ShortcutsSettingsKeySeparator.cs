/*
 * Shows a localized separator word between shortcut keys, either an "or" or a "to" string, as
 * chosen by the caller through Load.
 */
using System;
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.Localization;

namespace Tangle.App.Unity
{
    public class ShortcutsSettingsKeySeparator : MonoBehaviour
    {
        public enum SeparatorType
        {
            Or,
            To
        }

        [SerializeField]
        private Text separatorText;

        [SerializeField]
        private LocalizedString orSeparator;

        [SerializeField]
        private LocalizedString toSeparator;

        /// <summary>
        /// Reads the localized string at call time, and any value outside the enum throws
        /// ArgumentException.
        /// </summary>
        public void Load(SeparatorType separatorType)
        {
            separatorText.text = separatorType switch
            {
                SeparatorType.Or => orSeparator.GetLocalizedString(),
                SeparatorType.To => toSeparator.GetLocalizedString(),
                _ => throw new ArgumentException("Unrecognized SeparatorType")
            };
        }
    }
}
