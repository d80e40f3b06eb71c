/*
 * A fixed 32-byte value made of two Bytes16 halves, at offsets 0 and 16.
 */
using System.Runtime.InteropServices;

namespace PriviTia {
	[System.Serializable]
	[StructLayout(LayoutKind.Explicit, Size = byteCount)]
	public struct Bytes32 : IBytes {
		public const int byteCount = 32;

		[FieldOffset(0)] public Bytes16 byte0000;
		[FieldOffset(16)] public Bytes16 byte0016;
		
		public int size => byteCount;
	}
}
