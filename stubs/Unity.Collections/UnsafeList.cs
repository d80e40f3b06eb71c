// Stand-in for Unity.Collections.LowLevel.Unsafe.UnsafeList (a library): an untyped growable list
// in native memory. The element type is given per call (Add<T>, Resize<T>, ...). Create puts the
// header itself in native memory, so everything holding the UnsafeList* (NativeList copies) shares it.
using System;
using System.Runtime.InteropServices;
using SystemUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections.LowLevel.Unsafe
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct UnsafeList
    {
        public void* Ptr;
        public int Length;
        public int Capacity;
        public Allocator Allocator;

        /// <summary>The element alignment given to Create, kept for every reallocation.</summary>
        private int alignOf;

        public static UnsafeList* Create(int sizeOf, int alignOf, int initialCapacity, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.UninitializedMemory)
        {
            if (sizeOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sizeOf), sizeOf, "Element size must be positive.");
            }
            if (initialCapacity < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(initialCapacity), initialCapacity, "Capacity must not be negative.");
            }

            var list = (UnsafeList*)UnsafeUtility.Malloc(sizeof(UnsafeList), UnsafeUtility.AlignOf<UnsafeList>(), allocator);
            *list = default;
            list->Allocator = allocator;
            list->alignOf = alignOf;
            list->Reallocate(initialCapacity, sizeOf);
            if (options == NativeArrayOptions.ClearMemory)
            {
                NativeMemory.Clear(list->Ptr, (nuint)((long)initialCapacity * sizeOf));
            }
            return list;
        }

        /// <summary>Frees the elements and the header that Create allocated.</summary>
        public static void Destroy(UnsafeList* list)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            Allocator allocator = list->Allocator;
            UnsafeUtility.Free(list->Ptr, allocator);
            UnsafeUtility.Free(list, allocator);
        }

        public void Add<T>(T value) where T : struct
        {
            if (Length == Capacity)
            {
                Reallocate(GrownCapacity(Length + 1), SystemUnsafe.SizeOf<T>());
            }
            UnsafeUtility.WriteArrayElement(Ptr, Length, value);
            Length++;
        }

        /// <summary>Removes the element at index by moving the last element into its place.</summary>
        public void RemoveAtSwapBack<T>(int index) where T : struct
        {
            if ((uint)index >= (uint)Length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of a list of length {Length}.");
            }
            int last = Length - 1;
            if (index != last)
            {
                UnsafeUtility.WriteArrayElement(Ptr, index, UnsafeUtility.ReadArrayElement<T>(Ptr, last));
            }
            Length = last;
        }

        /// <summary>Sets the length, growing the buffer if needed; ClearMemory zeroes the added elements.</summary>
        public void Resize<T>(int length, NativeArrayOptions options = NativeArrayOptions.UninitializedMemory) where T : struct
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), length, "Length must not be negative.");
            }
            int sizeOf = SystemUnsafe.SizeOf<T>();
            if (length > Capacity)
            {
                Reallocate(GrownCapacity(length), sizeOf);
            }
            if (options == NativeArrayOptions.ClearMemory && length > Length)
            {
                NativeMemory.Clear((byte*)Ptr + (long)Length * sizeOf, (nuint)((long)(length - Length) * sizeOf));
            }
            Length = length;
        }

        /// <summary>Sets the length to 0 and keeps the buffer.</summary>
        public void Clear()
        {
            Length = 0;
        }

        private int GrownCapacity(int needed)
        {
            return Math.Max(needed, Capacity * 2);
        }

        private void Reallocate(int capacity, int sizeOf)
        {
            void* buffer = UnsafeUtility.Malloc((long)capacity * sizeOf, alignOf, Allocator);
            if (Ptr != null)
            {
                UnsafeUtility.MemCpy(buffer, Ptr, (long)Math.Min(Length, capacity) * sizeOf);
                UnsafeUtility.Free(Ptr, Allocator);
            }
            Ptr = buffer;
            Capacity = capacity;
        }
    }
}
