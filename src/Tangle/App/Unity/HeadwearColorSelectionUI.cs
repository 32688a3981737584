/*
 * Fills the headwear color list. Every entry is loaded together, and each is turned into a clone
 * of the template swatch item placed under the template's parent. The entries are released after
 * the loop. Selection starts on the item matching the avatar's current headwear CategoryID.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Tangle.Avatar.Unity;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class HeadwearColorSelectionUI : ColorSelectionCategoryUI<HeadwearColorData[]>
    {
        public override async UniTask Setup(
            HeadwearColorData[] apparelColors,
            AvatarCustomization avatarCustomization,
            Action<CustomizationChangedArgs> newDataSelectedCallback
        )
        {
            await apparelColors.Select(data => data.LoadSafely());
            
            foreach (var colorData in apparelColors)
            {
                _ = ColorUtility.TryParseHtmlString(colorData.SwatchColor, out var swatchColor);
                _ = ColorUtility.TryParseHtmlString(colorData.SecondarySwatchColor, out var secondarySwatchColor);
                _ = ColorUtility.TryParseHtmlString(colorData.CheckmarkColor, out var checkmarkColor);

                // Cloning under the template's parent puts each new item next to the template, in
                // entry order.
                var item = Instantiate(seed, seed.transform.parent);
                item.Setup(
                    swatchColor,
                    secondarySwatchColor,
                    checkmarkColor,
                    avatarCustomization.Data.HeadwearColor.CategoryID == colorData.CategoryID,
                    () =>
                    {
                        // The foreach variable is new on each iteration, so each click reports its
                        // own entry.
                        newDataSelectedCallback?.Invoke(new CustomizationChangedArgs(colorData));
                    }
                );
                
                _items.Add(item);
            }

            foreach (var data in apparelColors)
            {
                data.Release();
            }
        }
    }
}
