using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace PriviTia.Containers
{
    /// <summary>
    /// A single value in native memory. Copies share the value, and the memory is allocated and
    /// freed through AllocatorFactory, so both paths must stay paired.
    /// </summary>
    public unsafe struct UnsafeNativeItem<T> where T : struct
    {
        [NativeDisableUnsafePtrRestriction]
        private void* _ptr;

        private Allocator _allocator;

        public UnsafeNativeItem(Allocator allocator, NativeArrayOptions options)
        {
            _ptr = AllocatorFactory.Malloc(UnsafeUtility.SizeOf<T>(), UnsafeUtility.AlignOf<T>(), allocator);
            _allocator = allocator;

            if (options == NativeArrayOptions.ClearMemory)
            {
                // Writing a default value zeroes the item, like clearing the allocation.
                UnsafeUtility.WriteArrayElement(_ptr, 0, default(T));
            }
        }

        public T GetValue()
        {
            return UnsafeUtility.ReadArrayElement<T>(_ptr, 0);
        }

        public void SetValue(T value)
        {
            UnsafeUtility.WriteArrayElement(_ptr, 0, value);
        }

        /// <summary>
        /// Resetting the pointer only affects this copy; other copies still point at the freed
        /// memory.
        /// </summary>
        public void Dispose()
        {
            AllocatorFactory.Free(_ptr, _allocator);
            _ptr = null;
        }
    }
}
