/*
 * Palette asset combining a gradient-map material with background outline, tint and blend colors,
 * without the background palette's context-menu entries.
 */
using System;
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    [Serializable]
    [CreateAssetMenu(menuName = "a:j/Avatar/Avatar Fav Color Palette")]
    public class AvatarFavColorPalette : AvatarPalette
    {
        public Material gradientMap;

        [Header("Background")]
        public Color outline;

        public Color backgroundTint;
        public Color backgroundBlend;
    }
}
