/*
 * Gives one sprite renderer the hair palette's gradient-map material, so hair color changes
 * without swapping sprites.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class HairColorBinding : MonoBehaviour, ICustomizationBinding<HairColorData>
    {
        [SerializeField] private SpriteRenderer spriteRenderer;

        /// <summary>
        /// Reset runs in the editor on add or reset and fills the field from this GameObject.
        /// </summary>
        private void Reset()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        
        public void OnAvatarDataChanged(AvatarData data)
        {
            spriteRenderer.material = data.HairColor.Palette.gradientMap;
        }
    }
}
