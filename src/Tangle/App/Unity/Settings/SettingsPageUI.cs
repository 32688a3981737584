/*
 * Base for settings pages: each page supplies its own Load and ResetSettings, exposes a localized
 * title for its category, and is shown or hidden by activating its game object.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace Tangle.App.Unity.Settings
{
    public abstract class SettingsPageUI : MonoBehaviour
    {
        [SerializeField] private LocalizedString pageTitleLocalizedString;
        public abstract void Load();
        public abstract void ResetSettings();

        public LocalizedString PageTitleLocalizedString => pageTitleLocalizedString;
        
        public void ToggleVisibility(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
