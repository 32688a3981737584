/*
 * Assigns the chosen eyewear's front and back sprites to two separate renderers; either may be
 * null, leaving that renderer blank.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    public class EyewearBinding : MonoBehaviour, ICustomizationBinding<EyewearData>
    {
        [SerializeField] private SpriteRenderer eyewearFront;
        [SerializeField] private SpriteRenderer eyewearBack;

        public void OnAvatarDataChanged(AvatarData data)
        {
            eyewearFront.sprite = data.Eyewear.EyewearFrontSprite;
            eyewearBack.sprite = data.Eyewear.EyewearBackSprite;
        }
    }
}
