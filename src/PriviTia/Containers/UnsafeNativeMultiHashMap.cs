/*
 * Wraps Unity's UnsafeMultiHashMap, which can hold several values per key, in a struct whose
 * allocation and freeing go through AllocatorFactory. Most members pass straight through to the
 * inner map. To walk the values for one key, call TryGetFirstValue and then TryGetNextValue
 * repeatedly, passing the same iterator each time. Both Dispose overloads reset the field to
 * default afterwards, so IsCreated then reports false on this copy.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;

namespace PriviTia.Containers
{
    public struct UnsafeNativeMultiHashMap<TKey, TValue> where TKey : unmanaged, IEquatable<TKey> where TValue : unmanaged
    {
        /// <summary>
        /// Held by value, but the map points at native storage, so copies of this struct share the
        /// same entries.
        /// </summary>
        private UnsafeMultiHashMap<TKey, TValue> _map;

        public bool IsCreated => _map.IsCreated;

        public int Capacity
        {
            get
            {
                return _map.Capacity;
            }
            set
            {
                _map.Capacity = value;
            }
        }

        /// <summary>
        /// Allocation is handed to AllocatorFactory, which uses the given capacity and allocator.
        /// </summary>
        public UnsafeNativeMultiHashMap(int capacity, Allocator allocator)
        {
            _map = AllocatorFactory.AllocateUnsafeMultiHashMap<TKey, TValue>(capacity, allocator);
        }

        public int Count() =>
            _map.Count();

        public void Add(TKey key, TValue item)
        {
            _map.Add(key, item);
        }
        
        /// <summary>
        /// Removes every value stored under key.
        /// </summary>
        public void Remove(TKey key)
        {
            _map.Remove(key);
        }

        /// <summary>
        /// Removes the entries under key whose value equals value; the comparison type is given
        /// separately from TValue.
        /// </summary>
        public void Remove<TValueEQ>(TKey key, TValueEQ value) where TValueEQ : unmanaged, IEquatable<TValueEQ>
        {
            _map.Remove(key, value);
        }

        /// <summary>
        /// Removes only the entry the iterator currently points at, as reached through
        /// TryGetFirstValue or TryGetNextValue.
        /// </summary>
        public void Remove(NativeMultiHashMapIterator<TKey> it)
        {
            _map.Remove(it);
        }

        /// <summary>
        /// Starts a walk over the values under key; pass the returned iterator by ref to
        /// TryGetNextValue until it returns false.
        /// </summary>
        public bool TryGetFirstValue(TKey key, out TValue item, out NativeMultiHashMapIterator<TKey> it)
        {
            return _map.TryGetFirstValue(key, out item, out it);
        }

        public bool TryGetNextValue(out TValue item, ref NativeMultiHashMapIterator<TKey> it)
        {
            return _map.TryGetNextValue(out item, ref it);
        }

        public bool ContainsKey(TKey key) =>
            _map.ContainsKey(key);

        public int CountValuesForKey(TKey key) =>
            _map.CountValuesForKey(key);

        /// <summary>
        /// Overwrites the value at the iterator's current entry, leaving the key unchanged.
        /// </summary>
        public bool SetValue(TValue item, NativeMultiHashMapIterator<TKey> it) =>
            _map.SetValue(item, it);

        public NativeArray<TKey> GetKeyArray(Allocator allocator) =>
            _map.GetKeyArray(allocator);

        public NativeArray<TValue> GetValueArray(Allocator allocator) =>
            _map.GetValueArray(allocator);

        public NativeKeyValueArrays<TKey, TValue> GetKeyValueArrays(Allocator allocator) =>
            _map.GetKeyValueArrays(allocator);

        public UnsafeMultiHashMap<TKey, TValue>.Enumerator GetValuesForKey(TKey key) =>
            _map.GetValuesForKey(key);

        public UnsafeMultiHashMap<TKey, TValue>.ParallelWriter AsParallelWriter() =>
            _map.AsParallelWriter();


        public void Dispose()
        {
            // Resetting after freeing keeps a later IsCreated check on this copy false; other
            // struct copies still hold the freed map.
            AllocatorFactory.Dispose(_map);
            _map = default;
        }

        public JobHandle Dispose(JobHandle handle)
        {
            // Freeing is scheduled to run after handle, but the field is cleared at once, so
            // nothing here may touch the map after this returns.
            handle = AllocatorFactory.Dispose(_map, handle);
            _map = default;
            return handle;
        }
    }
}
