/*
 * A fixed 128-byte value made of two Bytes64 halves, at offsets 0 and 64.
 */
using System.Runtime.InteropServices;

namespace PriviTia {
	[System.Serializable]
	[StructLayout(LayoutKind.Explicit, Size = byteCount)]
	public struct Bytes128 : IBytes {
		public const int byteCount = 128;

		[FieldOffset(0)] public Bytes64 byte0000;
		[FieldOffset(64)] public Bytes64 byte0064;
		
		public int size => byteCount;
	}
}
