/*
 * Copies the four mouth layer sprites, mouth, teeth, lips and mouth skin, from the chosen mouth
 * data onto their renderers in one pass. Coloring is left to other bindings; SkinColorBinding, for
 * instance, offers Mouth and Lips tints.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class MouthBinding : MonoBehaviour, ICustomizationBinding<MouthData>
    {
        [SerializeField] private SpriteRenderer mouth;
        [SerializeField] private SpriteRenderer teeth;
        [SerializeField] private SpriteRenderer lips;
        [SerializeField] private SpriteRenderer mouthSkin;
        
        public void OnAvatarDataChanged(AvatarData data)
        {
            mouth.sprite = data.Mouth.MouthSprite;
            teeth.sprite = data.Mouth.TeethSprite;
            lips.sprite = data.Mouth.LipsSprite;
            mouthSkin.sprite = data.Mouth.MouthSkinSprite;
        }
    }
}
