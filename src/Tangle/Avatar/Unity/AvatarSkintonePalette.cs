/*
 * Skin palette asset that adds gradient-map materials and the colors for blush, lips, freckles,
 * mouth and white to the base swatch.
 */
using System;
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    [Serializable]
    [CreateAssetMenu(menuName = "a:j/Avatar/Avatar Skintone Palette")]
    public class AvatarSkintonePalette : AvatarPalette
    {
        public Material gradientMap;
        public Material UiGradientMap;

        [Header("Palette Colors")]
        public Color Blush;
        public Color Lips;
        public Color Freckles;
        public Color Mouth;
        public Color White;
    }
}
