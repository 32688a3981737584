/*
 * Applies the chosen eye sprites to both eyes and moves the eyebrow root vertically to suit the
 * eye shape. Iris, lashes, whites and eye skin each get the same sprite on both sides. After the
 * sprites are set, the eye shape selects a fixed offset that becomes the eyebrows' local y.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class EyesBinding : MonoBehaviour, ICustomizationBinding<EyesData>
    {
        /// <summary>
        /// Serialized with a Short default, but every data change overwrites it, so it only mirrors
        /// the last applied shape.
        /// </summary>
        [SerializeField] private EyeShape eyeShape = EyeShape.Short;

        [SerializeField] private Transform eyebrowsRoot;
        [SerializeField] private SpriteRenderer iris1;
        [SerializeField] private SpriteRenderer iris2;
        [SerializeField] private SpriteRenderer lashes1;
        [SerializeField] private SpriteRenderer lashes2;
        [SerializeField] private SpriteRenderer whites1;
        [SerializeField] private SpriteRenderer whites2;
        [SerializeField] private SpriteRenderer eyeSkin1;
        [SerializeField] private SpriteRenderer eyeSkin2;
        
        public void OnAvatarDataChanged(AvatarData data)
        {
            iris1.sprite = data.Eyes.IrisSprite;
            iris2.sprite = data.Eyes.IrisSprite;
            lashes1.sprite = data.Eyes.LashesSprite;
            lashes2.sprite = data.Eyes.LashesSprite;
            whites1.sprite = data.Eyes.EyeWhitesSprite;
            whites2.sprite = data.Eyes.EyeWhitesSprite;
            eyeSkin1.sprite = data.Eyes.EyeSkinSprite;
            eyeSkin2.sprite = data.Eyes.EyeSkinSprite;
            eyeShape = data.Eyes.EyeShape;

            // Only Short and Tall have offsets; any other shape is logged and then makes the
            // switch expression throw, so the eyebrows are not moved.
            if (eyeShape != EyeShape.Short && eyeShape != EyeShape.Tall)
                Debug.LogError($"{nameof(EyesBinding)} does not support eye shape {eyeShape}");

            var offset = eyeShape switch
            {
                EyeShape.Short => EyeShapeConstants.EYE_SHORT_OFFSET,
                EyeShape.Tall => EyeShapeConstants.EYE_TALL_OFFSET
            };
            
            // Only y changes; x and z are read back from the current local position.
            eyebrowsRoot.localPosition = new Vector3(eyebrowsRoot.localPosition.x, offset, eyebrowsRoot.localPosition.z);
        }
    }
}
