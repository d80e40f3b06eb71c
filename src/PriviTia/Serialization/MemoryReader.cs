/*
 * Reads bytes sequentially from a NativeList<byte> that the caller owns and passes in through
 * SetBytes. The read position lives in _position, which the constructor allocates and Dispose
 * frees, while the byte list is never disposed here. Each read checks the bounds with
 * CheckCanAdvance and then moves the position forward, and the generic ReadValue and AdvanceValue
 * helpers go through the IBinaryReader extension methods.
 */
using PriviTia.Containers;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace PriviTia.Serialization
{
	public struct MemoryReader : IBinaryReader
	{
		public NativeList<byte> bytes;

		public int bytesRead => _position.GetValue();

		public int position
		{
			get => _position.GetValue();
			set => _position.SetValue(value);
		}

		//=================================================

		public bool isDone => bytesRead >= bytes.Length;

		public int traceOffset;

		private NativeItem<int> _position;

		//=========================================================================

		public MemoryReader(Allocator allocator)
		{
			_position = new NativeItem<int>(allocator);
			// No data is attached yet, so SetBytes must be called before any read.
			bytes = default;
			traceOffset = 0;
		}

		public void SetBytes(NativeList<byte> bytes) => SetBytes(bytes, 0);

		public void SetBytes(NativeList<byte> bytes, int position)
		{
			this.bytes = bytes;
			_position.SetValue(position);
		}

		public bool CheckCanAdvance(int numOfBytes)
		{
			// The negative-sum test catches int overflow, for example position 10 plus
			// int.MaxValue wrapping below zero.
			if(numOfBytes < 0 || (position + numOfBytes) > bytes.Length || (position + numOfBytes) < 0)
			{
				Debug.LogError($"Tried to read position {(position + numOfBytes)} beyond total number of bytes {bytes.Length}");
				return false;
			}
			return true;
		}

		//=========================================================================

		public unsafe void ReadBytes(void* destination, int numOfBytes)
		{
			if(CheckCanAdvance(numOfBytes))
			{
				UnsafeUtility.MemCpy(destination, (byte*)bytes.GetUnsafeReadOnlyPtr() + position, numOfBytes);
			}
			// The position advances even when the check fails and nothing is copied, so isDone
			// turns true and later reads also fail the check.
			_position.SetValue(position + numOfBytes);
		}

		public T ReadValue<T>()
			where T : struct
		{
			return this.ReadValue<MemoryReader, T>();
		}

		public void AdvancePosition(int numOfBytes)
		{
			CheckCanAdvance(numOfBytes);
			_position.SetValue(position + numOfBytes);
		}

		public void AdvanceValue<T>()
			where T : struct
		{
			this.AdvanceValue<MemoryReader, T>();
		}

		public unsafe void* GetUnsafeReadOnlyPositionPtr()
		{
			return (byte*)bytes.GetUnsafeReadOnlyPtr() + position;
		}

		//=========================================================================

		public void Dispose()
		{
			_position.Dispose();
		}

		public JobHandle Dispose(JobHandle handle)
		{
			return _position.Dispose(handle);
		}
	}
}
