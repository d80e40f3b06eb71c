/*
 * Checks GGHash, BytesUtil and BytesBitmaskUtil. The checksum tests pin Fletcher16 values worked
 * by hand and known xxHash32 vectors. They then show that each overload reads the same bytes and
 * that each scheduled job writes the same result into a NativeItem once completed; the overloads
 * cover arrays, lists, unsafe containers, pointers, single items and plain values. The byte-block
 * tests store values in fixed-size Bytes structs and read them back through raw pointers. The
 * bitmask tests treat those blocks as bit sets. Bytes and Pattern build Persistent arrays, and
 * every test disposes them in finally.
 */
using System.Text;
using PriviTia.Containers;
using PriviTia.Hash;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Xunit;

namespace PriviTia.Tests
{
    // Checksums and hashes, byte blocks and bit masks.
    public unsafe class HashAndBytesTests
    {
        // xxHash32 vectors: 39 bytes, published for seed 0 as 0xE2293B2F.
        private const string Long39 = "Nobody inspects the spammish repetition";
        /// <summary>
        /// Exactly 32 bytes: two full 16-byte xxHash32 stripes with no tail.
        /// </summary>
        private const string Exact32 = "0123456789abcdefGHIJKLMNOPQRSTUV";

        /// <summary>
        /// An element whose own checksum is the stored field. The custom-checksum fold works on
        /// these values only.
        /// </summary>
        private struct Part : ICustomChecksum
        {
            public uint sum;
            public uint GetChecksum() => sum;
        }

        private static NativeArray<byte> Bytes(string text)
        {
            var array = new NativeArray<byte>(text.Length, Allocator.Persistent);
            // Each char is cast to a byte, so only ASCII text keeps its meaning.
            for (int i = 0; i < text.Length; i++) array[i] = (byte)text[i];
            return array;
        }

        private static NativeArray<byte> Pattern(int length)
        {
            var array = new NativeArray<byte>(length, Allocator.Persistent);
            // Deterministic filler bytes; the values wrap modulo 256.
            for (int i = 0; i < length; i++) array[i] = (byte)(i * 7 + 3);
            return array;
        }

        [Fact]
        public void GameStateChecksumAsTheGameTakesIt()
        {
            var state = Bytes("abcde");
            var result = new NativeItem<uint>(Allocator.Persistent);
            try
            {
                // Fletcher16 by hand over 97..101: the running sum1 reaches 495, and 495 mod 255 =
                // 240 = 0xF0. sum2 adds the running sums, 97 + 195 + 294 + 394 + 495 = 1475, and
                // 1475 mod 255 = 200 = 0xC8.
                Assert.Equal(0xC8F0u, GGHash.CalculateChecksum(state));
                // The scheduled form writes the same value into result; Complete has to run before
                // result is read.
                GGHash.ScheduleCalculateChecksum(state, result).Complete();
                Assert.Equal(0xC8F0u, result.GetValue());
            }
            finally
            {
                result.Dispose();
                state.Dispose();
            }
        }

        [Fact]
        public void CalculateHashIsXxHash32()
        {
            (string text, uint seed, uint expected)[] vectors =
            {
                ("", 0, 0x02CC5D05), ("", 1, 0x0B2CB792),
                ("a", 0, 0x550D7456), ("abc", 0, 0x32D153FF), ("abc", 1, 0xAA3DA8FF),
                (Exact32, 0, 0x2DDEFB69), (Long39, 0, 0xE2293B2F), (Long39, 0x9E3779B1, 0xC9E89E68),
            };
            foreach (var (text, seed, expected) in vectors)
            {
                // The managed buffer carries an extra '!' that the passed length excludes. The
                // hash must stop at that length to match the vector.
                byte[] managed = Encoding.ASCII.GetBytes(text + "!");
                var native = Bytes(text);
                try
                {
                    Assert.Equal(expected, GGHash.CalculateHash(managed, text.Length, seed));
                    // The native overload takes its length from the array.
                    Assert.Equal(expected, GGHash.CalculateHash(native, seed));
                }
                finally
                {
                    native.Dispose();
                }
            }
        }

