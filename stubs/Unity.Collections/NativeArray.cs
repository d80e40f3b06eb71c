// Stand-in for Unity.Collections (a library): NativeArray, NativeSlice and NativeList, struct
// handles over native memory. Copies share the memory; default means "not created". Elements are
// read and written with System.Runtime.CompilerServices.Unsafe, so T must be blittable at run time.
using System;
using System.Runtime.InteropServices;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Unity.Collections
{
    public unsafe struct NativeArray<T> : IDisposable where T : struct
    {
        internal void* buffer;
        internal int length;

        /// <summary>Invalid for a view of memory owned by someone else (NativeList.AsArray).</summary>
        internal Allocator allocator;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), length, "Length must not be negative.");
            }
            long size = (long)length * UnsafeUtility.SizeOf<T>();
            buffer = UnsafeUtility.Malloc(size, UnsafeUtility.AlignOf<T>(), allocator);
            if (options == NativeArrayOptions.ClearMemory)
            {
                NativeMemory.Clear(buffer, (nuint)size);
            }
            this.length = length;
            this.allocator = allocator;
        }

        internal NativeArray(void* buffer, int length, Allocator allocator)
        {
            this.buffer = buffer;
            this.length = length;
            this.allocator = allocator;
        }

        public int Length => length;

        public bool IsCreated => buffer != null;

        public T this[int index]
        {
            get
            {
                CheckIndex(index);
                return UnsafeUtility.ReadArrayElement<T>(buffer, index);
            }
            set
            {
                CheckIndex(index);
                UnsafeUtility.WriteArrayElement(buffer, index, value);
            }
        }

        public void Dispose()
        {
            DisposeCheck.IsCreated(buffer != null, "NativeArray");
            if (allocator == Allocator.Invalid)
            {
                throw new InvalidOperationException("The NativeArray views memory it does not own (NativeList.AsArray) and cannot be disposed.");
            }
            UnsafeUtility.Free(buffer, allocator);
            buffer = null;
            length = 0;
        }

        /// <summary>Frees at once: jobs have already run, so the returned handle is complete.</summary>
        public JobHandle Dispose(JobHandle inputDeps)
        {
            Dispose();
            return JobHandle.Completed();
        }

        private void CheckIndex(int index)
        {
            if ((uint)index >= (uint)length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of a NativeArray of length {length}.");
            }
        }
    }

    /// <summary>A view of a whole NativeArray; it shares the array's memory.</summary>
    public unsafe struct NativeSlice<T> where T : struct
    {
        internal void* buffer;
        internal int length;

        public NativeSlice(NativeArray<T> array)
        {
            buffer = array.buffer;
            length = array.length;
        }

        public int Length => length;
    }

    /// <summary>A growable list; its UnsafeList header lives in native memory, so copies see each other's changes.</summary>
    public unsafe struct NativeList<T> : IDisposable where T : struct
    {
        internal UnsafeList* list;

        public NativeList(Allocator allocator)
            : this(1, allocator)
        {
        }

        public NativeList(int initialCapacity, Allocator allocator)
        {
            list = UnsafeList.Create(UnsafeUtility.SizeOf<T>(), UnsafeUtility.AlignOf<T>(), initialCapacity, allocator);
        }

        public int Length => list->Length;

        public T this[int index]
        {
            get
            {
                CheckIndex(index);
                return UnsafeUtility.ReadArrayElement<T>(list->Ptr, index);
            }
            set
            {
                CheckIndex(index);
                UnsafeUtility.WriteArrayElement(list->Ptr, index, value);
            }
        }

        public void Add(T value)
        {
            list->Add(value);
        }

        /// <summary>Appends length elements copied from ptr.</summary>
        public void AddRange(void* ptr, int length)
        {
            int start = list->Length;
            list->Resize<T>(start + length);
            int sizeOf = UnsafeUtility.SizeOf<T>();
            UnsafeUtility.MemCpy((byte*)list->Ptr + (long)start * sizeOf, ptr, (long)length * sizeOf);
        }

        public void RemoveAtSwapBack(int index)
        {
            list->RemoveAtSwapBack<T>(index);
        }

        public void Clear()
        {
            list->Clear();
        }

        public void ResizeUninitialized(int length)
        {
            list->Resize<T>(length, NativeArrayOptions.UninitializedMemory);
        }

        public void Resize(int length, NativeArrayOptions options)
        {
            list->Resize<T>(length, options);
        }

        /// <summary>
        /// The current elements as a NativeArray sharing the list's memory. It must not be
        /// disposed, and it goes stale once the list reallocates.
        /// </summary>
        public NativeArray<T> AsArray()
        {
            return new NativeArray<T>(list->Ptr, list->Length, Allocator.Invalid);
        }

        public void Dispose()
        {
            DisposeCheck.IsCreated(list != null, "NativeList");
            UnsafeList.Destroy(list);
            list = null;
        }

        /// <summary>Frees at once: jobs have already run, so the returned handle is complete.</summary>
        public JobHandle Dispose(JobHandle inputDeps)
        {
            Dispose();
            return JobHandle.Completed();
        }

        private void CheckIndex(int index)
        {
            if ((uint)index >= (uint)list->Length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of a NativeList of length {list->Length}.");
            }
        }
    }
}
