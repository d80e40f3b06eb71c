/*
 * A fixed 96-byte value made of a Bytes64 at offset 0 and a Bytes32 at 64.
 */
using System.Runtime.InteropServices;

namespace PriviTia {
	[System.Serializable]
	[StructLayout(LayoutKind.Explicit, Size = byteCount)]
	public struct Bytes96 : IBytes {
		public const int byteCount = 96;

		[FieldOffset(0)] public Bytes64 byte0000;
		[FieldOffset(64)] public Bytes32 byte0064;
		
		public int size => byteCount;
	}
}
