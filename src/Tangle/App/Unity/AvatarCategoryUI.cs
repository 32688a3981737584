/*
 * Shows the sub-category panels of one avatar category in a scroll view and keeps them in step
 * with a strip of sub-category group toggles. Setup stores the avatar data, callback and
 * localization that every later rebuild reuses. LoadCategory rebuilds both the strip and the
 * panels when the category changes. Picking a group toggle animates the scroll view to that
 * group's divider, while a user drag stops the animation and clears the strip's highlight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Tangle.App.Localization;
using Tangle.Avatar.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JalroLix.UI;

namespace Tangle.App.Unity  {

	/// <summary>
	/// Pairs a sub-category with one of its groups and tells the scroll view which divider to move
	/// to.
	/// </summary>
	public struct SubCategoryGroupSelection {
		public readonly SubCategoryData SubCategory;
		public readonly SubCategoryGroupOrder Group;
		public SubCategoryGroupSelection(SubCategoryData subCategory, SubCategoryGroupOrder group) {
			SubCategory = subCategory;
			Group = group;
		}
	}
    public class AvatarCategoryUI : MonoBehaviour {

		[SerializeField] private AvatarSubCategorySelectionUI subCategorySelectionUI;
		[SerializeField] private AvatarSubCategoryUI subCategorySeed;
		[SerializeField] private ScrollRect scrollRect;

		private readonly List<AvatarSubCategoryUI> _subCategoryUIs = new List<AvatarSubCategoryUI>(8);
		private AvatarData _avatarData;
		private Action<CustomizationChangedArgs> _newDataSelectedCallback;
		private ILocalizationProvider _localization;
		private Tween _scrollTween;

		public async UniTask Setup(CategoryData initialCategory, AvatarData avatarData,
			Action<CustomizationChangedArgs> newDataSelectedCallback, ILocalizationProvider localization) {
			
			subCategorySeed.gameObject.SetActive(false);

			_avatarData = avatarData;
			_newDataSelectedCallback = newDataSelectedCallback;
			_localization = localization;

			await subCategorySelectionUI.Setup(initialCategory, localization);
			await LoadSubCategories(initialCategory);

			// The handler is subscribed only after both loads finish, so a SelectionChanged raised
			// while they run is not handled here.
			subCategorySelectionUI.SelectionChanged += OnSubCategorySelectionChanged;
			
			scrollRect.gameObject.OnBeginDrag(OnBeginDragScrollRect);

		}

		public void Teardown() {
			if (subCategorySelectionUI) {
				subCategorySelectionUI.SelectionChanged -= OnSubCategorySelectionChanged;
				subCategorySelectionUI.Teardown();
			}
			
			foreach (AvatarSubCategoryUI item in _subCategoryUIs) {
				item.Teardown();
				Destroy(item);
			}

			_subCategoryUIs.Clear();

			if (scrollRect)
				scrollRect.gameObject.StopOnBeginDrag(OnBeginDragScrollRect);
		}
		
		public async UniTask LoadCategory(CategoryData currentCategory) {
			scrollRect.normalizedPosition = Vector2.zero;
			scrollRect.velocity = Vector2.zero;

			// Awaiting the tuple runs the strip rebuild and the panel rebuild together and resumes
			// once both are done.
			await (subCategorySelectionUI.LoadCategory(currentCategory), LoadSubCategories(currentCategory));

			scrollRect.velocity = Vector2.zero;
			// Velocity is cleared again so leftover inertia cannot move the view away from a
			// normalized y of 1, the top of the scroll range.
			scrollRect.normalizedPosition = new Vector2(0, 1);
		}
		
		private async UniTask LoadSubCategories(CategoryData currentCategory) {
			
			foreach (AvatarSubCategoryUI item in _subCategoryUIs) {
				item.Teardown();
				Destroy(item.gameObject);
			}

			_subCategoryUIs.Clear();

			// A category without sub-categories ends with an empty panel list.
			if (currentCategory.SubCategories == null) return;
			await currentCategory.SubCategories.Select(subCategoryData => {
				AvatarSubCategoryUI subCategory = Instantiate(subCategorySeed, subCategorySeed.transform.parent);
				_subCategoryUIs.Add(subCategory);
				// Each panel gets the avatar's current data for its own CategoryID, and the panels
				// are set up concurrently.
				return subCategory.Setup(subCategoryData, _avatarData.GetByCategoryID(subCategoryData.CategoryID), _newDataSelectedCallback, _localization);
			});
		}

		private void OnSubCategorySelectionChanged(SubCategoryGroupSelection selection) {
			if (_scrollTween != null && _scrollTween.IsActive() && _scrollTween.IsPlaying()) _scrollTween.Kill();
			scrollRect.velocity = Vector2.zero;

			// Get the UI for the current category
			var subCategoryUI = _subCategoryUIs.FirstOrDefault(ui => ui.SubCategory == selection.SubCategory);
			if (subCategoryUI == null) {
				Debug.LogError($"No UI found for {selection.SubCategory}. Cannot auto scroll.");
				return;
			}

			// Find the corresponding divider to scroll to
			if (!subCategoryUI.GroupDividers.TryGetValue(selection.Group.GroupOrderID, out GameObject divider)) {
				Debug.LogError($"No divider found for {selection.Group}. Cannot auto scroll.");
				return;
			}

			// Get the content and viewport RectTransforms
			RectTransform contentRect = scrollRect.content;
			RectTransform viewportRect = scrollRect.viewport;

			// Calculate the required position
			Vector2 worldToContent = 
				    scrollRect.transform.InverseTransformPoint(contentRect.position);

			Vector2 worldToDivider = 
				scrollRect.transform.InverseTransformPoint(divider.transform.position);
				    
			// Divider and content scroll together, so their vertical gap in the scroll rect's
			// space is the same at any scroll position and serves as the target anchored y. For
			// example, a divider 700 units below the content pivot gives 700.
			Vector2 relativePos = worldToContent - worldToDivider;

			// The target is capped at content height minus viewport height, the furthest the
			// content can scroll. With heights of 1000 and 600, the 700 above becomes 400, and the
			// move takes 0.3 seconds.
			_scrollTween = scrollRect.content.DOAnchorPosY(
				Mathf.Min(relativePos.y, contentRect.rect.height - viewportRect.rect.height), 0.3f);
		}
		
		private void OnBeginDragScrollRect(PointerEventData eventData) {
			// A drag overrides any running auto scroll. The strip's highlight is cleared because
			// the view no longer follows a chosen group.
			if (_scrollTween != null && _scrollTween.IsActive() && _scrollTween.IsPlaying()) _scrollTween.Kill();
			subCategorySelectionUI.ClearSelection();
		}
	}
}
