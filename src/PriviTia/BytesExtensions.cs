/*
 * Typed Get and Set extensions for each fixed-size BytesN block from 2 to 512 bytes. Each one
 * forwards to one of two private generic helpers that copy a struct's raw bytes into or out of the
 * block's memory. The block is taken by ref, so Set writes into the caller's own variable and Get
 * reads it in place.
 */
using Unity.Collections.LowLevel.Unsafe;

namespace PriviTia
{
    public static class BytesExtensions
    {
        // Value
        public static void Set<T>(this ref Bytes2 bytes, T value) where T : struct { Set<Bytes2, T>(ref bytes, value); }
        /// <summary>
        /// Each Set/Get pair below does the same for one block size.
        /// </summary>
        public static T Get<T>(this ref Bytes2 bytes) where T : struct { return Get<Bytes2, T>(ref bytes); }
        public static void Set<T>(this ref Bytes4 bytes, T value) where T : struct { Set<Bytes4, T>(ref bytes, value); }
        public static T Get<T>(this ref Bytes4 bytes) where T : struct { return Get<Bytes4, T>(ref bytes); }
        public static void Set<T>(this ref Bytes8 bytes, T value) where T : struct { Set<Bytes8, T>(ref bytes, value); }
        public static T Get<T>(this ref Bytes8 bytes) where T : struct { return Get<Bytes8, T>(ref bytes); }
        public static void Set<T>(this ref Bytes16 bytes, T value) where T : struct { Set<Bytes16, T>(ref bytes, value); }
        public static T Get<T>(this ref Bytes16 bytes) where T : struct { return Get<Bytes16, T>(ref bytes); }
        public static void Set<T>(this ref Bytes24 bytes, T value) where T : struct { Set<Bytes24, T>(ref bytes, value); }
        public static T Get<T>(this ref Bytes24 bytes) where T : struct { return Get<Bytes24, T>(ref bytes); }
        public static void Set<T>(this ref Bytes32 bytes, T value) where T : struct { Set<Bytes32, T>(ref bytes, value); }
        public static T Get<T>(this ref Bytes32 bytes) where T : struct { return Get<Bytes32, T>(ref bytes); }
        public static void Set<T>(this ref Bytes48 bytes, T value) where T : struct { Set<Bytes48, T>(ref bytes, value); }
        public static T Get<T>(this ref Bytes48 bytes) where T : struct { return Get<Bytes48, T>(ref bytes); }
        public static void Set<T>(this ref Bytes64 bytes, T value) where T : struct { Set<Bytes64, T>(ref bytes, value); }
        public static T Get<T>(this ref Bytes64 bytes) where T : struct { return Get<Bytes64, T>(ref bytes); }
        public static void Set<T>(this ref Bytes96 bytes, T value) where T : struct { Set<Bytes96, T>(ref bytes, value); }
        public static T Get<T>(this ref Bytes96 bytes) where T : struct { return Get<Bytes96, T>(ref bytes); }
        public static void Set<T>(this ref Bytes128 bytes, T value) where T : struct { Set<Bytes128, T>(ref bytes, value); }
        public static T Get<T>(this ref Bytes128 bytes) where T : struct { return Get<Bytes128, T>(ref bytes); }
        public static void Set<T>(this ref Bytes256 bytes, T value) where T : struct { Set<Bytes256, T>(ref bytes, value); }
        public static T Get<T>(this ref Bytes256 bytes) where T : struct { return Get<Bytes256, T>(ref bytes); }
        public static void Set<T>(this ref Bytes512 bytes, T value) where T : struct { Set<Bytes512, T>(ref bytes, value); }
        public static T Get<T>(this ref Bytes512 bytes) where T : struct { return Get<Bytes512, T>(ref bytes); }

        
        /// <summary>
        /// Copies as many bytes as U occupies to the start of the block. Any bytes after that keep
        /// their earlier values. U is expected to fit within the block.
        /// </summary>
        private static void Set<T, U>(ref T bytes, U value) where T : unmanaged, IBytes where U : struct
        {
            unsafe
            {
                UnsafeUtility.CopyStructureToPtr(ref value, UnsafeUtility.AddressOf(ref bytes));
            }
        }

        /// <summary>
        /// Reads a U from the start of the block. For example, Set(42) and then Get&lt;int&gt;() on
        /// a Bytes4 gives back 42.
        /// </summary>
        private static U Get<T, U>(ref T bytes) where T : unmanaged, IBytes where U : struct
        {
            unsafe
            {
                UnsafeUtility.CopyPtrToStructure(UnsafeUtility.AddressOf(ref bytes), out U result);
                return result;
            }
        }
    }
}
