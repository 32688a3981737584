/*
 * Builds one color swatch per skin color. All the color data is loaded before any swatch is made.
 * Each swatch is a copy of the seed item, marked as selected when its category matches the
 * avatar's current skin color. Picking it reports that skin color through the callback. The data
 * is released once every swatch exists.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Tangle.Avatar.Unity;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class SkinColorSelectionUI : ColorSelectionCategoryUI<SkinColorData[]>
    {
        public override async UniTask Setup(SkinColorData[] skinColors,
                                            AvatarCustomization avatarCustomization,
                                            Action<CustomizationChangedArgs> newDataSelectedCallback)
        {
            // Awaiting the sequence of load tasks waits for all the loads together.
            await skinColors.Select(skinColor => skinColor.LoadSafely());
            foreach (SkinColorData skinColor in skinColors)
            {
                ColorUtility.TryParseHtmlString(skinColor.SwatchColor, out Color swatchColor);
                ColorUtility.TryParseHtmlString(skinColor.SecondarySwatchColor, out Color secondarySwatchColor);
                ColorUtility.TryParseHtmlString(skinColor.CheckmarkColor, out Color checkMarkColor);

                AvatarColorSelectionItemUI swatch = Instantiate(seed, seed.transform.parent);
                swatch.Setup(swatchColor, secondarySwatchColor, checkMarkColor,
                             avatarCustomization.Data.SkinColor.CategoryID == skinColor.CategoryID,
                             () => newDataSelectedCallback?.Invoke(new CustomizationChangedArgs(skinColor)));
                _items.Add(swatch);
            }

            foreach (SkinColorData skinColorData in skinColors)
            {
                skinColorData.Release();
            }
        }
    }
}
