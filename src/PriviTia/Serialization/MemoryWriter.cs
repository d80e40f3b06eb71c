/*
 * Appends raw bytes to a NativeList<byte> that the writer allocates and owns, with the list length
 * counting bytes written. Dispose frees that list, so a MemoryReader given these bytes must finish
 * first.
 */
using Unity.Collections;
using Unity.Jobs;

namespace PriviTia.Serialization
{
	public struct MemoryWriter : IBinaryWriter
	{
		public NativeList<byte> bytes;

		public int bytesWritten => bytes.Length;

		public int traceOffset;

		//=========================================================================

		public MemoryWriter(int capacity, Allocator allocator)
		{
			bytes = new NativeList<byte>(capacity, allocator);
			traceOffset = 0;
		}

		public MemoryWriter(Allocator allocator)
		{
			bytes = new NativeList<byte>(allocator);
			traceOffset = 0;
		}

		public unsafe void WriteBytes(void* source, int numOfBytes)
		{
			bytes.AddRange(source, numOfBytes);
		}

		//=========================================================================

		public void Clear()
		{
			// Resets the length to zero but keeps the allocation for reuse.
			bytes.Clear();
		}

		public void Dispose()
		{
			bytes.Dispose();
		}

		public JobHandle Dispose(JobHandle handle)
		{
			return bytes.Dispose(handle);
		}
	}
}
