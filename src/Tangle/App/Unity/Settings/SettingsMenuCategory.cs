/*
 * Category toggle for the settings menu. Load finds a LayoutElement and a Text among its children,
 * sets the localized title, joins the given toggle group and may cap the preferred width. If
 * either child component is missing, it logs a warning and stops before the title is set or the
 * group is joined.
 */
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Zenject;
using Text = Tangle.Unity.UI.Text.Text;

namespace Tangle.App.Unity.Settings
{
    public class SettingsMenuCategory : Toggle
    {
        private LayoutElement _categoryLayoutElement;
        private Text _categoryTitle;
        
        private const int MaxCategoryTitleWidth = 140;

        public string Name => _categoryTitle.text;
        
        private ITangleLogger _logger;
        
        [Inject]
        public void Construct(ITangleLogger logger)
        {
            _logger = logger;
        }
        
        public void Load(LocalizedString categoryLocalizedString, ToggleGroup toggleGroup)
        {
            if (GetComponentInChildren<LayoutElement>()) _categoryLayoutElement = GetComponentInChildren<LayoutElement>();
            else
            {
                _logger.Warning($"Can't find LayoutElement in children of {name}");
                return;
            }

            if (GetComponentInChildren<Text>()) _categoryTitle = GetComponentInChildren<Text>();
            else
            {
                _logger.Warning($"Can't find Text component in children of {name}");
                return;
            }

            _categoryTitle.text = categoryLocalizedString.GetLocalizedString();
            group = toggleGroup;

            // Tests the title rect's height, read right after the text is set, to decide whether
            // to cap the preferred width at 140.
            if (_categoryTitle.rectTransform.rect.size.y > MaxCategoryTitleWidth)
            {
                _categoryLayoutElement.preferredWidth = MaxCategoryTitleWidth;
            }
        }
    }
}
