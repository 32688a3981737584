/*
 * Fills the eye color palette. All eye color entries are loaded first. Each entry becomes a cloned
 * swatch with colors parsed from its hex strings. The swatch whose category ID equals the avatar's
 * current eye color starts selected, and picking a swatch later sends that entry through the
 * callback. The entries are released after the loop.
 */
using System;
using Cysharp.Threading.Tasks;
using Tangle.Avatar.Unity;
using UnityEngine;
namespace Tangle.App.Unity
{
    public class EyeColorSelectionUI : ColorSelectionCategoryUI<EyeColorData[]>
    {
        public override async UniTask Setup(EyeColorData[] eyeColors,
            AvatarCustomization avatarCustomization,
            Action<CustomizationChangedArgs> newDataSelectedCallback)
        {
            Action<CustomizationChangedArgs> callback = newDataSelectedCallback;
            // All loads are awaited together, so the swatch colors are parsed only after every
            // entry is available.
            await eyeColors.Select(data => data.LoadSafely()); // We need all these loaded before initializing the UI
            
            foreach (var eyeColor in eyeColors)
            {
                ColorUtility.TryParseHtmlString(eyeColor.SwatchColor, out var color);
                ColorUtility.TryParseHtmlString(eyeColor.SecondarySwatchColor, out var secondaryColor);
                ColorUtility.TryParseHtmlString(eyeColor.CheckmarkColor, out var checkMarkColor);
                
                // Clones are placed under the template's parent, so they sit in the same layout as
                // the template.
                var item = Instantiate(seed, seed.transform.parent);
                // Selection is decided by comparing category IDs. If no entry matches, every
                // swatch starts off.
                item.Setup(
                    color,
                    secondaryColor,
                    checkMarkColor,
                    avatarCustomization.Data.EyeColor.CategoryID == eyeColor.CategoryID,
                    () => callback?.Invoke(new CustomizationChangedArgs(eyeColor))
                );
                _items.Add(item);
            }

            foreach (var data in eyeColors)
            {
                // Release happens only after every swatch has been built from the loaded entries.
                data.Release();
            }
        }
    }
}
