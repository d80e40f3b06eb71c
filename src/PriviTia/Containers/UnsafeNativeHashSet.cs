using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace PriviTia.Containers
{
    /// <summary>
    /// Set stored as the keys of an UnsafeHashMap with unused byte values, since AllocatorFactory
    /// only tracks maps. Allocation and free both go through AllocatorFactory.
    /// </summary>
    public struct UnsafeNativeHashSet<T> where T : struct, IEquatable<T>
    {
        private UnsafeHashMap<T, byte> _map;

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

        public UnsafeNativeHashSet(int capacity, Allocator allocator)
        {
            _map = AllocatorFactory.AllocateUnsafeHashMap<T, byte>(capacity, allocator);
        }

        public int Count() =>
            _map.Count();

        /// <summary>
        /// Returns false, and leaves the set unchanged, when the item is already present.
        /// </summary>
        public bool Add(T item)
        {
            return _map.TryAdd(item, 0);
        }

        public bool Contains(T item) =>
            _map.ContainsKey(item);

        /// <summary>
        /// Removes every item and keeps the capacity.
        /// </summary>
        public void Clear()
        {
            _map.Clear();
        }

        public NativeArray<T> ToNativeArray(Allocator allocator) =>
            _map.GetKeyArray(allocator);

        /// <summary>
        /// Resetting to default makes IsCreated report false afterwards, so a second Dispose call
        /// can be detected by callers.
        /// </summary>
        public void Dispose()
        {
            AllocatorFactory.Dispose(_map);
            _map = default;
        }
    }
}
