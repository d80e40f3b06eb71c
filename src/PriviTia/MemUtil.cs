/*
 * Wraps UnsafeUtility.MemCpy to copy raw bytes between managed arrays and NativeArrays, and adds
 * element-sized copies for blittable structs. It also reinterprets float and int bits and compares
 * structs byte for byte. Managed byte arrays are pinned with fixed blocks. Generic arrays are
 * pinned through GC handles that are released after the copy, and NativeArrays are used through
 * their raw pointers. No overload checks lengths, indices or overlap, so callers must keep every
 * start index plus size within both buffers.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections.LowLevel.Unsafe;

#pragma warning disable 0675, 0660, 0661

namespace PriviTia
{
    public static class MemUtil
    {
        #region BYTE
        /// <summary>
        /// Copies the first size bytes of source to the start of destination; fixed pins both
        /// arrays so the GC cannot move them while the raw pointers are in use.
        /// </summary>
        public static unsafe void MemCpy(byte[] destination,
                                         byte[] source,
                                         int size)
        {
            fixed(byte* destBytes = destination, srcBytes = source)
            {
                UnsafeUtility.MemCpy( (void*)destBytes, // destination
                                      (void*)srcBytes, // source
                                      size );
            }
        }        
        
        /// <summary>
        /// Offsets only the destination, so source[0..size) lands at
        /// destination[destStartIndex..destStartIndex+size). For example, destStartIndex 4 with
        /// size 3 fills indices 4, 5 and 6.
        /// </summary>
        public static unsafe void MemCpy(byte[] destination,
                                         byte[] source,
                                         int destStartIndex,
                                         int size)
        {
            fixed(byte* destBytes = destination, srcBytes = source)
            {
                UnsafeUtility.MemCpy( (void*)(destBytes + destStartIndex), // destination
                                      (void*)srcBytes, // source
                                      size );
            }
        }
        
        /// <summary>
        /// Offsets both sides in bytes; copying size 2 from sourceStartIndex 1 to destStartIndex 5
        /// moves source[1] and source[2] into destination[5] and destination[6].
        /// </summary>
        public static unsafe void MemCpy(byte[] destination,
                                         byte[] source,
                                         int destStartIndex,
                                         int sourceStartIndex,
                                         int size)
        {
            fixed(byte* destBytes = destination, srcBytes = source)
            {
                UnsafeUtility.MemCpy( (void*)(destBytes + destStartIndex), // destination
                                      (void*)(srcBytes + sourceStartIndex), // source
                                      size );
            }
        }        
        
        /// <summary>
        /// Reads from the NativeArray's read-only pointer into the managed array; only the managed
        /// side needs pinning because native memory is not moved by the GC.
        /// </summary>
        public static unsafe void MemCpy(byte[] destination,
                                         Unity.Collections.NativeArray<byte> source,
                                         int size)
        {
            fixed(byte* destBytes = destination)
            {
                UnsafeUtility.MemCpy( (void*)destBytes,             // destination
                                      source.GetUnsafeReadOnlyPtr(),       // source
                                      size );
            }
        }    
        
        /// <summary>
        /// Same as the previous overload, with the managed destination shifted by destStartIndex
        /// bytes.
        /// </summary>
        public static unsafe void MemCpy(byte[] destination,
                                         Unity.Collections.NativeArray<byte> source,
                                         int destStartIndex,
                                         int size)
        {
            fixed(byte* destBytes = destination)
            {
                UnsafeUtility.MemCpy( (void*)(destBytes + destStartIndex), // destination
                                      source.GetUnsafeReadOnlyPtr(),       // source
                                      size );
            }
        }    
        
        /// <summary>
        /// The native pointer is cast to byte* before adding sourceStartIndex, so the offset counts
        /// bytes rather than being applied to a void pointer.
        /// </summary>
        public static unsafe void MemCpy(byte[] destination,
                                         Unity.Collections.NativeArray<byte> source,
                                         int destStartIndex,
                                         int sourceStartIndex,
                                         int size)
        {
            fixed(byte* destBytes = destination)
            {
                UnsafeUtility.MemCpy( (void*)(destBytes + destStartIndex),              // destination
                                      (void*)((byte*)source.GetUnsafeReadOnlyPtr() + sourceStartIndex),   // source
                                      size );
            }
        }

        /// <summary>
        /// Writes into the NativeArray through its raw buffer pointer starting at index 0; only the
        /// managed source array is pinned.
        /// </summary>
        public static unsafe void MemCpy(Unity.Collections.NativeArray<byte> destination,
                                         byte[] source,
                                         int size)
        {
            fixed(byte* srcBytes = source)
            {
                UnsafeUtility.MemCpy( destination.GetUnsafeReadOnlyPtr(),   // destination
                                      (void*)srcBytes,                      // source
                                      size );
            }
        }    
        
        /// <summary>
        /// The destination offset is added after casting the native pointer to byte*, so
        /// destStartIndex counts bytes.
        /// </summary>
        public static unsafe void MemCpy(Unity.Collections.NativeArray<byte> destination,
                                         byte[] source,
                                         int destStartIndex,
                                         int size)
        {
            fixed(byte* srcBytes = source)
            {
                UnsafeUtility.MemCpy( (void*)((byte*)destination.GetUnsafeReadOnlyPtr() + destStartIndex),                           // destination
                                      (void*)srcBytes,                                                                               // source
                                      size );
            }
        }    
        
        /// <summary>
        /// Offsets both buffers in bytes before copying size bytes from the managed source into
        /// native memory.
        /// </summary>
        public static unsafe void MemCpy(Unity.Collections.NativeArray<byte> destination,
                                         byte[] source,
                                         int destStartIndex,
                                         int sourceStartIndex,
                                         int size)
        {
            fixed(byte* srcBytes = source)
            {
                UnsafeUtility.MemCpy( (void*)((byte*)destination.GetUnsafeReadOnlyPtr() + destStartIndex),                           // destination
                                      (void*)(srcBytes + sourceStartIndex),                                                          // source
                                      size );
            }
        }
        
        
        #endregion BYTE
        #region BLITTABLE_STRUCTS
        /// <summary>
        /// Assumes T is blittable
        /// </summary>
        public static unsafe void MemCpyStruct<T>(T[] destination,
                                        T[] source,
                                        int length)
        where T : struct
        {
            ulong gcDestHandle, gcSrcHandle;

            // Each array is pinned to get a stable data address and must be released by its handle
            // afterwards. The byte count is length times SizeOf<T>, e.g. 10 elements of a 12-byte
            // struct copy 120 bytes.
            void* pDestBytes = UnsafeUtility.PinGCArrayAndGetDataAddress(destination, out gcDestHandle);
            void* pSrcBytes = UnsafeUtility.PinGCArrayAndGetDataAddress(source, out gcSrcHandle);
            
            UnsafeUtility.MemCpy( pDestBytes,   // destination
                                  pSrcBytes,    // source
                                  length * UnsafeUtility.SizeOf<T>() );

            // Both pins are released only after the copy; leaving out either call would keep that
            // array pinned.
            UnsafeUtility.ReleaseGCObject(gcDestHandle);
            UnsafeUtility.ReleaseGCObject(gcSrcHandle);
        }
        
        public static unsafe void MemCpyStruct<T>(T[] destination,
                                        T[] source,
                                        int destStartIndex,
                                        int length)
        where T : struct
        {
            ulong gcDestHandle, gcSrcHandle;

            void* pDestBytes = UnsafeUtility.PinGCArrayAndGetDataAddress(destination, out gcDestHandle);
            void* pSrcBytes = UnsafeUtility.PinGCArrayAndGetDataAddress(source, out gcSrcHandle);

            // Offsets here are element indices. The destination address advances by sizeOf *
            // destStartIndex bytes, so index 3 of a 12-byte struct starts 36 bytes in.
            int sizeOf = UnsafeUtility.SizeOf<T>();

            UnsafeUtility.MemCpy( (void*)((byte*)pDestBytes + sizeOf * destStartIndex),   // destination
                                  pSrcBytes,    // source
                                  length * sizeOf );

            UnsafeUtility.ReleaseGCObject(gcDestHandle);
            UnsafeUtility.ReleaseGCObject(gcSrcHandle);
        }
        
        /// <summary>
        /// Both indices are scaled by SizeOf&lt;T&gt;. Elements [sourceStartIndex,
        /// sourceStartIndex+length) of source land at destination[destStartIndex] onward.
        /// </summary>
        public static unsafe void MemCpyStruct<T>(T[] destination,
                                        T[] source,
                                        int destStartIndex,
                                        int sourceStartIndex,
                                        int length)
        where T : struct
        {
            ulong gcDestHandle, gcSrcHandle;

            void* pDestBytes = UnsafeUtility.PinGCArrayAndGetDataAddress(destination, out gcDestHandle);
            void* pSrcBytes = UnsafeUtility.PinGCArrayAndGetDataAddress(source, out gcSrcHandle);
            
            int sizeOf = UnsafeUtility.SizeOf<T>();

            UnsafeUtility.MemCpy( (void*)((byte*)pDestBytes + sizeOf * destStartIndex),   // destination
                                  (void*)((byte*)pSrcBytes + sizeOf * sourceStartIndex),    // source
                                  length * sizeOf);

            UnsafeUtility.ReleaseGCObject(gcDestHandle);
            UnsafeUtility.ReleaseGCObject(gcSrcHandle);
        }

        public static unsafe void MemCpyStruct<T>(T[] destination,
                                        Unity.Collections.NativeArray<T> source,
                                        int length)
        where T : struct
        {
            // The destination is pinned inline inside the MemCpy call, and the out handle it
            // yields is released right after the copy.
            UnsafeUtility.MemCpy( UnsafeUtility.PinGCArrayAndGetDataAddress(destination, out ulong gcDestHandle),       // destination
                                  source.GetUnsafeReadOnlyPtr(),             // source
                                  length * UnsafeUtility.SizeOf<T>() );

            UnsafeUtility.ReleaseGCObject(gcDestHandle);
        }   
        
        /// <summary>
        /// Only the managed destination is pinned; the native source is read from its first
        /// element.
        /// </summary>
        public static unsafe void MemCpyStruct<T>(T[] destination,
                                        Unity.Collections.NativeArray<T> source,
                                        int destStartIndex,
                                        int length)
        where T : struct
        {
            void* pDestBytes = UnsafeUtility.PinGCArrayAndGetDataAddress(destination, out ulong gcDestHandle);
            int sizeOf = UnsafeUtility.SizeOf<T>();

            UnsafeUtility.MemCpy( (void*)((byte*)pDestBytes + sizeOf * destStartIndex),   // destination
                                  source.GetUnsafeReadOnlyPtr(),             // source
                                  length * sizeOf);

            UnsafeUtility.ReleaseGCObject(gcDestHandle);
        }  
        
        public static unsafe void MemCpyStruct<T>(T[] destination,
                                        Unity.Collections.NativeArray<T> source,
                                        int destStartIndex,
                                        int sourceStartIndex,
                                        int length)
        where T : struct
        {
            void* pDestBytes = UnsafeUtility.PinGCArrayAndGetDataAddress(destination, out ulong gcDestHandle);
            int sizeOf = UnsafeUtility.SizeOf<T>();

            // The native source offset is scaled by element size after casting its pointer to
            // byte*, matching the managed destination's offset arithmetic.
            UnsafeUtility.MemCpy( (void*)((byte*)pDestBytes + sizeOf * destStartIndex),   // destination
                                  (void*)((byte*)source.GetUnsafeReadOnlyPtr() + sizeOf * sourceStartIndex), // source
                                  length * sizeOf);

            UnsafeUtility.ReleaseGCObject(gcDestHandle);
        }

        /// <summary>
        /// Pins the managed source inline and copies length elements to the start of the native
        /// destination.
        /// </summary>
        public static unsafe void MemCpyStruct<T>(Unity.Collections.NativeArray<T> destination, 
                                        T[] source,
                                        int length)
        where T : struct
        {
            UnsafeUtility.MemCpy( destination.GetUnsafeReadOnlyPtr(), // destination
                                  UnsafeUtility.PinGCArrayAndGetDataAddress(source, out ulong gcSrcHandle),    // source
                                  length * UnsafeUtility.SizeOf<T>() );

            UnsafeUtility.ReleaseGCObject(gcSrcHandle);
        }   
        
        /// <summary>
        /// Here destStartIndex shifts the native destination by whole elements, while the managed
        /// source is read from index 0.
        /// </summary>
        public static unsafe void MemCpyStruct<T>(Unity.Collections.NativeArray<T> destination, 
                                        T[] source,
                                        int destStartIndex,
                                        int length)
        where T : struct
        {
            void* pSrcBytes = UnsafeUtility.PinGCArrayAndGetDataAddress(source, out ulong gcSrcHandle);
            int sizeOf = UnsafeUtility.SizeOf<T>();

            UnsafeUtility.MemCpy( (void*)((byte*)destination.GetUnsafeReadOnlyPtr() + sizeOf * destStartIndex), // destination
                                  pSrcBytes,    // source
                                  length * sizeOf);

            UnsafeUtility.ReleaseGCObject(gcSrcHandle);
        }    
        
        /// <summary>
        /// Both offsets are element indices scaled by SizeOf&lt;T&gt;; only the managed source
        /// holds a pin that must be released.
        /// </summary>
        public static unsafe void MemCpyStruct<T>(Unity.Collections.NativeArray<T> destination, 
                                        T[] source,
                                        int destStartIndex,
                                        int sourceStartIndex,
                                        int length)
        where T : struct
        {
            void* pSrcBytes = UnsafeUtility.PinGCArrayAndGetDataAddress(source, out ulong gcSrcHandle);
            int sizeOf = UnsafeUtility.SizeOf<T>();

            UnsafeUtility.MemCpy( (void*)((byte*)destination.GetUnsafeReadOnlyPtr() + sizeOf * destStartIndex), // destination
                                  (void*)((byte*)pSrcBytes + sizeOf * sourceStartIndex),    // source
                                  length * sizeOf);

            UnsafeUtility.ReleaseGCObject(gcSrcHandle);
        }
        #endregion BLITTABLE_STRUCTS
        #region BIT_CONVERSION
        /// <summary>
        /// Reinterprets the float's bits as an int without any numeric conversion; for example,
        /// 1.0f yields 1065353216 (0x3F800000).
        /// </summary>
        public static unsafe int FloatToIntBits(float value)
        {
            return *(int*)&value;
        }
        
        /// <summary>
        /// Inverse of FloatToIntBits: the int's bits are read back as a float, so
        /// IntToFloatBits(FloatToIntBits(x)) returns x bit for bit.
        /// </summary>
        public static unsafe float IntToFloatBits(int value)
        {
            return *(float*) &value;
        }
        #endregion BIT_CONVERSION
        #region STRUCT_CMP
        /// <summary>
        /// Extension method that compares two structs over SizeOf&lt;T&gt; raw bytes. It returns
        /// true only when MemCmp reports zero, meaning every byte matches. The structs are by-value
        /// parameters, so their addresses point at the method's own copies.
        /// </summary>
        public static unsafe bool StructCmp<T>(this T s1, T s2)
        where T : struct
        {
            return UnsafeUtility.MemCmp( UnsafeUtility.AddressOf(ref s1),  // 1st struct
                                         UnsafeUtility.AddressOf(ref s2),  // 2nd struct
                                        UnsafeUtility.SizeOf<T>() ) == 0;
        }
        #endregion STRUCT_CMP
    }
}
