/*
 * A fixed 512-byte value made of two Bytes256 halves, at offsets 0 and 256.
 */
using System.Runtime.InteropServices;

namespace PriviTia {
	[System.Serializable]
	[StructLayout(LayoutKind.Explicit, Size = byteCount)]
	public struct Bytes512 : IBytes {
		public const int byteCount = 512;

		[FieldOffset(0)] public Bytes256 byte0000;
		[FieldOffset(256)] public Bytes256 byte0256;
		
		public int size => byteCount;
	}
}
