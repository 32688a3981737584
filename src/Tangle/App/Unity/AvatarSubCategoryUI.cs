/*
 * Fills a sub-category panel with the customization entries of one category, split into groups by
 * GroupOrderID. Each group gets a localized divider cloned from dividerSeed and a grid cloned from
 * gridSeed, and the grid's inactive child toggle is cloned once per entry. Groups and their
 * entries are set up concurrently, and Setup finishes once every toggle has loaded. Teardown
 * releases the toggles and destroys every clone, and must run before Setup is called again, since
 * group dividers are keyed by group ID and adding a key twice throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroLix.Core.Unity;
using Cysharp.Threading.Tasks;
using Tangle.App.Localization;
using Tangle.Avatar.Unity;
using TMPro;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class AvatarSubCategoryUI : MonoBehaviour
    {
        [SerializeField]
        GameObject dividerSeed;
        [SerializeField]
        GameObject gridSeed;

        readonly List<DataSelectionToggle> _items = new List<DataSelectionToggle>(8);
        readonly Dictionary<string, GameObject> _groupDividers = new Dictionary<string, GameObject>();

        ILocalizationProvider _localization;

        public SubCategoryData SubCategory { get; private set; }

        public IReadOnlyDictionary<string, GameObject> GroupDividers => _groupDividers;

        public async UniTask Setup(SubCategoryData subCategory, CustomizationData initialData, Action<CustomizationChangedArgs> onSelected, ILocalizationProvider localization)
        {
            _localization = localization;

            // The seeds stay hidden templates; only their clones are shown.
            gridSeed.gameObject.SetActive(false);
            dividerSeed.gameObject.SetActive(false);

            SubCategory = subCategory;
            var data = CustomizationDataIndex.DefaultIndex.GetByCategoryID(subCategory.CategoryID);
            var dataGroups = data.GroupBy(c => c.GroupOrderID);
            // Awaiting the sequence of tasks starts every group at once and waits for all of them.
            await dataGroups.Select(async group =>
            {
                var groupId = group.Key;
                string groupName;
                if (subCategory.TryGetGroupOrder(groupId, out var groupOrder))
                {
                    groupName = groupOrder.GroupName;
                }
                else
                {
                    // Without a group order, the category name labels a divider above all items in the category.
                    groupName = SubCategory.CategoryName;
                }

                var divider = Instantiate(dividerSeed, dividerSeed.transform.parent);
                // A divider is recorded in GroupDividers only when it has a text to label;
                // otherwise it stays inactive but is still a child that Teardown destroys.
                if (divider.TryGetComponentInChildren<TMP_Text>(out var dividerText, true))
                {
                    dividerText.text = await _localization.GetLocalizedResult(LocalizedTableName.AvatarCustomization, groupName).GetLocalizedStringAsync();
                    divider.gameObject.SetActive(true);
                    _groupDividers.Add(groupId, divider);
                }
                else
                {
                    Debug.LogError("No text found on child on divider. The assigned dividerSeed must have a TMP_Text component in its hierarchy.");
                }

                var grid = Instantiate(gridSeed, gridSeed.transform.parent);
                if (grid.TryGetComponentInChildren<DataSelectionToggle>(out var toggleSeed, true))
                {
                    // The toggle inside the grid is itself a seed, kept hidden while its clones
                    // fill the same parent.
                    toggleSeed.gameObject.SetActive(false);
                    grid.gameObject.SetActive(true);
                    await group.Select(async data =>
                    {
                        var item = Instantiate(toggleSeed, toggleSeed.transform.parent);

                        _items.Add(item);

                        // Each toggle carries a one-entry change set and no tooltip, and it starts
                        // on when the entry's CategoryID equals that of initialData.
                        await item.Setup(
                            new CustomizationChangedArgs(new CustomizationData[] { data }),
                            data.ThumbnailAddress,
                            null,
                            data.CategoryID == initialData.CategoryID,
                            onSelected);
                    });
                }
                else
                {
                    Debug.LogError($"No toggle found on child on category group. The assigned gridSeed must have a {nameof(DataSelectionToggle)} component in its hierarchy.");
                }
            });

            // Triggers layout reflow
            gameObject.SetActive(true);
        }

        public void Teardown()
        {
            foreach (var item in _items)
            {
                // Unity's null check skips toggles already destroyed; tearing the rest down
                // releases their icon sprites and selection listeners before their objects go.
                if (item)
                    item.Teardown();
            }

            // Every child of this object except the two seeds is destroyed; the seeds are kept for
            // the next Setup.
            foreach (Transform child in transform)
            {
                if (child.gameObject == dividerSeed ||
                    child.gameObject == gridSeed)
                    continue;

                Destroy(child.gameObject);
            }

            _items.Clear();
            _groupDividers.Clear();
        }
    }
}
