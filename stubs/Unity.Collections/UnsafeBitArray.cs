// Stand-in for Unity.Collections.LowLevel.Unsafe.UnsafeBitArray (a library): bits in native memory,
// packed into ulongs, bit i at bit (i % 64) of word i / 64. Ptr must stay the first field:
// AllocatorFactory reads the first 8 bytes as the buffer pointer. Copies share the bits.
using System;
using System.Runtime.InteropServices;
using Unity.Jobs;

namespace Unity.Collections.LowLevel.Unsafe
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct UnsafeBitArray : IDisposable
    {
        public ulong* Ptr;

        /// <summary>The number of bits.</summary>
        public int Length;

        public Allocator Allocator;

        public UnsafeBitArray(int numBits, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (numBits < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numBits), numBits, "The number of bits must not be negative.");
            }
            long bytes = Math.Max(1, ((long)numBits + 63) / 64) * sizeof(ulong);
            Ptr = (ulong*)UnsafeUtility.Malloc(bytes, sizeof(ulong), allocator);
            if (options == NativeArrayOptions.ClearMemory)
            {
                NativeMemory.Clear(Ptr, (nuint)bytes);
            }
            Length = numBits;
            Allocator = allocator;
        }

        public bool IsCreated => Ptr != null;

        public void Set(int pos, bool value)
        {
            CheckRange(pos, 1);
            ulong mask = 1UL << (pos & 63);
            Ptr[pos >> 6] = value ? Ptr[pos >> 6] | mask : Ptr[pos >> 6] & ~mask;
        }

        /// <summary>numBits (1 to 64) bits from pos, bit pos ending up as bit 0 of the result.</summary>
        public ulong GetBits(int pos, int numBits = 1)
        {
            CheckRange(pos, numBits);
            int word = pos >> 6;
            int shift = pos & 63;
            ulong bits = Ptr[word] >> shift;
            if (shift + numBits > 64)
            {
                bits |= Ptr[word + 1] << (64 - shift);
            }
            return bits & Mask(numBits);
        }

        /// <summary>Writes the low numBits (1 to 64) bits of value from pos on; other bits stay.</summary>
        public void SetBits(int pos, ulong value, int numBits)
        {
            CheckRange(pos, numBits);
            int word = pos >> 6;
            int shift = pos & 63;
            ulong mask = Mask(numBits);
            value &= mask;
            Ptr[word] = (Ptr[word] & ~(mask << shift)) | (value << shift);
            if (shift + numBits > 64)
            {
                ulong highMask = Mask(shift + numBits - 64);
                Ptr[word + 1] = (Ptr[word + 1] & ~highMask) | (value >> (64 - shift));
            }
        }

        /// <summary>Does nothing on an array that is not created.</summary>
        public void Dispose()
        {
            if (Ptr == null)
            {
                return;
            }
            UnsafeUtility.Free(Ptr, Allocator);
            Ptr = null;
            Length = 0;
        }

        /// <summary>Frees at once: jobs have already run, so the returned handle is complete.</summary>
        public JobHandle Dispose(JobHandle inputDeps)
        {
            Dispose();
            return JobHandle.Completed();
        }

        private static ulong Mask(int numBits)
        {
            return numBits == 64 ? ulong.MaxValue : (1UL << numBits) - 1;
        }

        private void CheckRange(int pos, int numBits)
        {
            if (numBits < 1 || numBits > 64)
            {
                throw new ArgumentOutOfRangeException(nameof(numBits), numBits, "Between 1 and 64 bits can be read or written at once.");
            }
            if (pos < 0 || (long)pos + numBits > Length)
            {
                throw new ArgumentOutOfRangeException(nameof(pos), pos, $"Bits {pos} to {(long)pos + numBits - 1} are not all in an array of {Length} bits.");
            }
        }
    }
}
