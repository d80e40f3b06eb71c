/*
 * Bitwise operations on fixed-size byte blocks of any unmanaged IBytes type, treating each block
 * as a set of bits. And, Or, Xor and Inverted read the parameter copies byte by byte through their
 * raw addresses and write each result into a new zeroed block. The single-bit methods find bit n
 * at byte n/8 and position n%8, counting from the least significant bit. SharesBits and
 * ToBitString are built from And, HasSetBits and IsBitSet.
 */
using System.Text;
using Unity.Collections.LowLevel.Unsafe;

namespace PriviTia
{
    public static class BytesBitmaskUtil
    {
        public static T And<T>(T bytes1, T bytes2) where T : unmanaged, IBytes
        {
            T result = new T();

            unsafe
            {
                // The loop length comes from bytes1.size, and bytes2 is read at the same offsets.
                // Both parameters are copies, so the caller's blocks stay unchanged.
                for (int i = 0; i < bytes1.size; i++)
                {
                    byte b1 = UnsafeUtility.ReadArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes1), i);
                    byte b2 = UnsafeUtility.ReadArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes2), i);
                    byte r = (byte)(b1 & b2);
                    UnsafeUtility.WriteArrayElement<byte>(UnsafeUtility.AddressOf(ref result), i, r);
                }
            }
            
            return result;
        }

        public static T Or<T>(T bytes1, T bytes2) where T : unmanaged, IBytes
        {
            T result = new T();

            unsafe
            {
                for (int i = 0; i < bytes1.size; i++)
                {
                    byte b1 = UnsafeUtility.ReadArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes1), i);
                    byte b2 = UnsafeUtility.ReadArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes2), i);
                    byte r = (byte)(b1 | b2);
                    UnsafeUtility.WriteArrayElement<byte>(UnsafeUtility.AddressOf(ref result), i, r);
                }
            }
            
            return result;
        }

        public static T Xor<T>(T bytes1, T bytes2) where T : unmanaged, IBytes
        {
            T result = new T();

            unsafe
            {
                for (int i = 0; i < bytes1.size; i++)
                {
                    byte b1 = UnsafeUtility.ReadArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes1), i);
                    byte b2 = UnsafeUtility.ReadArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes2), i);
                    byte r = (byte)(b1 ^ b2);
                    UnsafeUtility.WriteArrayElement<byte>(UnsafeUtility.AddressOf(ref result), i, r);
                }
            }
            
            return result;
        }

        public static T Inverted<T>(T bytes) where T : unmanaged, IBytes
        {
            T result = new T();

            unsafe
            {
                // Flips every bit of every byte. An all-zero block becomes all 0xFF.
                for (int i = 0; i < bytes.size; i++)
                {
                    byte b = UnsafeUtility.ReadArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes), i);
                    b = (byte)~b;
                    UnsafeUtility.WriteArrayElement<byte>(UnsafeUtility.AddressOf(ref result), i, b);
                }
            }
            
            return result;
        }
        
        public static void SetBit<T>(ref T bytes, int bit) where T : unmanaged, IBytes
        {
            // Valid bits run from 0 to size*8-1. For example, bit 11 is in byte 1 at position 3,
            // so that byte is ORed with 0x08.
            int byteIndex = bit / 8;
            int bitIndex = bit % 8;
            
            unsafe
            {
                byte byteVal = UnsafeUtility.ReadArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes), byteIndex);
                byteVal |= (byte)(1 << bitIndex);
                
                UnsafeUtility.WriteArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes), byteIndex, byteVal);
            }
        }
        
        public static void UnsetBit<T>(ref T bytes, int bit) where T : unmanaged, IBytes
        {
            int byteIndex = bit / 8;
            int bitIndex = bit % 8;
            
            unsafe
            {
                byte byteVal = UnsafeUtility.ReadArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes), byteIndex);
                // The mask clears only the chosen bit. Bit 3 ANDs its byte with 0xF7.
                byteVal &= (byte)~(1 << bitIndex);
                
                UnsafeUtility.WriteArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes), byteIndex, byteVal);
            }
        }
        
        public static bool IsBitSet<T>(T bytes, int bit) where T : unmanaged, IBytes
        {
            int byteIndex = bit / 8;
            int bitIndex = bit % 8;
            
            unsafe
            {
                byte byteVal = UnsafeUtility.ReadArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes), byteIndex);
                // The masked value is an int, so it is greater than zero exactly when the bit is
                // set.
                return (byteVal & (1 << bitIndex)) > 0;
            }
        }
        
        public static bool SharesBits<T>(T bytes, T other) where T : unmanaged, IBytes
        {
            // True when at least one bit is set in both blocks.
            return HasSetBits(And(bytes, other));
        }

        public static bool HasSetBits<T>(T bytes) where T : unmanaged, IBytes
        {
            unsafe
            {
                for (int i = 0; i < bytes.size; i++)
                {
                    byte b = UnsafeUtility.ReadArrayElement<byte>(UnsafeUtility.AddressOf(ref bytes), i);
                    // Stops at the first nonzero byte. An all-zero block returns false.
                    if (b != 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        public static string ToBitString<T>(T bytes) where T : unmanaged, IBytes
        {
            var builder = new StringBuilder();
            // Bit 0 is printed first, so each byte appears from low bit to high bit. For example,
            // a single byte 0x01 prints as "10000000".
            for (int i = 0; i < bytes.size*8; i++)
            {
                builder.Append(IsBitSet(bytes, i) ? "1" : "0");
            }

            return builder.ToString();
        }
    }
}
