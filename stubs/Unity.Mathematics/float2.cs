// Stand-in for Unity.Mathematics.float2 (a library): a two-component float vector with the
// operators the project uses. The int2 -> float2 conversion lives here and nowhere else.
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2 : IEquatable<float2>
    {
        public float x;
        public float y;

        public static readonly float2 zero;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator float2(int2 v) => new float2(v.x, v.y);

        public static float2 operator +(float2 lhs, float2 rhs) => new float2(lhs.x + rhs.x, lhs.y + rhs.y);

        public static float2 operator -(float2 lhs, float2 rhs) => new float2(lhs.x - rhs.x, lhs.y - rhs.y);

        public static float2 operator *(float2 lhs, float rhs) => new float2(lhs.x * rhs, lhs.y * rhs);

        public static float2 operator *(float lhs, float2 rhs) => new float2(lhs * rhs.x, lhs * rhs.y);

        public static float2 operator /(float2 lhs, float rhs) => new float2(lhs.x / rhs, lhs.y / rhs);

        /// <summary>Component-wise float equality (so NaN components are equal to themselves).</summary>
        public bool Equals(float2 other) => x.Equals(other.x) && y.Equals(other.y);

        public override bool Equals(object obj) => obj is float2 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(x, y);

        /// <summary>For example "float2(1f, 2.5f)", with invariant number formatting.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "float2({0}f, {1}f)", x, y);
        }
    }
}
