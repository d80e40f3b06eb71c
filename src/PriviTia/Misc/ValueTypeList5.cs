/*
 * Keeps up to five structs in five fields plus a count and exposes them through IList<T> as one
 * contiguous array indexed from _value0. Unlike the sibling lists, it carries no Unity
 * serialization attributes. Add and Insert fill or open slots from the front, and RemoveAt closes
 * gaps by moving bytes, so live items always occupy slots 0..Count-1. Equality, hashing and
 * IndexOf work on that prefix alone, and IndexOf also backs Contains and Remove.
 */
using System;
using System.Collections.Generic;
using Unity.Collections.LowLevel.Unsafe;
using JetBrains.Annotations;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using BurstDiscardAttribute = Unity.Burst.BurstDiscardAttribute;

namespace PriviTia.Misc
{
    [DebuggerDisplay("Length = {Count}")]
    public struct ValueTypeList5<T> : IEquatable<ValueTypeList5<T>>, IList<T> where T : struct
    {
        /// <summary>
        /// This is the base of the element array, and the following fields must stay in declaration
        /// order for indexing to reach them.
        /// </summary>
        private T _value0;
        private T _value1;
        private T _value2;
        private T _value3;
        private T _value4;

        /// <summary>
        /// Does no range or count check; index must lie in 0..4, and slots beyond Count keep stale
        /// values.
        /// </summary>
        public unsafe T this[int index]
        {
            get
            {
                return UnsafeUtility.ReadArrayElement<T>(UnsafeUtility.AddressOf(ref _value0), index);
            }
            set
            {
                UnsafeUtility.WriteArrayElement(UnsafeUtility.AddressOf(ref _value0), index, value);
            }
        }

        public const int MAX_SIZE = 5;

        /// <summary>
        /// Number of live items; IsFull compares it with MAX_SIZE to stop Add and Insert at five.
        /// </summary>
        private int _count;

        #region getters