        [Fact]
        public void Fletcher16OnHandWorkedBytes()
        {
            // 'a'..'f' are 97..102. sum1 ends at 597, and 597 mod 255 = 87 = 0x57. sum2 is 97 +
            // 195 + 294 + 394 + 495 + 597 = 2072, and 2072 mod 255 = 32 = 0x20, which gives
            // 0x2057.
            var abcdef = Bytes("abcdef");
            var empty = new NativeArray<byte>(0, Allocator.Persistent);
            var ones = new NativeArray<byte>(10000, Allocator.Persistent);
            var ints = new NativeArray<int>(2, Allocator.Persistent);
            try
            {
                // Every 0xFF byte is 0 mod 255, so both sums stay congruent to 0 and each prints
                // as 0xFF.
                for (int i = 0; i < ones.Length; i++) ones[i] = 0xFF;
                // sum2 is the high byte, sum1 the low byte (both mod 255).
                Assert.Equal((ushort)0x2057, GGHash.Fletcher16(abcdef));
                // The sums start at 0xff: a sum congruent to 0 prints as 0xff.
                Assert.Equal((ushort)0xFFFF, GGHash.Fletcher16(empty));
                // 20-byte folds keep the 16-bit sums from overflowing on the largest bytes.
                Assert.Equal((ushort)0xFFFF, GGHash.Fletcher16(ones));
                // The generic overload reads every byte of the elements: 'a' 0 0 0 'b' 0 0 0.
                ints[0] = 'a';
                // sum1 stays 97 over the first four bytes and 195 over the last four, so sum1 =
                // 0xC3. sum2 = 4 * 97 + 4 * 195 = 1168, and 1168 mod 255 = 148 = 0x94.
                ints[1] = 'b';
                Assert.Equal((ushort)0x94C3, GGHash.Fletcher16(ints));
            }
            finally
            {
                abcdef.Dispose();
                empty.Dispose();
                ones.Dispose();
                ints.Dispose();
            }
        }

        [Fact]
        public void ChecksumSwitchesAlgorithmAbove10000Bytes()
        {
            var atLimit = Pattern(10000);
            var above = Pattern(10001);
            var ints = new NativeArray<int>(2501, Allocator.Persistent);
            try
            {
                // Up to and including 10000 bytes, the checksum is Fletcher16 widened to uint. One
                // byte more switches it to CalculateHash called without a seed.
                Assert.Equal(GGHash.Fletcher16(atLimit), GGHash.CalculateChecksum(atLimit));
                Assert.Equal(GGHash.CalculateHash(above), GGHash.CalculateChecksum(above));
                Assert.NotEqual((uint)GGHash.Fletcher16(above), GGHash.CalculateChecksum(above));
                // The limit counts bytes, not elements: 2501 ints are 10004 bytes.
                Assert.Equal(GGHash.CalculateHash((byte*)ints.GetUnsafeReadOnlyPtr(), 10004), GGHash.CalculateChecksum(ints));
            }
            finally
            {
                atLimit.Dispose();
                above.Dispose();
                ints.Dispose();
            }
        }

        [Fact]
        public void ChecksumOverloadsReadTheSameBytes()
        {
            var array = Bytes("abcdef");
            var list = new NativeList<byte>(Allocator.Persistent);
            var unsafeList = new UnsafeNativeList<byte>(Allocator.Persistent);
            var item = new NativeItem<long>(Allocator.Persistent);
            var unsafeItem = new UnsafeNativeItem<long>(Allocator.Persistent, NativeArrayOptions.ClearMemory);
            try
            {
                foreach (char c in "abcdef")
                {
                    list.Add((byte)c);
                    unsafeList.Add((byte)c);
                }
                // Every container view of "abcdef" gives the Fletcher16 value 0x2057 traced above.
                Assert.Equal(0x2057u, GGHash.CalculateChecksum(list));
                Assert.Equal(0x2057u, GGHash.CalculateChecksum(unsafeList));
                Assert.Equal(0x2057u, GGHash.CalculateChecksum(new UnsafeNativeArray<byte>(array.GetUnsafePtr(), 6)));
                Assert.Equal(0x2057u, GGHash.CalculateChecksum((byte*)array.GetUnsafePtr(), 6));
                // Stored little-endian, the long's bytes in memory are 00 'a' 'b' 'c' 'd' 'e' 'f'
                // 00. The plain value and both item wrappers are checksummed over those 8 bytes.
                long value = 0x0066656463626100; // bytes 0 'a'..'f' 0
                item.SetValue(value);
                unsafeItem.SetValue(value);
                uint expected = GGHash.Fletcher16((byte*)&value, 8);
                Assert.Equal(expected, GGHash.CalculateChecksum(value));
                Assert.Equal(expected, GGHash.CalculateChecksum(item));
                Assert.Equal(expected, GGHash.CalculateChecksum(unsafeItem));
                // int and long hash differently, and the generic and Type overloads agree for the
                // same type.
                Assert.NotEqual(GGHash.GetTypeHash<int>(), GGHash.GetTypeHash(typeof(long)));
                Assert.Equal(GGHash.GetTypeHash<int>(), GGHash.GetTypeHash(typeof(int)));
            }
            finally
            {
                array.Dispose();
                list.Dispose();
                unsafeList.Dispose();
                item.Dispose();
                unsafeItem.Dispose();
            }
        }

