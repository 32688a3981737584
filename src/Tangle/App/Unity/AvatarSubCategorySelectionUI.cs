/*
 * Rebuilds a strip of toggles from a hidden seed, one per group of each sub-category in a
 * category, and forwards a toggle's selection as a SubCategoryGroupSelection through
 * SelectionChanged. Setup stores the localization provider that LoadCategory needs, so it must run
 * first. Each LoadCategory destroys the previous toggles before making new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Tangle.App.Localization;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Tangle.App.Unity {
    
    public class AvatarSubCategorySelectionUI : MonoBehaviour {
        public event Action<SubCategoryGroupSelection> SelectionChanged;

        [SerializeField] private DataSelectionToggle seed;

        [SerializeField] private ToggleGroup toggleGroup;
        
        private readonly List<DataSelectionToggle> _items = 
            new List<DataSelectionToggle>(8);

        private ILocalizationProvider _localization;
        
        public async UniTask Setup(CategoryData initialCategory, ILocalizationProvider localization) {

            seed.gameObject.SetActive(false);

            _localization = localization;

            await LoadCategory(initialCategory);
        }

        public void Teardown() {

            foreach (var item in _items) {
                if (item) {
                    item.Teardown();
                    Object.Destroy(item.gameObject);
                }
            }
            
            _items.Clear();
        }

        public async UniTask LoadCategory(CategoryData currentCategory) {
            
            // The strip stays hidden while it is rebuilt and is shown again only after every
            // toggle is set up. On the early return below it stays hidden.
            gameObject.SetActive(false);
            
            foreach (var item in _items) {
                if (item) item.Teardown();
                Destroy(item.gameObject);
            }

            _items.Clear();

            // Don't do anything if we don't have enough categories and groups to select a default
            var subCategories = currentCategory.SubCategories;
            // An empty array, or a single sub-category whose group list has at most one entry,
            // returns here and leaves no toggles.
            if (subCategories == null 
                || (subCategories.Length <= 1 
                && subCategories.All(sc => sc.CategoryGroupOrder != null && sc.CategoryGroupOrder.Length <= 1)))
                return;
            
            // The first group of the first sub-category is the only toggle created switched on.
            SubCategoryGroupOrder firstGroup = subCategories[0].CategoryGroupOrder[0];
            
            await subCategories.Select(subCategory => {
                
                return UniTask.Create(async () => {

                    foreach (SubCategoryGroupOrder group in subCategory.CategoryGroupOrder) {

                        DataSelectionToggle newItem = Instantiate(seed, seed.transform.parent);
                        _items.Add(newItem);

                        string iconAddress = group.IconAddress;
                        
                        // The icon falls back from group to sub-category to category. A group with
                        // a blank address inside a sub-category that has one uses the
                        // sub-category's icon.
                        if (string.IsNullOrWhiteSpace(iconAddress))
                            iconAddress = subCategory.IconAddress;

                        if (string.IsNullOrWhiteSpace(iconAddress))
                            iconAddress = currentCategory.IconAddress;

                        string groupId = group.GroupOrderID;

                        // The group is looked up again by its ID to get the name for the tooltip.
                        // If it is not found, the sub-category name is used.
                        string groupName = subCategory.TryGetGroupOrder(groupId, out SubCategoryGroupOrder groupOrder) ? groupOrder.GroupName : subCategory.CategoryName;
                        var tooltip = _localization.GetLocalizedResult(LocalizedTableName.AvatarCustomization, groupName);
                        
                        SubCategoryGroupSelection data = new SubCategoryGroupSelection(subCategory, group);
                        // The event's delegate is read at this moment, so handlers subscribed
                        // after this call are not invoked by these toggles.
                        await newItem.Setup(data, iconAddress, tooltip, ReferenceEquals(firstGroup, group), SelectionChanged);
                    }

                });
            });
            gameObject.SetActive(true);
        }

        public void ClearSelection() {
            foreach (var toggle in toggleGroup.ActiveToggles())
                toggle.SetIsOnWithoutNotify(false);
        }
    }
}
