/*
 * Applies the head sprite to both the visible renderer and a SpriteMask, so masked layers are
 * clipped to the same outline as the head.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class HeadBinding : MonoBehaviour, ICustomizationBinding<HeadData>
    {
        [SerializeField] private SpriteRenderer head;
        [SerializeField] private SpriteMask headMask;
        public void OnAvatarDataChanged(AvatarData data)
        {
            head.sprite = data.Head.HeadSprite;
            headMask.sprite = data.Head.HeadSprite;
        }
    }
}
