/*
 * Background palette asset with an outline color, plus tint and blend colors that each offer a
 * "Generate Blends" inspector context-menu entry.
 */
using System;
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    [Serializable]
    [CreateAssetMenu(menuName = "a:j/Avatar/Avatar Bg Color Palette")]
    public class AvatarBgColorPalette : AvatarPalette
    {
        [Header("Background")]
        public Color outline;

        [ContextMenuItem("Generate Blends", "GenerateBlends")]
        public Color backgroundTint;

        [ContextMenuItem("Generate Blends", "GenerateBlends")]
        public Color backgroundBlend;

        private const float TINT_MULTIPLIER = 0.5f;
        private const float BLEND_MULTIPLIER = 1.6f;
        private const float TINT_VALUE = 0.429f;
        private const float BLEND_VALUE = 0.465f;
    }
}
