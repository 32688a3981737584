/*
 * Base palette asset whose only shared field is one swatch color.
 */
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    public class AvatarPalette : ScriptableObject
    {
        public Color colorSwatch;
    }
}
