/*
 * Defines a 4-byte value with one named byte at each offset from 0 to 3, matching the explicit
 * Size of 4. The size property returns that same count, so the two must change together.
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
    [StructLayout(LayoutKind.Explicit, Size = 4)]
    public struct Bytes4 : IBytes
    {
        [FieldOffset(0)] public byte byte0000;
        [FieldOffset(1)] public byte byte0001;
        [FieldOffset(2)] public byte byte0002;
        [FieldOffset(3)] public byte byte0003;
        
        
        public int size { get { return 4; } }
    }
}
