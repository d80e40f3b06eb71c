/*
 * A fixed 256-byte value made of two Bytes128 halves, at offsets 0 and 128.
 */
using System.Runtime.InteropServices;

namespace PriviTia {
	[System.Serializable]
	[StructLayout(LayoutKind.Explicit, Size = byteCount)]
	public struct Bytes256 : IBytes {
		public const int byteCount = 256;

		[FieldOffset(0)] public Bytes128 byte0000;
		[FieldOffset(128)] public Bytes128 byte0128;
		
		public int size => byteCount;
	}
}
