/*
 * Fills the eyebrow color palette from the entries passed in as hairColors. All entries are loaded
 * before any swatch is made. Each entry is cloned from the template, colored from its hex strings,
 * and pre-selected when its category ID equals the avatar's eyebrow color. The entries are
 * released once the loop ends.
 */
using System;
using Cysharp.Threading.Tasks;
using Tangle.Avatar.Unity;
using UnityEngine;
namespace Tangle.App.Unity
{
    public class EyebrowColorSelectionUI : ColorSelectionCategoryUI<EyebrowColorData[]>
    {
        public override async UniTask Setup(EyebrowColorData[] hairColors,
            AvatarCustomization avatarCustomization,
            Action<CustomizationChangedArgs> newDataSelectedCallback)
        {
            Action<CustomizationChangedArgs> callback = newDataSelectedCallback;
            // The whole set of loads is awaited, so every entry is loaded before any of its color
            // strings are read.
            await hairColors.Select(data => data.LoadSafely()); // We need all these loaded before initializing the UI
            
            foreach (var colorData in hairColors)
            {
                ColorUtility.TryParseHtmlString(colorData.SwatchColor, out var color);
                ColorUtility.TryParseHtmlString(colorData.SecondarySwatchColor, out var secondaryColor);
                ColorUtility.TryParseHtmlString(colorData.CheckmarkColor, out var checkMarkColor);
                
                var item = Instantiate(seed, seed.transform.parent);
                // The swatch is compared against the avatar's eyebrow color, not its hair color,
                // despite the parameter name. Its callback reports this iteration's entry.
                item.Setup(
                    color,
                    secondaryColor,
                    checkMarkColor,
                    avatarCustomization.Data.EyebrowColor.CategoryID == colorData.CategoryID,
                    () => callback?.Invoke(new CustomizationChangedArgs(colorData))
                );
                _items.Add(item);
            }

            foreach (var data in hairColors)
            {
                // Each entry is released only after all swatches have been created from the loaded
                // data.
                data.Release();
            }
        }
    }
}
