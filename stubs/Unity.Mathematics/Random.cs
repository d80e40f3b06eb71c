// Stand-in for Unity.Mathematics.Random (a library): a small xorshift32 generator held in one
// uint. A zero state would repeat zero forever, so a zero seed is rejected, as Unity documents,
// and drawing from a default (never seeded) Random throws instead of returning zeros.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct Random
    {
        public uint state;

        /// <summary>Seeds the generator; the seed must not be 0.</summary>
        public void InitState(uint seed = 0x6E624EB7u)
        {
            if (seed == 0)
            {
                throw new ArgumentException("Seed must be non-zero", nameof(seed));
            }

            state = seed;
            NextState();
        }

        /// <summary>Uniform in [0, 1).</summary>
        public float NextFloat()
        {
            // The top 23 bits become the mantissa of a float in [1, 2).
            return BitConverter.Int32BitsToSingle(0x3F800000 | (int)(NextState() >> 9)) - 1f;
        }

        /// <summary>Uniform in [min, max): max is exclusive.</summary>
        public int NextInt(int min, int max)
        {
            if (max < min)
            {
                throw new ArgumentException("min must be less than or equal to max");
            }

            // Scales a 32-bit draw onto the range with a multiply and shift instead of a modulo.
            uint range = (uint)(max - min);
            return (int)((NextState() * (ulong)range) >> 32) + min;
        }

        /// <summary>Returns the current state (never 0) and advances it with xorshift32.</summary>
        private uint NextState()
        {
            if (state == 0)
            {
                throw new InvalidOperationException("Random has not been seeded: call InitState with a non-zero seed");
            }

            uint current = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return current;
        }
    }
}
