/*
 * Builds a row of category toggles by cloning a hidden seed once per category, lets callers step
 * the selection to a neighbouring toggle, and reports each chosen category through
 * CategorySelectionChanged. Setup must run before the step methods, since they expect a toggle in
 * the group to already be on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Tangle.App.Localization;
using UnityEngine;
using UnityEngine.UI;
using JalroLix.Core.Unity;

namespace Tangle.App.Unity  {
	public class AvatarCategorySelectionUI : MonoBehaviour {
		public event Action<CategoryData> CategorySelectionChanged;
		public CategoryData CategorySelection {get; private set;}

		[SerializeField] private ToggleGroup toggleGroup;
		[SerializeField] private DataSelectionToggle seed;
		/// <summary>
		/// Holds the clones in creation order. Each clone is added before its lambda first awaits,
		/// so the list follows the order of Categories.
		/// </summary>
		private readonly List<DataSelectionToggle> _categoryToggles = new List<DataSelectionToggle>(8);

		public async UniTask Setup(CategoryDataIndex categoryDataIndex, ILocalizationProvider localizationProvider) {
			seed.gameObject.SetActive(false);

            await categoryDataIndex.Categories.Select(async categoryData => {

				DataSelectionToggle categoryToggle = 
					Instantiate(seed, seed.transform.parent);	
				_categoryToggles.Add(categoryToggle);

				var tooltip = localizationProvider.GetLocalizedResult(LocalizedTableName.AvatarCustomization, categoryData.CategoryName);

				await categoryToggle.Setup(categoryData, categoryData.IconAddress, tooltip, false, OnCategoryToggleChanged);

			});
			// Waits one frame before a toggle is turned on. The token cancels the wait if this
			// object is destroyed in the meantime.
			await UniTask.NextFrame(cancellationToken: this.GetCancellationTokenOnDestroy());
			// The first clone in hierarchy order is chosen, never the seed; its toggle is found
			// while the screen is still hidden, as it is set up before it is shown.
			var categoryToggle = _categoryToggles.Count > 0 ? _categoryToggles[0].GetComponentInChildren<Toggle>(true) : null;
			if (categoryToggle) categoryToggle.isOn = true;
		}

		public void Teardown() {
			foreach (var categoryToggle in _categoryToggles) {
				if (categoryToggle) categoryToggle.Teardown();
			}
		}

		public void SelectNextCategory() {

			// Expects one toggle in the group to be on. When the neighbour lookup finds nothing,
			// the selection is left unchanged.
			Toggle currentToggle = toggleGroup.GetFirstActiveToggle();
			Toggle nextToggle = currentToggle.transform.GetComponentOnNextSibling<Toggle>(false);
			if (nextToggle)
				nextToggle.isOn = true;

		}

		public void SelectPreviousCategory() {

			Toggle currentToggle = toggleGroup.GetFirstActiveToggle();
			Toggle nextToggle = currentToggle.transform.GetComponentOnPreviousSibling<Toggle>(false);
			if (nextToggle)
				nextToggle.isOn = true;

		}

		private void OnCategoryToggleChanged(CategoryData categoryData) {
			// The property is set before the event fires, so handlers that read CategorySelection
			// see the new value.
			CategorySelection = categoryData;
			CategorySelectionChanged?.Invoke(categoryData);
		}
		
	}
}