        public int Count
        {
            get
            {
                return _count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool IsFull
        {
            get
            {
                return _count == MAX_SIZE;
            }
        }

        public int MaxSize
        {
            get
            {
                return MAX_SIZE;
            }
        }

        #endregion

        #region constructors

        public ValueTypeList5([NotNull] T[] arr)
        {
            // Zeroes all five slots and the count, as a struct constructor must assign every
            // field.
            this = default(ValueTypeList5<T>);

            // Each item goes through Add, so more than five items throw ValueTypeListFull.
            AddRange(arr);
        }

        public ValueTypeList5([NotNull] List<T> list)
        {
            this = default(ValueTypeList5<T>);

            AddRange(list);
        }

        #endregion

        #region IList

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < _count; ++i)
                yield return this[i];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Appends at slot Count and increments it; a full list throws ValueTypeListFull with no
        /// change.
        /// </summary>
        public unsafe void Add([NotNull] T item)
        {
            if (IsFull)
                throw new ValueTypeListFull();

            UnsafeUtility.WriteArrayElement(UnsafeUtility.AddressOf(ref _value0), _count, item);

            _count++;
        }

        public void AddRange([NotNull] T[] arr)
        {
            int len = arr.Length;

            for (int i = 0; i < len; ++i)
                Add(arr[i]);
        }

        public void AddRange([NotNull] List<T> list)
        {
            int len = list.Count;

            for (int i = 0; i < len; ++i)
                Add(list[i]);
        }

        /// <summary>
        /// Only the count changes, so old values remain in the slots but are no longer live.
        /// </summary>
        public void Clear()
        {
            _count = 0;
        }

        public bool Contains([NotNull] T item)
        {
            return IndexOf(item) != NO_INDEX;
        }

        /// <summary>
        /// Copies the live items in order. The destination needs Count free positions from
        /// arrayIndex, or the array indexer throws partway through.
        /// </summary>
        public unsafe void CopyTo([NotNull] T[] array, int arrayIndex)
        {
            void* ptr = UnsafeUtility.AddressOf(ref _value0);

            for (int i = 0; i < _count; ++i)
                array[arrayIndex + i] = UnsafeUtility.ReadArrayElement<T>(ptr, i);
        }

        public bool Remove([NotNull] T item)
        {
            int index = IndexOf(item);
            if (index != NO_INDEX)
            {
                RemoveAt(index);
                return true;
            }

            return false;
        }

        #endregion

        #region IList<T>

        /// <summary>
        /// Scans slots 0..Count-1 with MemUtil.StructCmp and returns the first hit, or -1 on no
        /// match or an empty list.
        /// </summary>
        public int IndexOf([NotNull] T item)
        {
            for (int i = 0; i < _count; ++i)
                if (MemUtil.StructCmp(item, this[i]))
                    return i;
            return NO_INDEX;
        }

        /// <summary>
        /// Reports padding in T through TypeVerifyUtil. Calls disappear without
        /// ENABLE_GG_SAFETY_CHKS and are discarded under Burst.
        /// </summary>
        [BurstDiscard, Conditional("ENABLE_GG_SAFETY_CHKS")]
        public void CheckNoPadding()
        {
            if (!TypeVerifyUtil.HasNoPadding<T>())
                throw new InvalidOperationException($"{typeof(T)} contains padding, can't get index! Padding Count: {TypeVerifyUtil.GetPaddingCount<T>()}");
        }

        /// <summary>
        /// The index may range over 0..Count. For example, with items a b, Insert(0, x) shifts both
        /// up one slot, then stores x, giving x a b.
        /// </summary>
        public unsafe void Insert(int index, [NotNull] T item)
        {
            if (IsFull)
                throw new ValueTypeListFull();

            int sizeOfT = UnsafeUtility.SizeOf<T>();
            byte* ptr = ((byte*)UnsafeUtility.AddressOf(ref _value0)) + index * sizeOfT;

            // Shifts the tail up one slot before the count grows; MemMove handles the overlap.
            UnsafeUtility.MemMove(ptr + sizeOfT, ptr, sizeOfT * (_count - index));

            _count++;

            this[index] = item;
        }

        /// <summary>
        /// Closes the gap by moving later items down. With Count 5, RemoveAt(4) moves nothing and
        /// just drops the count.
        /// </summary>
        public unsafe void RemoveAt(int index)
        {
            int sizeOfT = UnsafeUtility.SizeOf<T>();

            byte* ptr = ((byte*)UnsafeUtility.AddressOf(ref _value0)) + index * sizeOfT;

            void* src = ptr + sizeOfT;

            UnsafeUtility.MemMove(ptr, src, sizeOfT * (_count - index - 1));

            _count--;
        }

        /// <summary>
        /// Overwrites index with the last live item in a single copy, so order changes but no
        /// shifting is done.
        /// </summary>
        public void UnstableRemoveAt(int index)
        {
            this[index] = this[_count - 1];

            _count--;
        }

        #endregion

        #region object

        /// <summary>
        /// Compares counts, then the bytes of the first Count slots only.
        /// </summary>
        public unsafe bool Equals(ValueTypeList5<T> other)
        {
            if (_count != other._count)
                return false;

            return UnsafeUtility.MemCmp(UnsafeUtility.AddressOf(ref _value0), UnsafeUtility.AddressOf(ref other._value0), _count * UnsafeUtility.SizeOf<T>()) == 0;
        }

        /// <summary>
        /// Combines live item hashes as h = h*397 ^ itemHash from 0. For example, hashes 1 then 1
        /// give 1, then 397 ^ 1 = 396.
        /// </summary>
        public override unsafe int GetHashCode()
        {
            int hashCode = 0;

            void* p = UnsafeUtility.AddressOf(ref _value0);
            for (int i = 0; i < _count; ++i)
            {
                T item = UnsafeUtility.ReadArrayElement<T>(p, i);

                hashCode = (hashCode * HASHCODE_MULTIPLIER) ^ item.GetHashCode();
            }

            return hashCode;
        }

        private const int HASHCODE_MULTIPLIER = 397;

        #endregion

        private const int NO_INDEX = -1;
    }
}
