/*
 * Builds the UI hand from three Images: fill, outline and drop shadow each get the chosen sprite.
 * It also binds skin color: fill and outline take the skin palette's UI gradient-map material.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class FingiesBinding : MonoBehaviour, ICustomizationBinding<SkinColorData>, ICustomizationBinding<FingiesData>
    {
        [SerializeField] private Image fillImage;
        [SerializeField] private Image outlineImage;
        [SerializeField] private Image dropshadowImage;
        
        /// <summary>
        /// Only the fill Image is taken from this GameObject; the outline and drop-shadow Images
        /// must be assigned in the inspector.
        /// </summary>
        private void Reset()
        {
            fillImage = GetComponent<Image>();
        }

        public void OnAvatarDataChanged(AvatarData data)
        {
            var palette = data.SkinColor.Palette;

            // The drop shadow is left out, so it keeps its own material and is not recolored with
            // the skin.
            fillImage.material = palette.UiGradientMap;
            outlineImage.material = palette.UiGradientMap;

            fillImage.sprite = data.Fingies.FingiesFillSprite;
            outlineImage.sprite = data.Fingies.FingiesOutlineSprite;
            dropshadowImage.sprite = data.Fingies.FingiesDropshadowSprite;
        }
    }
}
