// Stand-in for Unity.Mathematics (a library): the math functions the project calls, with real
// single-precision results. PI is a float, as in Unity.Mathematics 1.2 and later.
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public const float PI = 3.14159265358979323846f;

        // Below this squared length a vector is too short to normalize without overflow.
        private const float MinNormalLengthSq = 1.175494351e-38f;

        public static float abs(float x) => MathF.Abs(x);

        public static double abs(double x) => Math.Abs(x);

        /// <summary>Wraps like the machine instruction: abs(int.MinValue) is int.MinValue.</summary>
        public static int abs(int x) => unchecked(x < 0 ? -x : x);

        /// <summary>-1, 0 or 1; NaN gives 0.</summary>
        public static float sign(float x) => (x > 0f ? 1f : 0f) - (x < 0f ? 1f : 0f);

        public static float min(float x, float y) => x < y ? x : y;

        public static float2 min(float2 x, float2 y) => new float2(min(x.x, y.x), min(x.y, y.y));

        public static int min(int x, int y) => x < y ? x : y;

        public static float max(float x, float y) => x > y ? x : y;

        public static float2 max(float2 x, float2 y) => new float2(max(x.x, y.x), max(x.y, y.y));

        public static int max(int x, int y) => x > y ? x : y;

        public static float clamp(float x, float a, float b) => max(a, min(b, x));

        public static float floor(float x) => MathF.Floor(x);

        public static float ceil(float x) => MathF.Ceiling(x);

        public static double ceil(double x) => Math.Ceiling(x);

        /// <summary>Nearest integral value; halves go to the even neighbour.</summary>
        public static float round(float x) => MathF.Round(x);

        public static float radians(float x) => x * (PI / 180f);

        public static float degrees(float x) => x * (180f / PI);

        public static float cos(float x) => MathF.Cos(x);

        public static float sin(float x) => MathF.Sin(x);

        public static float atan2(float y, float x) => MathF.Atan2(y, x);

        public static float pow(float x, float y) => MathF.Pow(x, y);

        public static float sqrt(float x) => MathF.Sqrt(x);

        public static float dot(float2 x, float2 y) => x.x * y.x + x.y * y.y;

        public static float3 cross(float3 x, float3 y)
        {
            return new float3(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x);
        }

        public static float length(float2 x) => MathF.Sqrt(dot(x, x));

        public static float length(float3 x) => MathF.Sqrt(x.x * x.x + x.y * x.y + x.z * x.z);

        public static float lengthsq(float2 x) => dot(x, x);

        /// <summary>A zero vector gives NaN components; use normalizesafe where that can happen.</summary>
        public static float2 normalize(float2 x) => x * (1f / length(x));

        /// <summary>The unit vector, or the zero vector when x is too short to normalize.</summary>
        public static float2 normalizesafe(float2 x)
        {
            float lengthSq = dot(x, x);
            return lengthSq > MinNormalLengthSq ? x * (1f / MathF.Sqrt(lengthSq)) : float2.zero;
        }

        /// <summary>The unit vector, or the zero vector when x is too short to normalize.</summary>
        public static float3 normalizesafe(float3 x)
        {
            float lengthSq = x.x * x.x + x.y * x.y + x.z * x.z;
            return lengthSq > MinNormalLengthSq ? x * (1f / MathF.Sqrt(lengthSq)) : new float3(0f, 0f, 0f);
        }
    }
}
