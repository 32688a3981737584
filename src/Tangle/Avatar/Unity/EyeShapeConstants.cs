using UnityEngine;

namespace Tangle.Avatar.Unity
{
    /// <summary>
    /// Shared eye-shape offsets: the short shape uses zero, the tall one 0.4.
    /// </summary>
    public struct EyeShapeConstants
    {
        public static readonly float EYE_TALL_OFFSET = 0.4f;
        public static readonly float EYE_SHORT_OFFSET = 0;
    }
}
