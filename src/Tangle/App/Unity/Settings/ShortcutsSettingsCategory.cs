/*
 * Shows a shortcut page heading by handing the given localized string to its Text component.
 */
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.Localization;

namespace Tangle.App.Unity.Settings
{
    public class ShortcutsSettingsCategory : MonoBehaviour
    {
        [SerializeField] private Text categoryText;

        public void Load(LocalizedString categoryLocalizedString)
        {
            categoryText.LocalizedString = categoryLocalizedString;
        }
    }
}
