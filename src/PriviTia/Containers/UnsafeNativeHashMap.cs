/*
 * Keeps a Unity UnsafeHashMap as a struct field and routes its creation and disposal through
 * AllocatorFactory instead of the map's own constructor and Dispose. Every other member passes
 * straight through to the map. This means the map's own rules for missing keys, duplicate keys and
 * growth apply unchanged.
 */
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace PriviTia.Containers
{
    /// <summary>
    /// Thin struct wrapper over an UnsafeHashMap whose storage is allocated and freed through
    /// AllocatorFactory, so both paths must stay paired.
    /// </summary>
    public struct UnsafeNativeHashMap<TKey, TValue> where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        private UnsafeHashMap<TKey, TValue> _map;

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

        public UnsafeNativeHashMap(int capacity, Allocator allocator)
        {
            _map = AllocatorFactory.AllocateUnsafeHashMap<TKey, TValue>(capacity, allocator);
        }

        public TValue this[TKey key]
        {
            get
            {
                return _map[key];
            }
            set
            {
                _map[key] = value;
            }
        }

        /// <summary>
        /// A method rather than a property because it forwards to the map's Count(); it gives the
        /// stored entries, not the Capacity.
        /// </summary>
        public int Count() =>
            _map.Count();

        public bool TryGetValue(TKey key, out TValue item)
        {
            return _map.TryGetValue(key, out item);
        }

        public void Add(TKey key, TValue item)
        {
            _map.Add(key, item);
        }

        /// <summary>
        /// Removes every entry and keeps the capacity.
        /// </summary>
        public void Clear()
        {
            _map.Clear();
        }

        /// <summary>
        /// Each call allocates a new NativeArray with the given allocator, so the caller must
        /// dispose it; the same applies to GetValueArray.
        /// </summary>
        public NativeArray<TKey> GetKeyArray(Allocator allocator) =>
            _map.GetKeyArray(allocator);

        public NativeArray<TValue> GetValueArray(Allocator allocator) =>
            _map.GetValueArray(allocator);

        public void Dispose()
        {
            // Resetting to default makes IsCreated report false afterwards, but only on this copy
            // of the struct.
            AllocatorFactory.Dispose(_map);
            _map = default;
        }
    }
}
