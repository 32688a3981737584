/*
 * Fills the background palette. Every background color entry is loaded first. Each entry then
 * becomes a cloned swatch whose three colors are parsed from its hex strings. A swatch starts
 * selected when its category ID matches the avatar's current background, and choosing it reports
 * that entry through the callback. The entries are released once all swatches are built.
 */
using System;
using Cysharp.Threading.Tasks;
using Tangle.Avatar.Unity;
using UnityEngine;
namespace Tangle.App.Unity
{
    public class BackgroundColorSelectionUI : ColorSelectionCategoryUI<BackgroundColorData[]>
    {
        public override async UniTask Setup(BackgroundColorData[] backgroundColors,
            AvatarCustomization avatarCustomization,
            Action<CustomizationChangedArgs> newDataSelectedCallback)
        {
            Action<CustomizationChangedArgs> callback = newDataSelectedCallback;
            // All loads are awaited as one set, so no swatch reads its colors before every entry
            // has finished loading.
            await backgroundColors.Select(data => data.LoadSafely()); // We need all these loaded before initializing the UI
            
            foreach (var colorData in backgroundColors)
            {
                ColorUtility.TryParseHtmlString(colorData.SwatchColor, out var color);
                ColorUtility.TryParseHtmlString(colorData.SecondarySwatchColor, out var secondaryColor);
                ColorUtility.TryParseHtmlString(colorData.CheckmarkColor, out var checkMarkColor);
                
                var item = Instantiate(seed, seed.transform.parent);
                item.Setup(
                    color,
                    secondaryColor,
                    checkMarkColor,
                    avatarCustomization.Data.BgColor.CategoryID == colorData.CategoryID,
                    () => callback?.Invoke(new CustomizationChangedArgs(colorData))
                );
                _items.Add(item);
            }

            foreach (var data in backgroundColors)
            {
                // Release waits until every swatch has taken its parsed colors from the loaded
                // entries.
                data.Release();
            }
        }
    }
}
