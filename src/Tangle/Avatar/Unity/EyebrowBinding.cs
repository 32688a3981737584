/*
 * Copies the chosen eyebrow sprite onto both eyebrow renderers, so the left and right brows always
 * show the same shape; nothing else about the brows changes here.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class EyebrowBinding : MonoBehaviour, ICustomizationBinding<EyebrowData>
    {
        [SerializeField] private SpriteRenderer eyebrow1;
        [SerializeField] private SpriteRenderer eyebrow2;

        public void OnAvatarDataChanged(AvatarData data)
        {
            eyebrow1.sprite = data.Eyebrows.EyebrowSprite;
            eyebrow2.sprite = data.Eyebrows.EyebrowSprite;
        }
    }
}
