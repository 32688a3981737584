/*
 * Sets six headwear sprites and hides hair layers that the headwear covers. The front, middle and
 * back layers each have a color renderer and a static renderer. The hair mask from the data then
 * decides which of four hair GameObjects stay active. Volume is hidden by every mask except None.
 * Front and back are hidden when their names appear in the mask. All also hides the main layer.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class HeadwearBinding : MonoBehaviour, ICustomizationBinding<HeadwearData>
    {
        /// <summary>
        /// Serialized for inspection only: each data change overwrites it before the switch reads
        /// it.
        /// </summary>
        [SerializeField] private HairMask hairMask = HairMask.None;

        [SerializeField] private GameObject hairMain;
        [SerializeField] private GameObject hairVolume;
        [SerializeField] private GameObject hairFront;
        [SerializeField] private GameObject hairBack;

        [SerializeField] private SpriteRenderer headwearFrontColor;
        [SerializeField] private SpriteRenderer headwearFrontStatic;
        [SerializeField] private SpriteRenderer headwearMiddleColor;
        [SerializeField] private SpriteRenderer headwearMiddleStatic;
        [SerializeField] private SpriteRenderer headwearBackColor;
        [SerializeField] private SpriteRenderer headwearBackStatic;
        public void OnAvatarDataChanged(AvatarData data)
        {
            headwearFrontColor.sprite = data.Headwear.HeadwearFrontColor;
            headwearFrontStatic.sprite = data.Headwear.HeadwearFrontStatic;
            headwearMiddleColor.sprite = data.Headwear.HeadwearMiddleColor;
            headwearMiddleStatic.sprite = data.Headwear.HeadwearMiddleStatic;
            headwearBackColor.sprite = data.Headwear.HeadwearBackColor;
            headwearBackStatic.sprite = data.Headwear.HeadwearBackStatic;

            hairMask = data.Headwear.HairMask;

            // The six listed masks are the supported set; any other value is logged and then falls
            // to the default case below.
            if (hairMask != HairMask.None && hairMask != HairMask.Volume && hairMask != HairMask.VolumeFront && 
                hairMask != HairMask.VolumeBack && hairMask != HairMask.VolumeFrontBack && hairMask != HairMask.All)
            {
                Debug.LogError($"{nameof(HeadwearBinding)} does not support eye shape {hairMask}");
            }

            switch (hairMask)
            {
                // Nothing is covered, so all four hair layers are shown; this also restores layers
                // hidden by a previous headwear.
                case HairMask.None:
                    hairMain.SetActive(true);
                    hairVolume.SetActive(true);
                    hairFront.SetActive(true);
                    hairBack.SetActive(true);
                    break;
                // Hides only the volume layer, keeping main, front and back.
                case HairMask.Volume:
                    hairMain.SetActive(true);
                    hairVolume.SetActive(false);
                    hairFront.SetActive(true);
                    hairBack.SetActive(true);
                    break;
                // Hides volume and back, so only main and front remain.
                case HairMask.VolumeBack:
                    hairMain.SetActive(true);
                    hairVolume.SetActive(false);
                    hairFront.SetActive(true);
                    hairBack.SetActive(false);
                    break;
                // Hides volume and front, leaving main and back visible.
                case HairMask.VolumeFront:
                    hairMain.SetActive(true);
                    hairVolume.SetActive(false);
                    hairFront.SetActive(false);
                    hairBack.SetActive(true);
                    break;
                // Hides volume, front and back; only the main hair layer stays.
                case HairMask.VolumeFrontBack:
                    hairMain.SetActive(true);
                    hairVolume.SetActive(false);
                    hairFront.SetActive(false);
                    hairBack.SetActive(false);
                    break;
                // The headwear covers all hair, so even the main layer is hidden.
                case HairMask.All:
                    hairMain.SetActive(false);
                    hairVolume.SetActive(false);
                    hairFront.SetActive(false);
                    hairBack.SetActive(false);
                    break;
                // Unsupported masks behave like None, so all hair remains visible rather than
                // vanishing.
                default:
                    hairMain.SetActive(true);
                    hairVolume.SetActive(true);
                    hairFront.SetActive(true);
                    hairBack.SetActive(true);
                    break;
            }
        }
    }
}
