/*
 * Throws if a serializable already reports isCreated before deserialization; the check and its
 * calls exist only with ENABLE_GG_SAFETY_CHKS defined.
 */
using System.Diagnostics;

namespace PriviTia.Serialization
{
	public static class SerializationUtil
	{
		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyIsntCreated<T>(T serializable) where T : struct, IGGSerializableBase
		{
			if (serializable.isCreated)
			{
				throw new System.InvalidOperationException(
					"Type is considered created! IGGSerializables need to not be created before deserialization");
			}
		}
	}
}
