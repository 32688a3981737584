/*
 * Builds the hair color list like the other color categories, but a click on a hair color also
 * carries the facial hair and eyebrow colors of the same category. Entries are loaded together and
 * turned into cloned swatch items with their parsed colors. An item is marked selected when its
 * CategoryID matches the avatar's current hair color, and the entries are released once all items
 * exist.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Tangle.Avatar.Unity;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class HairColorSelectionUI : ColorSelectionCategoryUI<HairColorData[]>
    {
        public override async UniTask Setup(
            HairColorData[] hairColors,
            AvatarCustomization avatarCustomization,
            Action<CustomizationChangedArgs> newDataSelectedCallback
        )
        {
            await hairColors.Select(data => data.LoadSafely());

            foreach (var colorData in hairColors)
            {
                _ = ColorUtility.TryParseHtmlString(colorData.SwatchColor, out var swatchColor);
                _ = ColorUtility.TryParseHtmlString(colorData.SecondarySwatchColor, out var secondarySwatchColor);
                _ = ColorUtility.TryParseHtmlString(colorData.CheckmarkColor, out var checkmarkColor);

                var item = Instantiate(seed, seed.transform.parent);
                item.Setup(
                    swatchColor,
                    secondarySwatchColor,
                    checkmarkColor,
                    avatarCustomization.Data.HairColor.CategoryID == colorData.CategoryID,
                    ApplyColor
                );

                _items.Add(item);

                // This runs at click time, not during setup, so the lookups read the default index
                // as it is at that moment.
                void ApplyColor()
                {
                    // FirstOrDefault yields the type's default, null for a reference type, when no
                    // facial hair color shares this category, and the eyebrow lookup behaves the
                    // same way.
                    var facialHairColor = CustomizationDataIndex.DefaultIndex.FacialHairColor.FirstOrDefault(
                        d => d.CategoryID == colorData.CategoryID);

                    var eyebrowColor = CustomizationDataIndex.DefaultIndex.EyebrowColor.FirstOrDefault(
                        d => d.CategoryID == colorData.CategoryID);

                    var changedArgs = new CustomizationChangedArgs(
                        colorData,
                        facialHairColor,
                        eyebrowColor
                    );

                    newDataSelectedCallback?.Invoke(changedArgs);
                }
            }

            foreach (var data in hairColors)
            {
                data.Release();
            }
        }
    }
}
