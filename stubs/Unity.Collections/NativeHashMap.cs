// Stand-in for Unity.Collections (a library): NativeHashMap, NativeMultiHashMap and NativeHashSet,
// thin handles over UnsafeHashMap / UnsafeMultiHashMap, so copies share their entries and default
// means "not created". Count() is a method, as in Unity.
using System;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Unity.Collections
{
    /// <summary>Native containers refuse a Dispose when they are not created (or already disposed).</summary>
    internal static class DisposeCheck
    {
        public static void IsCreated(bool isCreated, string container)
        {
            if (!isCreated)
            {
                throw new InvalidOperationException($"The {container} is not created or has already been disposed.");
            }
        }
    }

    public struct NativeHashMap<TKey, TValue> : IDisposable
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        private UnsafeHashMap<TKey, TValue> map;

        public NativeHashMap(int capacity, Allocator allocator)
        {
            map = new UnsafeHashMap<TKey, TValue>(capacity, allocator);
        }

        public bool IsCreated => map.IsCreated;

        /// <summary>Setting it only reserves room; it may not go below Count().</summary>
        public int Capacity
        {
            get => map.Capacity;
            set => map.Capacity = value;
        }

        public int Count()
        {
            return map.Count();
        }

        public TValue this[TKey key]
        {
            get => map[key];
            set => map[key] = value;
        }

        public bool TryGetValue(TKey key, out TValue item)
        {
            return map.TryGetValue(key, out item);
        }

        public bool ContainsKey(TKey key)
        {
            return map.ContainsKey(key);
        }

        /// <summary>Throws ArgumentException when the key is already present.</summary>
        public void Add(TKey key, TValue item)
        {
            map.Add(key, item);
        }

        public void Clear()
        {
            map.Clear();
        }

        public NativeArray<TKey> GetKeyArray(Allocator allocator)
        {
            return map.GetKeyArray(allocator);
        }

        public NativeArray<TValue> GetValueArray(Allocator allocator)
        {
            return map.GetValueArray(allocator);
        }

        public void Dispose()
        {
            DisposeCheck.IsCreated(map.IsCreated, "NativeHashMap");
            map.Dispose();
        }
    }

    public struct NativeMultiHashMap<TKey, TValue> : IDisposable
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        private UnsafeMultiHashMap<TKey, TValue> map;

        public NativeMultiHashMap(int capacity, Allocator allocator)
        {
            map = new UnsafeMultiHashMap<TKey, TValue>(capacity, allocator);
        }

        public int Capacity
        {
            get => map.Capacity;
            set => map.Capacity = value;
        }

        /// <summary>The number of values under all keys.</summary>
        public int Count()
        {
            return map.Count();
        }

        public void Add(TKey key, TValue item)
        {
            map.Add(key, item);
        }

        public void Clear()
        {
            map.Clear();
        }

        /// <summary>One key per value, in GetValueArray's order.</summary>
        public NativeArray<TKey> GetKeyArray(Allocator allocator)
        {
            return map.GetKeyArray(allocator);
        }

        public NativeArray<TValue> GetValueArray(Allocator allocator)
        {
            return map.GetValueArray(allocator);
        }

        public void Dispose()
        {
            DisposeCheck.IsCreated(map.IsCreated, "NativeMultiHashMap");
            map.Dispose();
        }
    }

    public struct NativeHashSet<T> : IDisposable where T : struct, IEquatable<T>
    {
        private UnsafeHashMap<T, byte> map;

        public NativeHashSet(int capacity, Allocator allocator)
        {
            map = new UnsafeHashMap<T, byte>(capacity, allocator);
        }

        public int Capacity
        {
            get => map.Capacity;
            set => map.Capacity = value;
        }

        public int Count()
        {
            return map.Count();
        }

        /// <summary>False, and no change, when the item is already present.</summary>
        public bool Add(T item)
        {
            return map.TryAdd(item, 0);
        }

        public bool Contains(T item)
        {
            return map.ContainsKey(item);
        }

        public void Clear()
        {
            map.Clear();
        }

        public NativeArray<T> ToNativeArray(Allocator allocator)
        {
            return map.GetKeyArray(allocator);
        }

        public void Dispose()
        {
            DisposeCheck.IsCreated(map.IsCreated, "NativeHashSet");
            map.Dispose();
        }
    }

    /// <summary>A position among the values of one key of a multi hash map.</summary>
    public struct NativeMultiHashMapIterator<TKey> where TKey : struct
    {
        internal TKey key;
        internal int index;

        internal NativeMultiHashMapIterator(TKey key, int index)
        {
            this.key = key;
            this.index = index;
        }
    }

    /// <summary>Parallel key and value arrays: Values[i] is stored under Keys[i].</summary>
    public struct NativeKeyValueArrays<TKey, TValue> : IDisposable
        where TKey : struct
        where TValue : struct
    {
        public NativeArray<TKey> Keys;
        public NativeArray<TValue> Values;

        internal NativeKeyValueArrays(NativeArray<TKey> keys, NativeArray<TValue> values)
        {
            Keys = keys;
            Values = values;
        }

        public void Dispose()
        {
            Keys.Dispose();
            Values.Dispose();
        }
    }
}
