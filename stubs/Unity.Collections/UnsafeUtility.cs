// Stand-in for Unity.Collections.LowLevel.Unsafe (a library): UnsafeUtility hands on to
// System.Runtime.CompilerServices.Unsafe, NativeMemory and GCHandle, and the *UnsafeUtility
// classes expose the raw buffers of NativeArray, NativeSlice and NativeList.
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SystemUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        private static readonly MethodInfo SizeOfMethod =
            typeof(UnsafeUtility).GetMethod(nameof(SizeOfValue), BindingFlags.NonPublic | BindingFlags.Static);

        private static readonly MethodInfo ContainsReferencesMethod =
            typeof(UnsafeUtility).GetMethod(nameof(ContainsReferences), BindingFlags.NonPublic | BindingFlags.Static);

        public static void* AddressOf<T>(ref T output) where T : struct
        {
            return SystemUnsafe.AsPointer(ref output);
        }

        public static int SizeOf<T>() where T : struct
        {
            return SystemUnsafe.SizeOf<T>();
        }

        /// <summary>The alignment the runtime gives T: the padding it puts after a leading byte.</summary>
        public static int AlignOf<T>() where T : struct
        {
            return SystemUnsafe.SizeOf<AlignOfHelper<T>>() - SystemUnsafe.SizeOf<T>();
        }

        /// <summary>The managed size of a value type, the same number SizeOf&lt;T&gt; gives.</summary>
        public static int SizeOf(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (!type.IsValueType)
            {
                throw new ArgumentException($"{type} is not a value type.", nameof(type));
            }
            return (int)SizeOfMethod.MakeGenericMethod(type).Invoke(null, null);
        }

        /// <summary>
        /// The byte offset of an instance field in its declaring type. For a struct it is measured
        /// on the managed layout (the address of the field minus the address of the struct), so it
        /// agrees with SizeOf(Type); for a class it is the marshalled offset.
        /// </summary>
        public static int GetFieldOffset(FieldInfo field)
        {
            if (field == null)
            {
                throw new ArgumentNullException(nameof(field));
            }
            if (field.IsStatic)
            {
                throw new ArgumentException($"{field.Name} is a static field.", nameof(field));
            }
            Type owner = field.DeclaringType;
            if (!owner.IsValueType)
            {
                return (int)Marshal.OffsetOf(owner, field.Name);
            }

            var method = new DynamicMethod("FieldOffset", typeof(int), Type.EmptyTypes, typeof(UnsafeUtility).Module, true);
            ILGenerator il = method.GetILGenerator();
            il.DeclareLocal(owner);
            il.Emit(OpCodes.Ldloca_S, (byte)0);
            il.Emit(OpCodes.Ldflda, field);
            il.Emit(OpCodes.Conv_U);
            il.Emit(OpCodes.Ldloca_S, (byte)0);
            il.Emit(OpCodes.Conv_U);
            il.Emit(OpCodes.Sub);
            il.Emit(OpCodes.Conv_I4);
            il.Emit(OpCodes.Ret);
            return ((Func<int>)method.CreateDelegate(typeof(Func<int>)))();
        }

        public static T ReadArrayElement<T>(void* source, int index) where T : struct
        {
            return SystemUnsafe.ReadUnaligned<T>((byte*)source + (long)index * SystemUnsafe.SizeOf<T>());
        }

        public static void WriteArrayElement<T>(void* destination, int index, T value) where T : struct
        {
            SystemUnsafe.WriteUnaligned((byte*)destination + (long)index * SystemUnsafe.SizeOf<T>(), value);
        }

        public static void CopyPtrToStructure<T>(void* ptr, out T output) where T : struct
        {
            output = SystemUnsafe.ReadUnaligned<T>(ptr);
        }

        public static void CopyStructureToPtr<T>(ref T input, void* ptr) where T : struct
        {
            SystemUnsafe.WriteUnaligned(ptr, input);
        }

        public static ref TTo As<TFrom, TTo>(ref TFrom from)
        {
            return ref SystemUnsafe.As<TFrom, TTo>(ref from);
        }

        /// <summary>
        /// Native memory from NativeMemory.AlignedAlloc. Every allocator is served the same way:
        /// Temp memory is not freed at the end of a frame, it lives until Free.
        /// </summary>
        public static void* Malloc(long size, int alignment, Allocator allocator)
        {
            CheckAllocator(allocator);
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size), size, "Size must not be negative.");
            }
            if (alignment <= 0 || (alignment & (alignment - 1)) != 0)
            {
                throw new ArgumentException($"Alignment {alignment} is not a positive power of two.", nameof(alignment));
            }
            return NativeMemory.AlignedAlloc((nuint)Math.Max(size, 1), (nuint)Math.Max(alignment, sizeof(void*)));
        }

        public static void Free(void* memory, Allocator allocator)
        {
            CheckAllocator(allocator);
            NativeMemory.AlignedFree(memory);
        }

        public static void MemCpy(void* destination, void* source, long size)
        {
            Buffer.MemoryCopy(source, destination, size, size);
        }

        /// <summary>Like MemCpy; the ranges may overlap.</summary>
        public static void MemMove(void* destination, void* source, long size)
        {
            Buffer.MemoryCopy(source, destination, size, size);
        }

        /// <summary>0 when the bytes are equal, else the sign of the first differing byte pair.</summary>
        public static int MemCmp(void* ptr1, void* ptr2, long size)
        {
            int length = checked((int)size);
            return new ReadOnlySpan<byte>(ptr1, length).SequenceCompareTo(new ReadOnlySpan<byte>(ptr2, length));
        }

        /// <summary>Pins the array until ReleaseGCObject is called with the handle given out here.</summary>
        public static void* PinGCArrayAndGetDataAddress(Array target, out ulong gcHandle)
        {
            GCHandle handle = GCHandle.Alloc(target, GCHandleType.Pinned);
            gcHandle = (ulong)(long)GCHandle.ToIntPtr(handle);
            return (void*)handle.AddrOfPinnedObject();
        }

        public static void ReleaseGCObject(ulong gcHandle)
        {
            GCHandle.FromIntPtr((IntPtr)(long)gcHandle).Free();
        }

        /// <summary>True for a value type with no object references anywhere in it.</summary>
        public static bool IsValidNativeContainerElementType(Type type)
        {
            return type != null && type.IsValueType
                && !(bool)ContainsReferencesMethod.MakeGenericMethod(type).Invoke(null, null);
        }

        internal static void CheckAllocator(Allocator allocator)
        {
            if (allocator != Allocator.Temp && allocator != Allocator.TempJob && allocator != Allocator.Persistent)
            {
                throw new ArgumentException($"Allocator {allocator} cannot allocate or free memory.", nameof(allocator));
            }
        }

        private static int SizeOfValue<T>()
        {
            return SystemUnsafe.SizeOf<T>();
        }

        private static bool ContainsReferences<T>()
        {
            return RuntimeHelpers.IsReferenceOrContainsReferences<T>();
        }

        private struct AlignOfHelper<T>
        {
            public byte first;
            public T value;
        }
    }

    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : struct
        {
            return nativeArray.buffer;
        }

        public static void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> nativeArray) where T : struct
        {
            return nativeArray.buffer;
        }
    }

    public static unsafe class NativeSliceUnsafeUtility
    {
        public static void* GetUnsafeReadOnlyPtr<T>(this NativeSlice<T> nativeSlice) where T : struct
        {
            return nativeSlice.buffer;
        }
    }

    public static unsafe class NativeListUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeList<T> list) where T : struct
        {
            return list.list->Ptr;
        }

        public static void* GetUnsafeReadOnlyPtr<T>(this NativeList<T> list) where T : struct
        {
            return list.list->Ptr;
        }
    }
}
