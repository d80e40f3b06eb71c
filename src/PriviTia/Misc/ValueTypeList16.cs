/*
 * A fixed-capacity list of up to 16 value-type items stored inline in sixteen serialized fields,
 * so the whole list is a single struct with no separate storage allocation. Every element access
 * treats _value0 as the start of a contiguous array and reads or writes by slot through
 * UnsafeUtility. _count marks how many leading slots are in use: Add and Insert throw
 * ValueTypeListFull at 16, Insert and RemoveAt shift the tail with MemMove to keep order, and
 * UnstableRemoveAt fills the gap from the last item. Equality compares raw bytes of the used
 * slots, while hashing combines each item's own hash code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PriviTia.Misc
{
	[Serializable]
	[DebuggerDisplay("Length = {Count}")]
	public unsafe struct ValueTypeList16<T> : IEquatable<ValueTypeList16<T>>, IValueTypeList<T>
		where T : struct
	{
		[SerializeField]
		private T _value0;
		[SerializeField]
		private T _value1;
		[SerializeField]
		private T _value2;
		[SerializeField]
		private T _value3;
		[SerializeField]
		private T _value4;
		[SerializeField]
		private T _value5;
		[SerializeField]
		private T _value6;
		[SerializeField]
		private T _value7;
		[SerializeField]
		private T _value8;
		[SerializeField]
		private T _value9;
		[SerializeField]
		private T _value10;
		[SerializeField]
		private T _value11;
		[SerializeField]
		private T _value12;
		[SerializeField]
		private T _value13;
		[SerializeField]
		private T _value14;
		[SerializeField]
		private T _value15;

		public const int MAX_SIZE = 16;
		public int maxSize => MAX_SIZE;

		/// <summary>
		/// Reads or writes slot index counted from _value0 without checking it against Count or
		/// MAX_SIZE, so callers must keep index within 0..15, and slots at or beyond Count still
		/// hold whatever was last written there.
		/// </summary>
		public T this[int index]
		{
			get => UnsafeUtility.ReadArrayElement<T>(UnsafeUtility.AddressOf(ref _value0), index);
			set => UnsafeUtility.WriteArrayElement(UnsafeUtility.AddressOf(ref _value0), index, value);
		}

		// IList Impl

		[SerializeField]
		private int _count;

		private const int HASHCODE_MULTIPLIER = 397;
		private const int NO_INDEX = -1;

		public int Count => _count;
		public bool IsReadOnly => false;


		public bool IsFull => _count == MAX_SIZE;
		public int MaxSize => MAX_SIZE;

		public ValueTypeList16(T[] arr)
		{
			// A struct constructor must assign every field before calling an instance method, so
			// the struct is zeroed first, leaving Count at 0 before AddRange runs.
			this = default;
			AddRange(arr);
		}

		public ValueTypeList16(List<T> list)
		{
			this = default;
			AddRange(list);
		}


		public IEnumerator<T> GetEnumerator()
		{
			for(int i = 0; i < _count; i++)
			{
				yield return this[i];
			}
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();


		/// <summary>
		/// Appends at slot _count; with 16 items already stored it throws before writing, so Count
		/// never exceeds 16.
		/// </summary>
		public void Add(T item)
		{
			if(IsFull) { throw new ValueTypeListFull(); }
			UnsafeUtility.WriteArrayElement(UnsafeUtility.AddressOf(ref _value0), _count, item);
			_count++;
		}

		/// <summary>
		/// Adds items one at a time, so an array longer than the free space throws partway and
		/// keeps the items already added.
		/// </summary>
		public void AddRange(T[] arr)
		{
			for(int i = 0, count = arr.Length; i < count; i++)
			{
				Add(arr[i]);
			}
		}

		public void AddRange(List<T> list)
		{
			for(int i = 0, count = list.Count; i < count; i++)
			{
				Add(list[i]);
			}
		}
		/// <summary>
		/// Only resets the count; the old values stay in the slots until overwritten.
		/// </summary>
		public void Clear()
		{
			_count = 0;
		}

		public bool Contains(T item) => IndexOf(item) != NO_INDEX;

		/// <summary>
		/// The destination must have room for Count items starting at arrayIndex.
		/// </summary>
		public void CopyTo(T[] array, int arrayIndex)
		{
			var spanStart = UnsafeUtility.AddressOf(ref _value0);
			for(int i = 0; i < _count; i++)
			{
				array[arrayIndex + i] = UnsafeUtility.ReadArrayElement<T>(spanStart, i);
			}
		}

		public bool Remove(T item)
		{
			int index = IndexOf(item);
			if(index != NO_INDEX)
			{
				RemoveAt(index);
				return true;
			}
			return false;
		}

		public int IndexOf(T item)
		{
			for(int i = 0; i < _count; i++)
			{
				if(item.StructCmp(this[i]))
				{
					return i;
				}
			}
			return NO_INDEX;
		}

		/// <summary>
		/// The Conditional attribute drops calls unless the symbol is defined, and BurstDiscard
		/// strips the body from Burst-compiled code.
		/// </summary>
		[BurstDiscard, Conditional("ENABLE_GG_SAFETY_CHKS")]
		public void CheckNoPadding()
		{
			if(!TypeVerifyUtil.HasNoPadding<T>())
			{
				throw new InvalidOperationException($"{typeof(T)} contains padding, can't get index! Padding Count: {TypeVerifyUtil.GetPaddingCount<T>()}");
			}
		}

		/// <summary>
		/// Inserting at index equal to Count moves zero bytes and simply appends.
		/// </summary>
		public void Insert(int index, T item)
		{
			if(IsFull) { throw new ValueTypeListFull(); }
			int byteSize = UnsafeUtility.SizeOf<T>();
			byte* basePointer = (byte*)UnsafeUtility.AddressOf(ref _value0) + index * byteSize;
			// Shifts items index to Count-1 up one slot before writing. For example, with Count 3,
			// Insert(1) moves 2 items of SizeOf<T> bytes each.
			UnsafeUtility.MemMove(basePointer + byteSize, basePointer, byteSize * (_count - index));
			// The count is raised before the indexer write so the new item falls inside the used
			// range.
			_count++;
			this[index] = item;
		}

		/// <summary>
		/// With Count 3, RemoveAt(0) moves 2 items down one slot, and RemoveAt(2) moves 0 bytes.
		/// </summary>
		public void RemoveAt(int index)
		{
			int byteSize = UnsafeUtility.SizeOf<T>();
			byte* destination = (byte*)UnsafeUtility.AddressOf(ref _value0) + index * byteSize;
			byte* source = destination + byteSize;
			UnsafeUtility.MemMove(destination, source, byteSize * (_count - index - 1));
			_count--;
		}

		/// <summary>
		/// Copies the last item into the removed slot, so item order is not kept.
		/// </summary>
		public void UnstableRemoveAt(int index)
		{
			this[index] = this[_count - 1];
			_count--;
		}

		/// <summary>
		/// Compares only the first Count items byte for byte, so slots past Count are ignored and
		/// two empty lists are equal.
		/// </summary>
		public bool Equals(ValueTypeList16<T> other)
		{
			if(_count != other._count) { return false; }
			var pointerStart = UnsafeUtility.AddressOf(ref _value0);
			var otherPointerStart = UnsafeUtility.AddressOf(ref other._value0);
			return UnsafeUtility.MemCmp(pointerStart, otherPointerStart, (_count * UnsafeUtility.SizeOf<T>())) == 0;
		}

		/// <summary>
		/// With item hashes a and b the result is (a * 397) ^ b, and an empty list hashes to 0.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 0;
			var pointerStart = UnsafeUtility.AddressOf(ref _value0);
			for(int i = 0; i < _count; i++)
			{
				var value = UnsafeUtility.ReadArrayElement<T>(pointerStart, i);
				hashCode = (hashCode * HASHCODE_MULTIPLIER) ^ (value.GetHashCode());
			}
			return hashCode;
		}
	}

	public class ValueTypeListFull : Exception
	{
		public ValueTypeListFull() { }
	}
}
