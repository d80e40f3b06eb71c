/*
 * Defines an 8-byte value with one named byte at each offset from 0 to 7. The 16- and 24-byte
 * structs build on it by nesting it at multiples of 8.
 */
using System;
using System.Runtime.InteropServices;
using Unity.Burst.CompilerServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace PriviTia
{
    [Serializable]
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    public struct Bytes8 : IBytes
    {
        [FieldOffset(0)] public byte byte0000;
        [FieldOffset(1)] public byte byte0001;
        [FieldOffset(2)] public byte byte0002;
        [FieldOffset(3)] public byte byte0003;
        [FieldOffset(4)] public byte byte0004;
        [FieldOffset(5)] public byte byte0005;
        [FieldOffset(6)] public byte byte0006;
        [FieldOffset(7)] public byte byte0007;
        
        
        /// <summary>
        /// Must stay equal to the Size given in the StructLayout attribute.
        /// </summary>
        public int size { get { return 8; } }
    }
}