        [Fact]
        public void EveryScheduleGivesTheImmediateValue()
        {
            var result = new NativeItem<uint>(Allocator.Persistent);
            var other = new NativeItem<uint>(Allocator.Persistent);
            try
            {
                // The lengths cover empty input, less than one 16-byte stripe, exactly one and
                // exactly two stripes, a 39-byte input with a tail, and both sides of the
                // 10000-byte checksum switch.
                foreach (int length in new[] { 0, 3, 15, 16, 32, 39, 10000, 10001 })
                {
                    var array = Pattern(length);
                    var list = new NativeList<byte>(Allocator.Persistent);
                    try
                    {
                        list.AddRange(array.GetUnsafePtr(), length);
                        // The immediate checksum is the reference that every scheduled form is
                        // compared with.
                        uint checksum = GGHash.CalculateChecksum(array);
                        GGHash.ScheduleCalculateChecksum(new NativeSlice<byte>(array), result).Complete();
                        Assert.Equal(checksum, result.GetValue());
                        GGHash.ScheduleCalculateChecksum(list, result).Complete();
                        Assert.Equal(checksum, result.GetValue());
                        GGHash.ScheduleCalculateChecksum(array.GetUnsafePtr(), length, result).Complete();
                        Assert.Equal(checksum, result.GetValue());
                        foreach (uint seed in new[] { 0u, 0x9E3779B1u })
                        {
                            // The scheduled hash with each seed must match the immediate hash with
                            // the same seed.
                            GGHash.ScheduleCalculateHash(array.GetUnsafePtr(), length, result, seed).Complete();
                            Assert.Equal(GGHash.CalculateHash(array, seed), result.GetValue());
                        }
                    }
                    finally
                    {
                        list.Dispose();
                        array.Dispose();
                    }
                }

                uint a = 0x12345678, b = 0x9ABCDEF0;
                result.SetValue(a);
                other.SetValue(b);
                var combined = new NativeItem<uint>(Allocator.Persistent);
                try
                {
                    // ScheduleCombineHashes takes either two items, or an item and a plain value,
                    // and writes Combine(first, second) to the output in that order.
                    GGHash.ScheduleCombineHashes(result, other, combined, default).Complete();
                    Assert.Equal(GGHash.Combine(a, b), combined.GetValue());
                    GGHash.ScheduleCombineHashes(other, a, combined, default).Complete();
                    Assert.Equal(GGHash.Combine(b, a), combined.GetValue());
                }
                finally
                {
                    combined.Dispose();
                }
                // ScheduleUpdateHash writes the combination back into its first item, so the
                // second call folds on top of the first call's result.
                GGHash.ScheduleUpdateHash(result, other, default).Complete();
                Assert.Equal(GGHash.Combine(a, b), result.GetValue());
                GGHash.ScheduleUpdateHash(result, a, default).Complete();
                Assert.Equal(GGHash.Combine(GGHash.Combine(a, b), a), result.GetValue());
            }
            finally
            {
                result.Dispose();
                other.Dispose();
            }
        }

        [Fact]
        public void CombineIsOrderedAndFoldsLeft()
        {
            // FNV-1 over the bytes 78 56 34 12 F0 DE BC 9A.
            Assert.Equal(0xFB7037B5u, GGHash.Combine(0x12345678, 0x9ABCDEF0));
            Assert.Equal(0xE9BEADD4u, GGHash.Combine(1, 2));
            // Combine is not symmetric, so argument order matters.
            Assert.NotEqual(GGHash.Combine(1, 2), GGHash.Combine(2, 1));

            uint[] c = { 11, 22, 33, 44, 55, 66, 77, 88, 99, 110, 121 };
            uint[] fold = new uint[c.Length];
            fold[1] = GGHash.Combine(c[0], c[1]);
            // The reference fold combines the first two values, then combines each result with the
            // next value.
            for (int i = 2; i < c.Length; i++) fold[i] = GGHash.Combine(fold[i - 1], c[i]);
            // Every overload from three to eleven arguments must match this left fold.
            Assert.Equal(fold[2], GGHash.Combine(c[0], c[1], c[2]));
            Assert.Equal(fold[3], GGHash.Combine(c[0], c[1], c[2], c[3]));
            Assert.Equal(fold[4], GGHash.Combine(c[0], c[1], c[2], c[3], c[4]));
            Assert.Equal(fold[5], GGHash.Combine(c[0], c[1], c[2], c[3], c[4], c[5]));
            Assert.Equal(fold[6], GGHash.Combine(c[0], c[1], c[2], c[3], c[4], c[5], c[6]));
            Assert.Equal(fold[7], GGHash.Combine(c[0], c[1], c[2], c[3], c[4], c[5], c[6], c[7]));
            Assert.Equal(fold[8], GGHash.Combine(c[0], c[1], c[2], c[3], c[4], c[5], c[6], c[7], c[8]));
            Assert.Equal(fold[9], GGHash.Combine(c[0], c[1], c[2], c[3], c[4], c[5], c[6], c[7], c[8], c[9]));
            Assert.Equal(fold[10], GGHash.Combine(c[0], c[1], c[2], c[3], c[4], c[5], c[6], c[7], c[8], c[9], c[10]));
        }

