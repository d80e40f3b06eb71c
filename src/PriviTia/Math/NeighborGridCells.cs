/*
 * Bit flags for the four side neighbors, which can be combined; for example, Up|Left is 9.
 */
using System;

namespace PriviTia.Math
{
    [Flags]
    public enum NeighborGridCells : byte
    {
        None = 0,
        Up = 1 << 0,
        Right = 1 << 1,
        Down = 1 << 2,
        Left = 1 << 3
    }
}
