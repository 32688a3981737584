namespace JalroLix.UI {
    using UnityEngine;

    /// <summary>
    /// A 2D affine transform: the linear 2x2 part plus a translation column.
    /// </summary>
    public struct Matrix2x3 {
        public float m00, m01, m02, m10, m11, m12;

        public Matrix2x3(float m00, float m01, float m02, float m10, float m11, float m12) {
            this.m00 = m00; this.m01 = m01; this.m02 = m02;
            this.m10 = m10; this.m11 = m11; this.m12 = m12;
        }

        public static Vector2 operator *(Matrix2x3 m, Vector2 v) =>
            new Vector2(m.m00 * v.x + m.m01 * v.y + m.m02, m.m10 * v.x + m.m11 * v.y + m.m12);
    }

    public static class UIMath {
        /// <summary>
        /// The unit direction at the angle in degrees, turning counter-clockwise from up: 0 is up, 90
        /// is left.
        /// </summary>
        public static Vector2 AngleToVector(float angle) {
            float radians = angle * Mathf.Deg2Rad;
            return new Vector2(-Mathf.Sin(radians), Mathf.Cos(radians));
        }

        /// <summary>
        /// Turns a direction meant on screen into the matching direction in the rect's normalized
        /// (0..1 per side) space, so a gradient keeps its visual angle on a non-square rect.
        /// </summary>
        public static Vector2 CompensateAspectRatio(Rect rect, Vector2 direction) =>
            new Vector2(direction.x * rect.width, direction.y * rect.height).normalized;

        /// <summary>
        /// Maps a local position inside the rect to a space whose y runs from 0 at the rect's far side
        /// against the direction to 1 at its far side along it (x runs across), measured in the rect's
        /// normalized space.
        /// </summary>
        public static Matrix2x3 LocalPositionMatrix(Rect rect, Vector2 direction) {
            float width = rect.width != 0 ? rect.width : 1f, height = rect.height != 0 ? rect.height : 1f;
            // The corners of the unit square reach half of |x| + |y| along a unit direction.
            float span = Mathf.Abs(direction.x) + Mathf.Abs(direction.y);
            float scale = span > 0 ? 1f / span : 0f;
            Vector2 center = rect.center;
            float m00 = scale * direction.y / width, m01 = -scale * direction.x / height;
            float m10 = scale * direction.x / width, m11 = scale * direction.y / height;
            return new Matrix2x3(m00, m01, 0.5f - m00 * center.x - m01 * center.y, m10, m11, 0.5f - m10 * center.x - m11 * center.y);
        }
    }
}
