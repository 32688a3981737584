/*
 * Sets the nose line and nose skin sprites from the chosen nose. Only the sprites change here; any
 * skin tinting is done by other components.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class NoseBinding : MonoBehaviour, ICustomizationBinding<NoseData>
    {
        [SerializeField] private SpriteRenderer noseLine;
        [SerializeField] private SpriteRenderer noseSkin;
        
        public void OnAvatarDataChanged(AvatarData data)
        {
            noseLine.sprite = data.Nose.NoseLineSprite;
            noseSkin.sprite = data.Nose.NoseSkinSprite;
        }
    }
}
