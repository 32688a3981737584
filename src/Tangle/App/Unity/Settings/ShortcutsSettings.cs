/*
 * Builds the shortcuts page at Load from serialized sections. Each section adds a category
 * heading, then one line item per input action listing that action's key combinations. A spacer
 * goes between sections but not after the last one, and the layout is rebuilt once every item is
 * added. The page has nothing to reset.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Tangle.App.Unity.Settings
{
    [System.Serializable]
    public class ShortcutSection
    {
        public LocalizedString categoryLocalizedString;
        public ShortcutSectionContent[] sectionContent;
    }

    [System.Serializable]
    public class ShortcutSectionContent
    {
        public LocalizedString contentLocalizedString;
        public InputActionReference inputAction;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ShortcutsSettings : SettingsPageUI
    {
        [Space]
        [SerializeField] private ShortcutsSettingsCategory shortcutCategoryPrefab;
        [SerializeField] private ShortcutsSettingsLineItem shortcutSettingsLineItem;
        [SerializeField] private GameObject shortcutCategorySpacer;

        [Space]
        [SerializeField] private ShortcutSection[] shortcutSections;

        public override void Load()
        {
            for (var sectionIndex = 0; sectionIndex < shortcutSections.Length; sectionIndex++)
            {
                var section = shortcutSections[sectionIndex];
                var category = Instantiate(shortcutCategoryPrefab, transform);
                category.Load(section.categoryLocalizedString);

                foreach (var sectionContent in section.sectionContent)
                {
                    // Combinations are separated by "or" unless changed below.
                    var inputStringList = sectionContent.inputAction.action.GetInputStringList();
                    var separatorType = ShortcutsSettingsKeySeparator.SeparatorType.Or;

                    // The action with this exact name shows a fixed 0 to 9 range instead of its
                    // bindings, with "to" between the two keys.
                    if (sectionContent.inputAction.action.name == "Raise Fingies")
                    {
                        inputStringList = new[]
                        {
                            new InputActionExtensions.InputStringArray(new[] { "0" }),
                            new InputActionExtensions.InputStringArray(new[] { "9" })
                        }.ToList();

                        separatorType = ShortcutsSettingsKeySeparator.SeparatorType.To;
                    }

                    var lineItem = Instantiate(shortcutSettingsLineItem, transform);
                    lineItem.Load(sectionContent.contentLocalizedString, inputStringList, separatorType);
                }

                // Places spacers between sections only: with three sections, spacers follow
                // indices 0 and 1.
                if (sectionIndex + 1 < shortcutSections.Length)
                    Instantiate(shortcutCategorySpacer, transform);
            }

            // Forces layout immediately, after all children have been instantiated.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }

        public override void ResetSettings()
        {
            
        }
    }
}