        [Fact]
        public void CustomChecksumFoldsElementsAndIsZeroWhenEmpty()
        {
            var array = new NativeArray<Part>(3, Allocator.Persistent);
            var list = new NativeList<Part>(Allocator.Persistent);
            var unsafeList = new UnsafeNativeList<Part>(Allocator.Persistent);
            try
            {
                // An empty container checksums to 0, and a single element yields its own checksum
                // unchanged.
                Assert.Equal(0u, GGHash.CalculateCustomChecksum(list));
                Assert.Equal(0u, GGHash.CalculateCustomChecksum(unsafeList));
                list.Add(new Part { sum = 5 });
                unsafeList.Add(new Part { sum = 5 });
                Assert.Equal(5u, GGHash.CalculateCustomChecksum(list));
                Assert.Equal(5u, GGHash.CalculateCustomChecksum(unsafeList));
                for (int i = 0; i < 3; i++) array[i] = new Part { sum = (uint)(i + 1) * 100 };
                // Several elements fold left through Combine, the same way the multi-argument
                // Combine does.
                Assert.Equal(GGHash.Combine(100, 200, 300), GGHash.CalculateCustomChecksum(array));
                Assert.Equal(GGHash.Combine(100, 200, 300),
                    GGHash.CalculateCustomChecksum(new UnsafeNativeArray<Part>(array.GetUnsafePtr(), 3)));
            }
            finally
            {
                array.Dispose();
                list.Dispose();
                unsafeList.Dispose();
            }
        }

        [Fact]
        public void ByteBlockHoldsAValueAsTheGameStoresIt()
        {
            // A 4-byte int in an 8-byte block fills bytes 0 to 3, and bytes 4 to 7 stay zero.
            Bytes8 block = BytesUtil.Create8From(5);
            Assert.Equal(5, block.Get<int>());
            Assert.Equal(0, block.byte0004 | block.byte0005 | block.byte0006 | block.byte0007);
        }

        /// <summary>
        /// Reads the first 8 bytes as a long and requires every later byte, up to the block's size,
        /// to be zero.
        /// </summary>
        private static void AssertStored<T>(T block, long value) where T : unmanaged, IBytes
        {
            byte* p = (byte*)&block;
            Assert.Equal(value, *(long*)p);
            for (int i = 8; i < block.size; i++) Assert.Equal(0, p[i]);
        }

        [Fact]
        public void CreateFromStoresTheValueAndLeavesTheTailZero()
        {
            const long v = 0x1122334455667788;
            var b16 = BytesUtil.Create16From(v);
            var b24 = BytesUtil.Create24From(v);
            var b32 = BytesUtil.Create32From(v);
            var b48 = BytesUtil.Create48From(v);
            var b64 = BytesUtil.Create64From(v);
            var b96 = BytesUtil.Create96From(v);
            var b128 = BytesUtil.Create128From(v);
            var b256 = BytesUtil.Create256From(v);
            AssertStored(b16, v); AssertStored(b24, v); AssertStored(b32, v); AssertStored(b48, v);
            AssertStored(b64, v); AssertStored(b96, v); AssertStored(b128, v); AssertStored(b256, v);
            Assert.Equal(v, b16.Get<long>()); Assert.Equal(v, b24.Get<long>()); Assert.Equal(v, b32.Get<long>());
            Assert.Equal(v, b48.Get<long>()); Assert.Equal(v, b64.Get<long>()); Assert.Equal(v, b96.Get<long>());
            Assert.Equal(v, b128.Get<long>()); Assert.Equal(v, b256.Get<long>());

            // -2 as a short is FFFE. Read as a 4-byte int, the upper two bytes are zero, so the
            // result is 0xFFFE, not -2.
            var b4 = BytesUtil.Create4From((short)-2);
            Assert.Equal((short)-2, b4.Get<short>());
            Assert.Equal(0xFFFE, b4.Get<int>());
            // Set writes the caller's block and keeps the bytes past the value.
            var b2 = new Bytes2();
            b2.Set((ushort)0xBEEF);
            Assert.Equal((ushort)0xBEEF, b2.Get<ushort>());
            var b512 = new Bytes512();
            // Copying the 256-byte block fills the first 256 bytes of b512. Writing the short 7
            // then replaces only the low two bytes, 88 77, with 07 00, so the long reads
            // 0x1122334455660007 and the rest stays zero.
            b512.Set(b256);
            b512.Set((short)7);
            AssertStored(b512, 0x1122334455660007);
        }

