/*
 * Loads every eyewear color entry together, builds one selectable swatch item per entry by cloning
 * a template, then releases the entries. The item whose CategoryID matches the avatar's current
 * eyewear color starts selected, and clicking an item passes that entry to the callback.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Tangle.Avatar.Unity;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class EyewearColorSelectionUI : ColorSelectionCategoryUI<EyewearColorData[]>
    {
        public override async UniTask Setup(
            EyewearColorData[] apparelColors,
            AvatarCustomization avatarCustomization,
            Action<CustomizationChangedArgs> newDataSelectedCallback
        )
        {
            await apparelColors.Select(data => data.LoadSafely());
            
            foreach (var colorData in apparelColors)
            {
                // The parse result is ignored, so a malformed string does not stop the item from
                // being built; it gets whatever color Unity writes to the out value on failure.
                _ = ColorUtility.TryParseHtmlString(colorData.SwatchColor, out var swatchColor);
                _ = ColorUtility.TryParseHtmlString(colorData.SecondarySwatchColor, out var secondarySwatchColor);
                _ = ColorUtility.TryParseHtmlString(colorData.CheckmarkColor, out var checkmarkColor);

                var item = Instantiate(seed, seed.transform.parent);
                item.Setup(
                    swatchColor,
                    secondarySwatchColor,
                    checkmarkColor,
                    avatarCustomization.Data.EyewearColor.CategoryID == colorData.CategoryID,
                    () =>
                    {
                        newDataSelectedCallback?.Invoke(new CustomizationChangedArgs(colorData));
                    }
                );
                
                _items.Add(item);
            }

            // This runs only after every item exists, and the click callbacks still hold these
            // released entries.
            foreach (var data in apparelColors)
            {
                data.Release();
            }
        }
    }
}
