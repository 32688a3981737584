/*
 * Recolors one sprite renderer by swapping in the eyebrow palette's gradient-map material; the
 * sprite itself is left untouched.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class EyebrowColorBinding : MonoBehaviour, ICustomizationBinding<EyebrowColorData>
    {
        [SerializeField] private SpriteRenderer spriteRenderer;

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, filling the field
        /// from this GameObject.
        /// </summary>
        private void Reset()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        public void OnAvatarDataChanged(AvatarData data)
        {
            spriteRenderer.material = data.EyebrowColor.Palette.gradientMap;
        }
    }
}
