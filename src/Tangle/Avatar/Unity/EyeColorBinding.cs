/*
 * Tints both iris renderers from the eye color palette, or plain white when the chosen eyes are
 * not tintable. It binds both eye color data and eyes data because the result depends on both.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class EyeColorBinding : MonoBehaviour, ICustomizationBinding<EyeColorData>, ICustomizationBinding<EyesData>
    {
        [SerializeField] private SpriteRenderer iris1;
        [SerializeField] private SpriteRenderer iris2;

        public void OnAvatarDataChanged(AvatarData data)
        {
            // IrisColor indexes the palette's selectableColor, so it must lie within that
            // collection's range. The second iris repeats the same rule so both eyes always match.
            iris1.color = data.Eyes.EyeTintable
                ? data.EyeColor.Palette.selectableColor[data.EyeColor.IrisColor]
                : Color.white;
            iris2.color = data.Eyes.EyeTintable
                ? data.EyeColor.Palette.selectableColor[data.EyeColor.IrisColor]
                : Color.white;
        }
    }
}
