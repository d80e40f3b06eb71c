/*
 * Defines a 24-byte value from three Bytes8 blocks at offsets 0, 8 and 16, which fill the declared
 * size with no gaps. Its size property reports 24.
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
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    public struct Bytes24 : IBytes
    {
        [FieldOffset(0)] public Bytes8 byte0000;
        [FieldOffset(8)] public Bytes8 byte0008;
        [FieldOffset(16)] public Bytes8 byte0016;

        
        public int size { get { return 24; } }
    }
}
