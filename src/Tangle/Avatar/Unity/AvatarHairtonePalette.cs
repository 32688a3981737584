/*
 * Hair palette asset that adds two gradient-map materials, one of them for UI, to the base swatch.
 */
using System;
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    [Serializable]
    [CreateAssetMenu(menuName = "a:j/Avatar/Avatar Hairtone Palette")]
    public class AvatarHairtonePalette : AvatarPalette
    {
        public Material gradientMap;
        public Material UiGradientMap;
    }
}
