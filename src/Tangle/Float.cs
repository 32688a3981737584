/*
 * Value-type vectors with exact component-wise equality, matching hashes and bracketed text
 * output; with Newtonsoft.Json they serialize as their public float fields, while the colour
 * aliases are skipped.
 */
using System;
using Newtonsoft.Json;

namespace Tangle
{
    /// <summary>
    /// Engine-free vectors stored in bits and realtime models. Float3 and Float4 double as colours
    /// (R, G, B, A read the same fields as X, Y, Z, W).
    /// </summary>
    public struct Float2 : IEquatable<Float2>
    {
        public static readonly Float2 Zero = new Float2(0, 0);
        public static readonly Float2 One = new Float2(1, 1);

        public float X;
        public float Y;

        public Float2(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Uses exact float comparison, so a component holding NaN makes a vector unequal to
        /// itself, while 0 and -0 compare equal.
        /// </summary>
        public bool Equals(Float2 other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Float2 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public static bool operator ==(Float2 a, Float2 b) => a.Equals(b);
        public static bool operator !=(Float2 a, Float2 b) => !a.Equals(b);
        public override string ToString() => $"({X}, {Y})";
    }

    public struct Float3 : IEquatable<Float3>
    {
        public float X;
        public float Y;
        public float Z;

        /// <summary>
        /// JsonIgnore keeps R, G and B out of the JSON, so each value is written once, under X, Y
        /// and Z.
        /// </summary>
        [JsonIgnore] public float R => X;
        [JsonIgnore] public float G => Y;
        [JsonIgnore] public float B => Z;
        /// <summary>
        /// Squared length, with no square root; for example (1, 2, 2) gives 1 + 4 + 4 = 9.
        /// </summary>
        [JsonIgnore] public float sqrMagnitude => X * X + Y * Y + Z * Z;

        /// <summary>
        /// Z defaults to 0, so a two-argument call such as new Float3(3, 4) gives (3, 4, 0).
        /// </summary>
        public Float3(float x, float y, float z = 0)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Subtracts each component, so (3, 5, 1) - (1, 2, 1) = (2, 3, 0); taking sqrMagnitude of a
        /// difference gives the squared distance, here 13.
        /// </summary>
        public static Float3 operator -(Float3 a, Float3 b) => new Float3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public bool Equals(Float3 other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Float3 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public static bool operator ==(Float3 a, Float3 b) => a.Equals(b);
        public static bool operator !=(Float3 a, Float3 b) => !a.Equals(b);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public struct Float4 : IEquatable<Float4>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        [JsonIgnore] public float R => X;
        [JsonIgnore] public float G => Y;
        [JsonIgnore] public float B => Z;
        [JsonIgnore] public float A => W;

        public Float4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public bool Equals(Float4 other) => X == other.X && Y == other.Y && Z == other.Z && W == other.W;
        public override bool Equals(object obj) => obj is Float4 other && Equals(other);
        /// <summary>
        /// Hashes the same four components that Equals compares, so equal vectors produce equal
        /// hashes.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
        public static bool operator ==(Float4 a, Float4 b) => a.Equals(b);
        public static bool operator !=(Float4 a, Float4 b) => !a.Equals(b);
        public override string ToString() => $"({X}, {Y}, {Z}, {W})";
    }
}
