// Stand-in for UnityEngine.Vector4 (Unity engine): 4D vector, its projection and conversions to Vector2/3.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector4
    {
        const float kEpsilon = 0.00001f;
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public Vector4 normalized
        {
            get
            {
                float mag = (float)Math.Sqrt(Dot(this, this));
                return mag > kEpsilon ? new Vector4(x / mag, y / mag, z / mag, w / mag) : default;
            }
        }

        /// <summary>
        /// Dot is private here, while Unity's Vector4.Dot is public.
        /// </summary>
        static float Dot(Vector4 a, Vector4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static Vector4 Project(Vector4 a, Vector4 b) => b * (Dot(a, b) / Dot(b, b));

        public static Vector4 operator *(Vector4 a, float d) => new Vector4(a.x * d, a.y * d, a.z * d, a.w * d);
        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator Vector2(Vector4 v) => new Vector2(v.x, v.y);
    }
}
