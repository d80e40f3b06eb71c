// Stand-in for Unity.Collections.NativeBitArray (a library): a handle over an UnsafeBitArray, so
// copies share the bits and default means "not created".
using System;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Collections
{
    public struct NativeBitArray : IDisposable
    {
        private UnsafeBitArray bits;

        public NativeBitArray(int numBits, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            bits = new UnsafeBitArray(numBits, allocator, options);
        }

        /// <summary>The number of bits.</summary>
        public int Length => bits.Length;

        public void Set(int pos, bool value)
        {
            bits.Set(pos, value);
        }

        /// <summary>numBits (1 to 64) bits from pos, bit pos ending up as bit 0 of the result.</summary>
        public ulong GetBits(int pos, int numBits = 1)
        {
            return bits.GetBits(pos, numBits);
        }

        /// <summary>Writes the low numBits (1 to 64) bits of value from pos on; other bits stay.</summary>
        public void SetBits(int pos, ulong value, int numBits)
        {
            bits.SetBits(pos, value, numBits);
        }

        public void Dispose()
        {
            DisposeCheck.IsCreated(bits.IsCreated, "NativeBitArray");
            bits.Dispose();
        }
    }
}
