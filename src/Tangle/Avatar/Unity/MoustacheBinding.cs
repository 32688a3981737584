/*
 * Shows the chosen moustache sprite on a single renderer; a null sprite leaves it blank.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class MoustacheBinding : MonoBehaviour, ICustomizationBinding<MoustacheData>
    {
        [SerializeField] private SpriteRenderer moustache;
        
        public void OnAvatarDataChanged(AvatarData data)
        {
            moustache.sprite = data.Moustache.MoustacheSprite;
        }
    }
}
