using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace PriviTia.Containers
{
    /// <summary>
    /// Thin struct wrapper over an UnsafeList pointer, so copies share one length and buffer. The
    /// list is allocated and freed through AllocatorFactory, so both paths must stay paired.
    /// </summary>
    public unsafe struct UnsafeNativeList<T> where T : struct
    {
        [NativeDisableUnsafePtrRestriction]
        private UnsafeList* _list;

        public bool IsCreated => _list != null;

        public int Length => _list->Length;

        public UnsafeNativeList(int initialCapacity, Allocator allocator)
        {
            _list = AllocatorFactory.AllocateUnsafeListPtr(UnsafeUtility.SizeOf<T>(), UnsafeUtility.AlignOf<T>(), initialCapacity, allocator);
        }

        public UnsafeNativeList(Allocator allocator) : this(1, allocator)
        {
        }

        /// <summary>
        /// No bounds check, like the other Unsafe containers.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return UnsafeUtility.ReadArrayElement<T>(_list->Ptr, index);
            }
            set
            {
                UnsafeUtility.WriteArrayElement(_list->Ptr, index, value);
            }
        }

        public void Add(T item)
        {
            _list->Add(item);
        }

        /// <summary>
        /// Moves the last element into the gap, so element order is not kept.
        /// </summary>
        public void RemoveAtSwapBack(int index)
        {
            _list->RemoveAtSwapBack<T>(index);
        }

        /// <summary>
        /// Sets the length to 0 and keeps the capacity.
        /// </summary>
        public void Clear()
        {
            _list->Clear();
        }

        /// <summary>
        /// Raw pointer into the list storage; it is invalidated whenever the list grows or is
        /// disposed.
        /// </summary>
        public void* GetUnsafePtr()
        {
            return _list->Ptr;
        }

        public void ResizeUninitialized(int length)
        {
            _list->Resize<T>(length, NativeArrayOptions.UninitializedMemory);
        }

        public void Resize(int length, NativeArrayOptions options)
        {
            _list->Resize<T>(length, options);
        }

        /// <summary>
        /// A view over the current buffer and length, not a copy; it is invalidated whenever the
        /// list grows or is disposed.
        /// </summary>
        public UnsafeNativeArray<T> AsArray()
        {
            return new UnsafeNativeArray<T>(_list->Ptr, _list->Length);
        }

        /// <summary>
        /// Resetting to null makes IsCreated report false afterwards, for this copy only.
        /// </summary>
        public void Dispose()
        {
            AllocatorFactory.Dispose(_list);
            _list = null;
        }

        /// <summary>
        /// Schedules the free after the given job and returns the new handle, which callers must
        /// chain or complete.
        /// </summary>
        public JobHandle Dispose(JobHandle handle)
        {
            handle = new DisposeJob { list = _list }.Schedule(handle);
            _list = null;
            return handle;
        }

        private struct DisposeJob : IJob
        {
            [NativeDisableUnsafePtrRestriction]
            public UnsafeList* list;

            public void Execute()
            {
                AllocatorFactory.Dispose(list);
            }
        }
    }
}
