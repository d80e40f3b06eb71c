/*
 * Defines a fixed 16-byte value made of two Bytes8 halves at explicit offsets 0 and 8. Its size
 * property returns the same 16 as the declared layout.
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
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct Bytes16 : IBytes
    {
        [FieldOffset(0)] public Bytes8 byte0000;
        [FieldOffset(8)] public Bytes8 byte0008;
        
        
        public int size { get { return 16; } }
    }
}
