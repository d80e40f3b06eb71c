/*
 * Keeps a fixed-capacity list of up to two structs in plain fields plus a count, so it can be
 * copied, serialized by Unity and embedded in other value types. Every element access takes the
 * address of _value0 and indexes raw memory from it, treating the item fields as one contiguous
 * array. _count marks how many leading slots are live. Add, Insert and both removals keep live
 * items packed at slots 0..Count-1, and equality, hashing, search and enumeration look only at
 * that prefix.
 */
using System;
using System.Collections.Generic;
using Unity.Collections.LowLevel.Unsafe;
using JetBrains.Annotations;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using BurstDiscardAttribute = Unity.Burst.BurstDiscardAttribute;

namespace PriviTia.Misc
{
    [Serializable, DebuggerDisplay("Length = {Count}")]
    public struct ValueTypeList2<T> : IEquatable<ValueTypeList2<T>>, IValueTypeList<T> where T : struct
    {
        /// <summary>
        /// This is the base address for all element pointer arithmetic, so the item fields must
        /// stay declared in slot order.
        /// </summary>
        [SerializeField]
        private T _value0;

        [SerializeField]
        private T _value1;

        public int maxSize
        {
            get
            {
                return MAX_SIZE;
            }
        }

        /// <summary>
        /// No bounds or count check is made, so callers must keep index within 0..MAX_SIZE-1. Slots
        /// from Count upward still hold whatever was last written there.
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

        public const int MAX_SIZE = 2;

        /// <summary>
        /// Number of live items, from 0 to MAX_SIZE. IndexOf, CopyTo, Equals, GetHashCode and
        /// enumeration all stop here.
        /// </summary>
        [SerializeField]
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

        public ValueTypeList2([NotNull] T[] arr)
        {
            // A struct constructor must assign every field, so this zeroes both slots and the
            // count before AddRange runs.
            this = default(ValueTypeList2<T>);

            // Each item goes through Add, so more than MAX_SIZE items throw ValueTypeListFull.
            AddRange(arr);
        }

        public ValueTypeList2([NotNull] List<T> list)
        {
            this = default(ValueTypeList2<T>);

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
        /// Writes into the first free slot, then bumps the count. On a full list it throws before
        /// touching memory.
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
        /// Only resets the count. Old items stay in memory but drop out of search, enumeration and
        /// equality.
        /// </summary>
        public void Clear()
        {
            _count = 0;
        }

        public bool Contains([NotNull] T item)
        {
            return IndexOf(item) != NO_INDEX;
        }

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
        /// Linear scan of the live prefix that returns the first slot MemUtil.StructCmp matches, or
        /// -1 when nothing matches or the list is empty.
        /// </summary>
        public int IndexOf([NotNull] T item)
        {
            for (int i = 0; i < _count; ++i)
                if (MemUtil.StructCmp(item, this[i]))
                    return i;
            return NO_INDEX;
        }

        /// <summary>
        /// Throws when TypeVerifyUtil reports padding in T. The ENABLE_GG_SAFETY_CHKS condition and
        /// BurstDiscard can both remove it from builds.
        /// </summary>
        [BurstDiscard, Conditional("ENABLE_GG_SAFETY_CHKS")]
        public void CheckNoPadding()
        {
            if (!TypeVerifyUtil.HasNoPadding<T>())
                throw new InvalidOperationException($"{typeof(T)} contains padding, can't get index! Padding Count: {TypeVerifyUtil.GetPaddingCount<T>()}");
        }

        /// <summary>
        /// Valid indices are 0..Count. For example, with Count 1, Insert(0, x) moves slot 0 to slot
        /// 1, raises Count to 2, then writes x at slot 0.
        /// </summary>
        public unsafe void Insert(int index, [NotNull] T item)
        {
            if (IsFull)
                throw new ValueTypeListFull();

            int sizeOfT = UnsafeUtility.SizeOf<T>();
            byte* ptr = ((byte*)UnsafeUtility.AddressOf(ref _value0)) + index * sizeOfT;

            // Shifts items index..Count-1 up one slot before the count grows; MemMove handles the
            // overlap.
            UnsafeUtility.MemMove(ptr + sizeOfT, ptr, sizeOfT * (_count - index));

            _count++;

            this[index] = item;
        }

        /// <summary>
        /// Slides later items down one slot. For example, with Count 2, RemoveAt(0) copies slot 1
        /// onto slot 0 and drops Count to 1; removing the last item moves zero bytes.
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
        /// Constant-time removal that fills the hole with the last live item, so order is not kept.
        /// </summary>
        public void UnstableRemoveAt(int index)
        {
            this[index] = this[_count - 1];

            _count--;
        }

        #endregion

        #region object

        /// <summary>
        /// Compares counts, then raw bytes of only the live prefix, so stale slots beyond Count
        /// never change the result.
        /// </summary>
        public unsafe bool Equals(ValueTypeList2<T> other)
        {
            if (_count != other._count)
                return false;

            return UnsafeUtility.MemCmp(UnsafeUtility.AddressOf(ref _value0), UnsafeUtility.AddressOf(ref other._value0), _count * UnsafeUtility.SizeOf<T>()) == 0;
        }

        /// <summary>
        /// Folds item hashes in order as h = h*397 ^ itemHash, starting from 0. For example, hashes
        /// 1 then 2 give 1, then 397 ^ 2 = 399. An empty list hashes to 0.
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
