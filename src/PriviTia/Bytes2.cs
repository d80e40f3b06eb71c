/*
 * Defines a 2-byte value whose two bytes sit at explicit offsets 0 and 1, so the struct is exactly
 * 2 bytes, and size returns that count.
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
    [StructLayout(LayoutKind.Explicit, Size = 2)]
    public struct Bytes2 : IBytes
    {
        [FieldOffset(0)] public byte byte0000;
        [FieldOffset(1)] public byte byte0001;
        
        
        public int size { get { return 2; } }
    }
}
