/*
 * Sets the four hair layer sprites, main, volume, front and back, from the chosen hair.
 * HeadwearBinding separately shows or hides hair GameObjects of the same four names according to
 * its hair mask.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class HairBinding : MonoBehaviour, ICustomizationBinding<HairData>
    {
        [SerializeField] private SpriteRenderer hairMain;
        [SerializeField] private SpriteRenderer hairVolume;
        [SerializeField] private SpriteRenderer hairFront;
        [SerializeField] private SpriteRenderer hairBack;

        public void OnAvatarDataChanged(AvatarData data)
        {
            hairMain.sprite = data.Hair.HairMainSprite;
            hairVolume.sprite = data.Hair.HairVolumeSprite;
            hairFront.sprite = data.Hair.HairFrontSprite;
            hairBack.sprite = data.Hair.HairBackSprite;
        }
    }
}
