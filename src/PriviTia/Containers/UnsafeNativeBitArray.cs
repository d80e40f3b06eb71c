using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace PriviTia.Containers
{
    /// <summary>
    /// Thin struct wrapper over an UnsafeBitArray whose storage is allocated and freed through
    /// AllocatorFactory, so both paths must stay paired. The bits start cleared.
    /// </summary>
    public unsafe struct UnsafeNativeBitArray
    {
        private UnsafeBitArray _array;

        public bool IsCreated => _array.IsCreated;

        /// <summary>
        /// The number of bits, not bytes.
        /// </summary>
        public int Length => _array.Length;

        public UnsafeNativeBitArray(int numBits, Allocator allocator)
        {
            _array = AllocatorFactory.AllocateUnsafeBitArray(numBits, allocator);
        }

        public void* GetUnsafePtr()
        {
            return _array.Ptr;
        }

        /// <summary>
        /// Resetting to default makes IsCreated report false afterwards, so a second Dispose call
        /// can be detected by callers.
        /// </summary>
        public void Dispose()
        {
            AllocatorFactory.Dispose(_array);
            _array = default;
        }
    }
}
