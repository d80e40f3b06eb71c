using System;
using System.Diagnostics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace PriviTia.Containers
{
    /// <summary>
    /// A single value in native memory; copies share the value. Unlike the Unsafe containers it is
    /// not tracked by AllocatorFactory: a dispose sentinel reports it when it is left to the
    /// garbage collector without Dispose.
    /// </summary>
    public unsafe struct NativeItem<T> where T : struct
    {
        [NativeDisableUnsafePtrRestriction]
        private void* _ptr;

        private Allocator _allocator;

        // Temp memory is freed automatically, so no sentinel is created for it.
        private GGDisposeSentinel _disposeSentinel;

        /// <summary>
        /// The value starts cleared, so a new item reads as default(T).
        /// </summary>
        public NativeItem(Allocator allocator)
        {
            _ptr = UnsafeUtility.Malloc(UnsafeUtility.SizeOf<T>(), UnsafeUtility.AlignOf<T>(), allocator);
            _allocator = allocator;
            UnsafeUtility.WriteArrayElement(_ptr, 0, default(T));

            _disposeSentinel = allocator == Allocator.Temp ? null : GGDisposeSentinel.Create(1);
        }

        public T GetValue()
        {
            CheckCreated();
            return UnsafeUtility.ReadArrayElement<T>(_ptr, 0);
        }

        public void SetValue(T value)
        {
            CheckCreated();
            UnsafeUtility.WriteArrayElement(_ptr, 0, value);
        }

        /// <summary>
        /// Resetting the pointer only affects this copy; other copies still point at the freed
        /// memory.
        /// </summary>
        public void Dispose()
        {
            CheckCreated();
            GGDisposeSentinel.Dispose(_disposeSentinel);
            UnsafeUtility.Free(_ptr, _allocator);
            _ptr = null;
            _disposeSentinel = null;
        }

        /// <summary>
        /// The sentinel is released at once and the memory after the given job; callers must chain
        /// or complete the returned handle.
        /// </summary>
        public JobHandle Dispose(JobHandle handle)
        {
            CheckCreated();
            GGDisposeSentinel.Dispose(_disposeSentinel);
            handle = new DisposeJob { ptr = _ptr, allocator = _allocator }.Schedule(handle);
            _ptr = null;
            _disposeSentinel = null;
            return handle;
        }

        [Conditional("ENABLE_UNITY_COLLECTIONS_CHECKS")]
        private void CheckCreated()
        {
            if (_ptr == null)
                throw new InvalidOperationException("NativeItem is not created or already disposed");
        }

        private struct DisposeJob : IJob
        {
            [NativeDisableUnsafePtrRestriction]
            public void* ptr;

            public Allocator allocator;

            public void Execute()
            {
                UnsafeUtility.Free(ptr, allocator);
            }
        }
    }
}
