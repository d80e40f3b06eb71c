// Stand-in for Unity.Mathematics.int2 (a library): a two-component int vector. Its conversion
// to float2 is declared on float2.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct int2
    {
        public int x;
        public int y;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static int2 operator +(int2 lhs, int2 rhs) => new int2(lhs.x + rhs.x, lhs.y + rhs.y);
    }
}
