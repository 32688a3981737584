/*
 * Combines a set of palette toggles into one color editor. A caller starts an edit with a Unity
 * Color or a design color, and every toggle receives the starting value. A selection from any
 * toggle is converted back to a Color through the style and raised once per distinct choice on
 * SelectionChanged. Toggle subscriptions last from injection until destruction, while BeginEdit
 * and EndEdit bracket each edit session.
 */
using System;
using JalroLix.Core.Unity;
using JalroLix.Style;
using Tangle.UI;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
	public class EditEntityColorUI : MonoBehaviour
	{
		[SerializeField] private DesignColorPaletteToggle[] paletteToggles;
		[SerializeField] private StyleComponent styleComponent;

		public event Action<Color> SelectionChanged;

		private DesignSystemColor _colorBeforeEdit;
		private DesignSystemColor? _currentColor;
		private ITangleLogger _logger;
		
		private StyleComponent _styleComponent;

		[Inject]
		public void Construct(ITangleLogger logger)
		{
			_logger = logger;
			
			// Subscribing at injection time requires paletteToggles to be assigned already in the
			// inspector, and OnDestroy removes the same handlers.
			foreach (DesignColorPaletteToggle toggle in paletteToggles)
			{
				toggle.SelectionChanged += OnPaletteSelectionChanged;
			}
		}

		private void OnDestroy()
		{
			foreach (DesignColorPaletteToggle toggle in paletteToggles)
			{
				toggle.SelectionChanged -= OnPaletteSelectionChanged;
			}
		}
		
		public void BeginEdit(Color initialColor)
		{
			DesignSystemColor initialDesignSystemColor = DesignSystemColorUtility.GetDesignColor(initialColor, styleComponent.Style);
			BeginEdit(initialDesignSystemColor);
		}

		public void BeginEdit(DesignSystemColor initialColor)
		{
			_colorBeforeEdit = initialColor;
			// Clearing the current color to null lets the first selection of a new session
			// broadcast, even if it equals the last color picked before.
			_currentColor = null;

			foreach (DesignColorPaletteToggle toggle in paletteToggles)
			{
				toggle.BeginEdit(initialColor);
			}
		}

		public void EndEdit()
		{
			foreach (DesignColorPaletteToggle toggle in paletteToggles)
			{
				// Unity's bool conversion skips toggles that were already destroyed, for example
				// during scene teardown.
				if (toggle)
				{
					toggle.EndEdit();
				}
			}
		}

		private void OnPaletteSelectionChanged(DesignSystemColor selectedDesignSystemColor)
		{
			// Don't broadcast duplicate selections
			if (_currentColor == selectedDesignSystemColor) return;

			_currentColor = selectedDesignSystemColor;

			styleComponent.CustomFormat = selectedDesignSystemColor.ToString().ToLower();
			Color selectedColor = DesignSystemColorUtility.DesignSystemColorToColor(selectedDesignSystemColor, styleComponent.Style);
			SelectionChanged?.SafeInvoke(selectedColor, _logger.Exception);
		}

		private void ResetColor()
		{
			OnPaletteSelectionChanged(_colorBeforeEdit);
		}
	}
}
