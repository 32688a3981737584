/*
 * Recolors one sprite renderer through the headwear palette's gradient-map material.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class HeadwearColorBinding : MonoBehaviour, ICustomizationBinding<HeadwearColorData>
    {
        [SerializeField] private SpriteRenderer spriteRenderer;

        /// <summary>
        /// Reset runs in the editor on add or reset and fills the renderer from this GameObject.
        /// </summary>
        private void Reset()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        
        public void OnAvatarDataChanged(AvatarData data)
        {
            spriteRenderer.material = data.HeadwearColor.Palette.gradientMap;
        }
    }
}