        private static void AssertFullMask<T>() where T : unmanaged, IBytes
        {
            // Inverting an all-zero block sets every bit. The result must keep the block size and
            // print one '1' per bit.
            var all = BytesBitmaskUtil.Inverted(new T());
            Assert.Equal(sizeof(T), all.size);
            Assert.Equal(new string('1', sizeof(T) * 8), BytesBitmaskUtil.ToBitString(all));
        }

        [Fact]
        public void BitmaskOperations()
        {
            var a = BytesUtil.Create4From(0b1100u);
            var b = BytesUtil.Create4From(0b1010u);
            Bytes4 and = BytesBitmaskUtil.And(a, b), or = BytesBitmaskUtil.Or(a, b);
            // The operations return new blocks, and a is read again below to show it is unchanged.
            Bytes4 xor = BytesBitmaskUtil.Xor(a, b), inverted = BytesBitmaskUtil.Inverted(a);
            Assert.Equal(0b1000u, and.Get<uint>());
            Assert.Equal(0b1110u, or.Get<uint>());
            Assert.Equal(0b0110u, xor.Get<uint>());
            Assert.Equal(~0b1100u, inverted.Get<uint>());
            Assert.Equal(0b1100u, a.Get<uint>());
            // SharesBits is true when any bit is set in both blocks: 1100 and 1010 share bit 3.
            Assert.True(BytesBitmaskUtil.SharesBits(a, b));
            Assert.False(BytesBitmaskUtil.SharesBits(a, BytesUtil.Create4From(0b0011u)));

            var mask = new Bytes512();
            Assert.False(BytesBitmaskUtil.HasSetBits(mask));
            // Bit 4095 is the last of the 512 * 8 bits.
            BytesBitmaskUtil.SetBit(ref mask, 4095);
            Assert.True(BytesBitmaskUtil.HasSetBits(mask));
            Assert.True(BytesBitmaskUtil.IsBitSet(mask, 4095));
            Assert.False(BytesBitmaskUtil.IsBitSet(mask, 4094));
            BytesBitmaskUtil.UnsetBit(ref mask, 4095);
            Assert.False(BytesBitmaskUtil.HasSetBits(mask));

            var small = new Bytes2();
            BytesBitmaskUtil.SetBit(ref small, 0);
            // Bit 11 is bit 3 of the second byte, 0x08. Bit 12 is set and then cleared, which
            // leaves that byte at 0x08.
            BytesBitmaskUtil.SetBit(ref small, 11);
            BytesBitmaskUtil.SetBit(ref small, 12);
            BytesBitmaskUtil.UnsetBit(ref small, 12);
            Assert.Equal(0x01, small.byte0000);
            Assert.Equal(0x08, small.byte0001);
            Assert.True(BytesBitmaskUtil.IsBitSet(small, 11));
            // ToBitString writes bit 0 first, so bits 0 and 11 appear as the first and twelfth
            // characters.
            Assert.Equal("1000000000010000", BytesBitmaskUtil.ToBitString(small));

            AssertFullMask<Bytes2>(); AssertFullMask<Bytes4>(); AssertFullMask<Bytes8>(); AssertFullMask<Bytes16>();
            AssertFullMask<Bytes24>(); AssertFullMask<Bytes32>(); AssertFullMask<Bytes48>(); AssertFullMask<Bytes64>();
            AssertFullMask<Bytes96>(); AssertFullMask<Bytes128>(); AssertFullMask<Bytes256>(); AssertFullMask<Bytes512>();
        }
    }
}
