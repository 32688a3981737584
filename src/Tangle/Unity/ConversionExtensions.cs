/*
 * Converts between Unity's Vector2, Vector3, Vector4 and Color types and the Float2, Float3 and
 * Float4 types, copying component by component.
 */
using UnityEngine;

namespace Tangle.Unity {
    public static class ConversionExtensions {
        public static Vector2 AsVector2(this Float2 value) => new Vector2(value.X, value.Y);
        /// <summary>
        /// The two-argument Vector3 constructor sets Z to zero.
        /// </summary>
        public static Vector3 AsVector3(this Float2 value) => new Vector3(value.X, value.Y);
        public static Vector3 AsVector3(this Float3 value) => new Vector3(value.X, value.Y, value.Z);
        public static Vector4 AsVector4(this Float4 value) => new Vector4(value.X, value.Y, value.Z, value.W);
        public static Float2 AsFloat2(this Vector2 value) => new Float2(value.x, value.y);
        /// <summary>
        /// The Z component is dropped.
        /// </summary>
        public static Float2 AsFloat2(this Vector3 value) => new Float2(value.x, value.y);
        public static Float3 AsFloat3(this Vector3 value) => new Float3(value.x, value.y, value.z);
        public static Float4 AsFloat4(this Vector4 value) => new Float4(value.x, value.y, value.z, value.w);
        /// <summary>
        /// The alpha channel is dropped.
        /// </summary>
        public static Float3 AsFloat3(this Color value) => new Float3(value.r, value.g, value.b);
        public static Float4 AsFloat4(this Color value) => new Float4(value.r, value.g, value.b, value.a);
        /// <summary>
        /// Alpha is fixed at 1, fully opaque, since Float3 carries only three channels.
        /// </summary>
        public static Color AsColor(this Float3 value) => new Color(value.R, value.G, value.B, 1f);
        public static Color AsColor(this Float4 value) => new Color(value.R, value.G, value.B, value.A);

    }
}
