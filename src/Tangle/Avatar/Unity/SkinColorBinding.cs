/*
 * Applies the skin palette to one sprite renderer in two independent steps: a material picked by
 * materialSource, then a tint color picked by tintSource. Either step can be set to None to keep
 * what the renderer already has. This lets one component serve base skin, mouth, blush, freckles
 * or lips layers.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class SkinColorBinding : MonoBehaviour, ICustomizationBinding<SkinColorData>
    {
        /// <summary>
        /// Gradient uses the palette's gradient map, Default restores the stored defaultMaterial,
        /// and None keeps the current material.
        /// </summary>
        public enum MaterialSource
        {
            Gradient,
            Default,
            None
        }
        
        /// <summary>
        /// Each value except None names the palette color used as the renderer's tint.
        /// </summary>
        public enum TintSource
        {
            None,
            White,
            Mouth,
            Blush,
            Freckles,
            Lips
        }

        [SerializeField] private MaterialSource materialSource = MaterialSource.Gradient;
       [SerializeField] private TintSource tintSource = TintSource.None;

        [SerializeField] private SpriteRenderer spriteRenderer;
        
        /// <summary>
        /// Hidden in the inspector but still serialized; it is only used when materialSource is
        /// Default.
        /// </summary>
        [HideInInspector, SerializeField] private Material defaultMaterial;

        private void Reset()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        
        public void OnAvatarDataChanged(AvatarData data)
        {
            var palette = data.SkinColor.Palette;
            
            // Every enum member has an arm and there is no fallback, so a value outside the enum
            // throws here.
            spriteRenderer.material = materialSource switch
            {
                MaterialSource.None => spriteRenderer.material,
                MaterialSource.Gradient => palette.gradientMap,
                MaterialSource.Default => defaultMaterial
            };
            
            // With TintSource.Lips, for example, the renderer's color becomes palette.Lips; None
            // reassigns the existing color unchanged.
            spriteRenderer.color = tintSource switch
            {
                TintSource.None => spriteRenderer.color,
                TintSource.White => palette.White,
                TintSource.Mouth => palette.Mouth,
                TintSource.Blush => palette.Blush,
                TintSource.Freckles => palette.Freckles,
                TintSource.Lips => palette.Lips
            };
        }
    }
}
