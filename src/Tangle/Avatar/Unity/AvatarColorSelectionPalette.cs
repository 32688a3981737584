/*
 * Asset listing the colors offered for selection. Unlike the other palettes, it derives directly
 * from ScriptableObject.
 */
using System;
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    [Serializable]
    [CreateAssetMenu(menuName = "a:j/Avatar/Avatar Color Selection Palette")]
    public class AvatarColorSelectionPalette : ScriptableObject
    {
        public Color[] selectableColor;
    }
}
