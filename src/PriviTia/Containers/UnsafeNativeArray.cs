using Unity.Collections.LowLevel.Unsafe;

namespace PriviTia.Containers
{
    /// <summary>
    /// Fixed-length view over native memory it does not own, such as UnsafeNativeList.AsArray
    /// returns. It has no Dispose; the owner frees the buffer, which invalidates the view.
    /// </summary>
    public unsafe struct UnsafeNativeArray<T> where T : struct
    {
        [NativeDisableUnsafePtrRestriction]
        private void* _buffer;

        private int _length;

        public UnsafeNativeArray(void* buffer, int length)
        {
            _buffer = buffer;
            _length = length;
        }

        public int Length => _length;

        /// <summary>
        /// No bounds check, like the other Unsafe containers.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return UnsafeUtility.ReadArrayElement<T>(_buffer, index);
            }
            set
            {
                UnsafeUtility.WriteArrayElement(_buffer, index, value);
            }
        }

        public void* GetBufferPointer()
        {
            return _buffer;
        }
    }
}
