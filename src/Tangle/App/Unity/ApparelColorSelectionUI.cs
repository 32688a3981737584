/*
 * Builds one color swatch toggle per apparel color entry. All entries are loaded at once first.
 * Each swatch is cloned from the seed and given the parsed colors, and the loaded data is released
 * once every swatch exists. Picking a swatch reports the apparel color together with the headwear
 * and eyewear colors that share its CategoryID.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Tangle.Avatar.Unity;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class ApparelColorSelectionUI : ColorSelectionCategoryUI<ApparelColorData[]>
    {
        public override async UniTask Setup(ApparelColorData[] apparelColors, AvatarCustomization avatarCustomization, Action<CustomizationChangedArgs> newDataSelectedCallback)
        {
            await apparelColors.Select(data => data.LoadSafely());
            
            // Looks up headwear and eyewear colors by the chosen CategoryID in the default index,
            // so a single pick changes all three; FirstOrDefault leaves an entry null when nothing
            // matches.
            CustomizationChangedArgs CreateChangedArgs(ApparelColorData colorData)
            {
                var headwear = CustomizationDataIndex.DefaultIndex.HeadwearColor.FirstOrDefault(h => h.CategoryID == colorData.CategoryID);
                var eyewear = CustomizationDataIndex.DefaultIndex.EyewearColor.FirstOrDefault(h => h.CategoryID == colorData.CategoryID);
                return new CustomizationChangedArgs(new CustomizationData[]
                {
                    colorData,
                    headwear,
                    eyewear
                });
            }

            foreach (var colorData in apparelColors)
            {
                ColorUtility.TryParseHtmlString(colorData.SwatchColor, out var colorSwatch);
                ColorUtility.TryParseHtmlString(colorData.SecondarySwatchColor, out var colorSwatchSecondary);
                ColorUtility.TryParseHtmlString(colorData.CheckmarkColor, out var colorCheckmark);

                var item = Instantiate(seed, seed.transform.parent);
                // The swatch starts selected when the avatar's current apparel color has the same
                // CategoryID.
                item.Setup(colorSwatch, colorSwatchSecondary,  colorCheckmark, avatarCustomization.Data.ApparelColor.CategoryID == colorData.CategoryID, () =>
                {
                    var newData = CreateChangedArgs(colorData);
                    newDataSelectedCallback?.Invoke(newData);
                });
                _items.Add(item);
            }
            
            foreach (var colorData in apparelColors)
            {
                colorData.Release();
            }
        }
    }
}
