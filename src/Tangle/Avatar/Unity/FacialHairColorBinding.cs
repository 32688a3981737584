/*
 * Colors one sprite renderer with the facial hair palette's gradient-map material, so the sprite
 * keeps its shape and only its colors change.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class FacialHairColorBinding : MonoBehaviour, ICustomizationBinding<FacialHairColorData>
    {
        [SerializeField] private SpriteRenderer spriteRenderer;

        /// <summary>
        /// Reset runs in the editor when the component is added or reset and picks up this
        /// GameObject's renderer.
        /// </summary>
        private void Reset()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        
        public void OnAvatarDataChanged(AvatarData data)
        {
            spriteRenderer.material = data.FacialHairColor.Palette.gradientMap;
        }
    }
}
