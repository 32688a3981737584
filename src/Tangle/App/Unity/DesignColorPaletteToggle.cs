/*
 * Acts as one colour swatch in a palette. BeginEdit shows whether the swatch matches the current
 * colour and starts listening, EndEdit stops listening, and turning the toggle on raises
 * SelectionChanged with this swatch's colour.
 */
using System;
using JalroLix.Core.Unity;
using Tangle.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    public class DesignColorPaletteToggle : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;
        [SerializeField] private GameObject selectedHighlight;
        [SerializeField] private DesignSystemColor designSystemColor;

        private ITangleLogger _logger;

        public event Action<DesignSystemColor> SelectionChanged;

        [Inject]
        public void Construct(ITangleLogger logger)
        {
            _logger = logger;
        }

        public void BeginEdit(DesignSystemColor initialColor)
        {
            // Set before the listener is added, so showing the initial state does not raise
            // SelectionChanged.
            toggle.isOn = designSystemColor == initialColor;
            selectedHighlight.SetActive(toggle.isOn);

            toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }

        public void EndEdit()
        {
            if (toggle) toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
        }

        private void OnToggleValueChanged(bool isOn)
        {
            selectedHighlight.SetActive(isOn);
            
            // Only turning on notifies. A swatch being turned off just hides its highlight.
            if (isOn)
            {
                SelectionChanged?.SafeInvoke(designSystemColor, _logger.Exception);
            }
        }
    }
}
