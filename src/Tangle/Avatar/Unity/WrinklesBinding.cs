/*
 * Displays the chosen wrinkles sprite on one renderer, replacing whatever sprite it held before.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <inheritdoc cref="CustomizationBindingHelper"/>
    public class WrinklesBinding: MonoBehaviour, ICustomizationBinding<WrinklesData>
    {
        [SerializeField] private SpriteRenderer wrinkles;
        
        public void OnAvatarDataChanged(AvatarData data)
        {
            wrinkles.sprite = data.Wrinkles.WrinklesSprite;
        }
    }
}
