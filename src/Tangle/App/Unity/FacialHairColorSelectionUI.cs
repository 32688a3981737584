/*
 * Builds the facial hair color list. All entries are loaded at once, and each becomes a clone of
 * the template swatch item set up from its three parsed colors. Every entry is released
 * afterwards. An item starts selected when its CategoryID equals that of the avatar's current
 * facial hair color.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Tangle.Avatar.Unity;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class FacialHairColorSelectionUI : ColorSelectionCategoryUI<FacialHairColorData[]>
    {
        public override async UniTask Setup(
            FacialHairColorData[] hairColors,
            AvatarCustomization avatarCustomization,
            Action<CustomizationChangedArgs> newDataSelectedCallback
        )
        {
            // Awaiting the projected tasks waits for all loads together rather than one after
            // another.
            await hairColors.Select(data => data.LoadSafely());

            foreach (var colorData in hairColors)
            {
                _ = ColorUtility.TryParseHtmlString(colorData.SwatchColor, out var swatchColor);
                _ = ColorUtility.TryParseHtmlString(colorData.SecondarySwatchColor, out var secondarySwatchColor);
                _ = ColorUtility.TryParseHtmlString(colorData.CheckmarkColor, out var checkmarkColor);

                var item = Instantiate(seed, seed.transform.parent);
                // Several entries that share the current CategoryID would all start selected.
                item.Setup(
                    swatchColor,
                    secondarySwatchColor,
                    checkmarkColor,
                    avatarCustomization.Data.FacialHairColor.CategoryID == colorData.CategoryID,
                    () => { newDataSelectedCallback?.Invoke(new CustomizationChangedArgs(colorData)); }
                );

                _items.Add(item);
            }

            foreach (var data in hairColors)
            {
                data.Release();
            }
        }
    }
}
