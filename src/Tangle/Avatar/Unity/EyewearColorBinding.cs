/*
 * Colors one sprite renderer by giving it the eyewear palette's gradient-map material; the sprites
 * stay as other bindings set them.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class EyewearColorBinding : MonoBehaviour, ICustomizationBinding<EyewearColorData>
    {
        [SerializeField] private SpriteRenderer spriteRenderer;

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, wiring the
        /// renderer on this GameObject.
        /// </summary>
        private void Reset()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        
        public void OnAvatarDataChanged(AvatarData data)
        {
            spriteRenderer.material = data.EyewearColor.Palette.gradientMap;
        }
    }
}
