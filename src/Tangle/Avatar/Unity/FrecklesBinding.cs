/*
 * Shows the freckles sprite on whichever of two renderers matches its blend mode and clears the
 * other. Additive, for example, puts the sprite on the additive renderer and sets the multiply one
 * to null.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class FrecklesBinding : MonoBehaviour, ICustomizationBinding<FrecklesData>
    {
        [SerializeField] private SpriteRenderer additiveFreckles;
        [SerializeField] private SpriteRenderer multiplyFreckles;

        public void OnAvatarDataChanged(AvatarData data)
        {
            var type = data.Freckles.BlendMode;
            var sprite = data.Freckles.FrecklesSprite;

            // Any other mode is logged, and both comparisons below fail, so both renderers are
            // cleared.
            if (type != BlendMode.Multiply && type != BlendMode.Additive)
                Debug.LogError($"{nameof(FrecklesBinding)} does not support blend mode {type}");

            additiveFreckles.sprite = type == BlendMode.Additive ? sprite : null;
            multiplyFreckles.sprite = type == BlendMode.Multiply ? sprite : null;
        }
    }
}
