// Stand-in for Unity.Collections.LowLevel.Unsafe (a library): UnsafeHashMap and UnsafeMultiHashMap.
// The entries live in a BCL Dictionary reached through a GCHandle, whose value is kept in the
// struct's first field as the "buffer pointer"; the struct itself stays unmanaged and copies share
// the entries. Layout (buffer pointer, then Allocator) is fixed: AllocatorFactory reads it raw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Jobs;
using SystemUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections.LowLevel.Unsafe
{
    /// <summary>Managed state behind a native-looking handle: a GCHandle stored as a pointer.</summary>
    internal static unsafe class ManagedState
    {
        public static void* Create(object state)
        {
            return (void*)GCHandle.ToIntPtr(GCHandle.Alloc(state));
        }

        public static T Get<T>(void* handle) where T : class
        {
            if (handle == null)
            {
                throw new InvalidOperationException("The container is not created or has already been disposed.");
            }
            return (T)GCHandle.FromIntPtr((IntPtr)handle).Target;
        }

        public static void Free(void* handle)
        {
            GCHandle.FromIntPtr((IntPtr)handle).Free();
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct UnsafeHashMap<TKey, TValue> : IDisposable
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        internal void* buffer;
        internal Allocator allocator;

        public UnsafeHashMap(int capacity, Allocator allocator)
        {
            if (capacity < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity), capacity, "Capacity must not be negative.");
            }
            UnsafeUtility.CheckAllocator(allocator);
            buffer = ManagedState.Create(new Dictionary<TKey, TValue>(capacity));
            this.allocator = allocator;
        }

        public bool IsCreated => buffer != null;

        private Dictionary<TKey, TValue> Entries => ManagedState.Get<Dictionary<TKey, TValue>>(buffer);

        /// <summary>Setting it only reserves room; it may not go below Count().</summary>
        public int Capacity
        {
            get => Entries.Capacity;
            set
            {
                Dictionary<TKey, TValue> entries = Entries;
                if (value < entries.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, $"Capacity must be at least the count {entries.Count}.");
                }
                entries.EnsureCapacity(value);
            }
        }

        public int Count()
        {
            return Entries.Count;
        }

        public TValue this[TKey key]
        {
            get
            {
                if (!Entries.TryGetValue(key, out TValue value))
                {
                    throw new KeyNotFoundException($"Key {key} is not present in the hash map.");
                }
                return value;
            }
            set => Entries[key] = value;
        }

        public bool TryGetValue(TKey key, out TValue item)
        {
            return Entries.TryGetValue(key, out item);
        }

        public bool ContainsKey(TKey key)
        {
            return Entries.ContainsKey(key);
        }

        /// <summary>Throws ArgumentException when the key is already present.</summary>
        public void Add(TKey key, TValue item)
        {
            Entries.Add(key, item);
        }

        /// <summary>False, and no change, when the key is already present.</summary>
        public bool TryAdd(TKey key, TValue item)
        {
            return Entries.TryAdd(key, item);
        }

        /// <summary>Removes every entry and keeps the capacity.</summary>
        public void Clear()
        {
            Entries.Clear();
        }

        /// <summary>The keys, in the same order GetValueArray gives their values.</summary>
        public NativeArray<TKey> GetKeyArray(Allocator allocator)
        {
            Dictionary<TKey, TValue> entries = Entries;
            var result = new NativeArray<TKey>(entries.Count, allocator, NativeArrayOptions.UninitializedMemory);
            int i = 0;
            foreach (TKey key in entries.Keys)
            {
                result[i++] = key;
            }
            return result;
        }

        public NativeArray<TValue> GetValueArray(Allocator allocator)
        {
            Dictionary<TKey, TValue> entries = Entries;
            var result = new NativeArray<TValue>(entries.Count, allocator, NativeArrayOptions.UninitializedMemory);
            int i = 0;
            foreach (TValue value in entries.Values)
            {
                result[i++] = value;
            }
            return result;
        }

        /// <summary>Does nothing on a map that is not created.</summary>
        public void Dispose()
        {
            if (buffer == null)
            {
                return;
            }
            ManagedState.Free(buffer);
            buffer = null;
        }

        /// <summary>Frees at once: jobs have already run, so the returned handle is complete.</summary>
        public JobHandle Dispose(JobHandle inputDeps)
        {
            Dispose();
            return JobHandle.Completed();
        }
    }

    /// <summary>
    /// A map holding any number of values per key, kept per key in insertion order; an iterator
    /// is the key and a position in that key's values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct UnsafeMultiHashMap<TKey, TValue> : IDisposable
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        internal void* buffer;
        internal Allocator allocator;

        private sealed class State
        {
            public readonly Dictionary<TKey, List<TValue>> values = new Dictionary<TKey, List<TValue>>();
            public int count;
            public int capacity;
        }

        public UnsafeMultiHashMap(int capacity, Allocator allocator)
        {
            if (capacity < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity), capacity, "Capacity must not be negative.");
            }
            UnsafeUtility.CheckAllocator(allocator);
            buffer = ManagedState.Create(new State { capacity = capacity });
            this.allocator = allocator;
        }

        public bool IsCreated => buffer != null;

        private State Data => ManagedState.Get<State>(buffer);

        /// <summary>The number of values it has room for; setting it only reserves, never below Count().</summary>
        public int Capacity
        {
            get
            {
                State state = Data;
                return Math.Max(state.capacity, state.count);
            }
            set
            {
                State state = Data;
                if (value < state.count)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, $"Capacity must be at least the count {state.count}.");
                }
                state.capacity = Math.Max(state.capacity, value);
            }
        }

        /// <summary>The number of values under all keys.</summary>
        public int Count()
        {
            return Data.count;
        }

        public void Add(TKey key, TValue item)
        {
            State state = Data;
            if (!state.values.TryGetValue(key, out List<TValue> list))
            {
                list = new List<TValue>();
                state.values.Add(key, list);
            }
            list.Add(item);
            state.count++;
        }

        /// <summary>Removes every value under the key and returns how many there were.</summary>
        public int Remove(TKey key)
        {
            State state = Data;
            if (!state.values.Remove(key, out List<TValue> list))
            {
                return 0;
            }
            state.count -= list.Count;
            return list.Count;
        }

        /// <summary>
        /// Removes the values under the key that equal value, read as a TValueEQ (the two types
        /// must have the same size). Other values under the key stay.
        /// </summary>
        public void Remove<TValueEQ>(TKey key, TValueEQ value) where TValueEQ : struct, IEquatable<TValueEQ>
        {
            if (SystemUnsafe.SizeOf<TValueEQ>() != SystemUnsafe.SizeOf<TValue>())
            {
                throw new ArgumentException($"{typeof(TValueEQ)} does not have the size of {typeof(TValue)}.", nameof(value));
            }
            State state = Data;
            if (!state.values.TryGetValue(key, out List<TValue> list))
            {
                return;
            }
            for (int i = list.Count - 1; i >= 0; i--)
            {
                TValue item = list[i];
                if (SystemUnsafe.As<TValue, TValueEQ>(ref item).Equals(value))
                {
                    list.RemoveAt(i);
                    state.count--;
                }
            }
            if (list.Count == 0)
            {
                state.values.Remove(key);
            }
        }

        /// <summary>Removes the value the iterator points at; later values under the key move down one place.</summary>
        public void Remove(NativeMultiHashMapIterator<TKey> it)
        {
            State state = Data;
            if (!state.values.TryGetValue(it.key, out List<TValue> list) || (uint)it.index >= (uint)list.Count)
            {
                throw new InvalidOperationException("The iterator does not point at a value in this map.");
            }
            list.RemoveAt(it.index);
            state.count--;
            if (list.Count == 0)
            {
                state.values.Remove(it.key);
            }
        }

        public bool TryGetFirstValue(TKey key, out TValue item, out NativeMultiHashMapIterator<TKey> it)
        {
            it = new NativeMultiHashMapIterator<TKey>(key, 0);
            return TryRead(it, out item);
        }

        public bool TryGetNextValue(out TValue item, ref NativeMultiHashMapIterator<TKey> it)
        {
            it.index++;
            return TryRead(it, out item);
        }

        public bool ContainsKey(TKey key)
        {
            return Data.values.ContainsKey(key);
        }

        public int CountValuesForKey(TKey key)
        {
            return Data.values.TryGetValue(key, out List<TValue> list) ? list.Count : 0;
        }

        /// <summary>Replaces the value the iterator points at; false if it points at none.</summary>
        public bool SetValue(TValue item, NativeMultiHashMapIterator<TKey> it)
        {
            if (!Data.values.TryGetValue(it.key, out List<TValue> list) || (uint)it.index >= (uint)list.Count)
            {
                return false;
            }
            list[it.index] = item;
            return true;
        }

        /// <summary>One key per value (a key repeats for each of its values), in GetValueArray's order.</summary>
        public NativeArray<TKey> GetKeyArray(Allocator allocator)
        {
            State state = Data;
            var result = new NativeArray<TKey>(state.count, allocator, NativeArrayOptions.UninitializedMemory);
            int i = 0;
            foreach (KeyValuePair<TKey, List<TValue>> pair in state.values)
            {
                for (int j = 0; j < pair.Value.Count; j++)
                {
                    result[i++] = pair.Key;
                }
            }
            return result;
        }

        public NativeArray<TValue> GetValueArray(Allocator allocator)
        {
            State state = Data;
            var result = new NativeArray<TValue>(state.count, allocator, NativeArrayOptions.UninitializedMemory);
            int i = 0;
            foreach (List<TValue> list in state.values.Values)
            {
                foreach (TValue value in list)
                {
                    result[i++] = value;
                }
            }
            return result;
        }

        public NativeKeyValueArrays<TKey, TValue> GetKeyValueArrays(Allocator allocator)
        {
            return new NativeKeyValueArrays<TKey, TValue>(GetKeyArray(allocator), GetValueArray(allocator));
        }

        public Enumerator GetValuesForKey(TKey key)
        {
            return new Enumerator(this, key);
        }

        public ParallelWriter AsParallelWriter()
        {
            return new ParallelWriter();
        }

        /// <summary>Removes every value and keeps the capacity.</summary>
        public void Clear()
        {
            State state = Data;
            state.values.Clear();
            state.count = 0;
        }

        /// <summary>Does nothing on a map that is not created.</summary>
        public void Dispose()
        {
            if (buffer == null)
            {
                return;
            }
            ManagedState.Free(buffer);
            buffer = null;
        }

        /// <summary>Frees at once: jobs have already run, so the returned handle is complete.</summary>
        public JobHandle Dispose(JobHandle inputDeps)
        {
            Dispose();
            return JobHandle.Completed();
        }

        private bool TryRead(NativeMultiHashMapIterator<TKey> it, out TValue item)
        {
            if (Data.values.TryGetValue(it.key, out List<TValue> list) && (uint)it.index < (uint)list.Count)
            {
                item = list[it.index];
                return true;
            }
            item = default;
            return false;
        }

        /// <summary>The values under one key, in insertion order; usable with foreach.</summary>
        public struct Enumerator : IEnumerator<TValue>
        {
            private UnsafeMultiHashMap<TKey, TValue> map;
            private NativeMultiHashMapIterator<TKey> it;
            private TValue value;

            internal Enumerator(UnsafeMultiHashMap<TKey, TValue> map, TKey key)
            {
                this.map = map;
                it = new NativeMultiHashMapIterator<TKey>(key, -1);
                value = default;
            }

            public TValue Current => value;

            object IEnumerator.Current => value;

            public bool MoveNext()
            {
                return map.TryGetNextValue(out value, ref it);
            }

            public void Reset()
            {
                it.index = -1;
                value = default;
            }

            public void Dispose()
            {
            }

            public Enumerator GetEnumerator()
            {
                return this;
            }
        }

        /// <summary>Handed on by AsParallelWriter; nothing adds through it.</summary>
        public struct ParallelWriter
        {
        }
    }
}
