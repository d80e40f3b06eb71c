/*
 * A fixed 48-byte value made of a Bytes32 at offset 0 and a Bytes16 at 32.
 */
using System.Runtime.InteropServices;

namespace PriviTia {
	[System.Serializable]
	[StructLayout(LayoutKind.Explicit, Size = byteCount)]
	public struct Bytes48 : IBytes {
		public const int byteCount = 48;

		[FieldOffset(0)] public Bytes32 byte0000;
		[FieldOffset(32)] public Bytes16 byte0032;

		public int size => byteCount;
	}
}
