/*
 * Tests whether two enum values share any set bit. Each value is reinterpreted as an unsigned
 * integer of the enum's size; sizes other than 1, 2, 4 or 8 bytes throw.
 */
namespace PriviTia
{
	public static class EnumUtil
	{
		public static bool HasFlag<TEnum>(TEnum lhs, TEnum rhs) where TEnum : unmanaged, System.Enum
		{
			unsafe
			{
				switch(sizeof(TEnum))
				{
					// For example, flags 0b0110 and 0b0010 share bit 1, so the result is true. A
					// rhs of zero always gives false.
					case 1: return (*(byte*)&lhs & *(byte*)&rhs) > 0;
					case 2: return (*(ushort*)&lhs & *(ushort*)&rhs) > 0;
					case 4: return (*(uint*)&lhs & *(uint*)&rhs) != 0;
					case 8: return (*(ulong*)&lhs & *(ulong*)&rhs) != 0;
					default: throw new System.Exception($"Size {sizeof(TEnum)} of enum {typeof(TEnum)} does not match a known Enum backing type.");
				}
			}
		}
	}
}
