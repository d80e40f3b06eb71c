/*
 * A fixed 64-byte value made of two Bytes32 halves, at offsets 0 and 32.
 */
using System.Runtime.InteropServices;

namespace PriviTia {
	[System.Serializable]
	[StructLayout(LayoutKind.Explicit, Size = byteCount)]
	public struct Bytes64 : IBytes {
		public const int byteCount = 64;

		[FieldOffset(0)] public Bytes32 byte0000;
		[FieldOffset(32)] public Bytes32 byte0032;
		
		public int size => byteCount;
	}
}
