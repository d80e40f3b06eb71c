using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Unity.Burst;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using Unity.Burst.CompilerServices;

namespace PriviTia
{
    /// <summary>
    /// Static factory class that manages allocation and deallocation for hash maps and bit arrays.
    /// </summary>    
    public static class AllocatorFactory
    {
        /// <summary>
        /// The key compares raw addresses, so two live allocations can only collide if the
        /// allocator hands out the same address twice.
        /// </summary>
        private struct AllocationEntryKey : IEquatable<AllocationEntryKey>
        {
            public readonly unsafe void* ptr;

            public unsafe AllocationEntryKey(void* ptr)
            {
                this.ptr = ptr;
            }

            public unsafe bool Equals(AllocationEntryKey other)
            {
                return ptr == other.ptr;
            }

            public override bool Equals(object obj)
            {
                if (obj is AllocationEntryKey key)
                    return Equals(key);

                return false;
            }

            /// <summary>
            /// The cast keeps only the low 32 bits on 64-bit builds; equal hashes are still told
            /// apart by Equals.
            /// </summary>
            public override unsafe int GetHashCode()
            {
                // I guess we're just praying these addresses are unique for every call
                return (int)ptr;
            }
        }

        public struct AllocationEntry
        {
            // Used when "auto-tracing" is enabled to get allocation location information
            public StackTrace stackTrace;
        }

        /// <summary>
        /// This dictionary is intentionally outside of the conditional in case the user decides to
        /// turn it on at runtime. They might not be able to easily recompile, so this way they are
        /// guaranteed to have all of the allocations in the factory. They can also call AllocatorFactory.Clear()
        /// </summary>
        private static Dictionary<AllocationEntryKey, AllocationEntry> _traces = new Dictionary<AllocationEntryKey, AllocationEntry>();

        /// <summary>
        /// When set, allocations and frees are neither tracked nor checked.
        /// </summary>
        public static bool forceDisable;

        /// <summary>
        /// Logs a burst warning the first time we detect a burst-mounted allocation.
        /// This only matters if detection is enabled.
        /// </summary>
        static bool _burstWarned;

        // Use if we'll call this function directly
        const int DEFAULT_STACK_TRACE_DEPTH = 1;

        #region Allocate
        /// <summary>
        /// Allocates an unsafe list with the given allocation parameters. Adds to tracker for leak detection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe UnsafeList* AllocateUnsafeListPtr(int sizeOf, int alignOf, int initialCapacity, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.UninitializedMemory, int stackTraceDepth = 0)
        {
            UnsafeList* ptr = UnsafeList.Create(sizeOf, alignOf, initialCapacity, allocator, options);
            AddPointer((long)(IntPtr)ptr, allocator, stackTraceDepth + 1);
            return ptr;
        }
        /// <summary>
        /// Allocates an unsafe hash map with the given allocation parameters. Adds to tracker for leak detection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [IgnoreWarning(1371)]
        public static unsafe UnsafeHashMap<TK, TV> AllocateUnsafeHashMap<TK, TV>(int capacity, Allocator allocator, int stackTraceDepth = 0)
            where TK : struct, IEquatable<TK>
            where TV : struct
        {
            UnsafeHashMap<TK, TV> map = new UnsafeHashMap<TK, TV>(capacity, allocator);
            AddPointer((long)GetMapBufferPointer(map), allocator, stackTraceDepth + 1);
            return map;
        }
        /// <summary>
        /// Allocates an unsafe multi hash map with the given allocation parameters. Adds to tracker for leak detection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [IgnoreWarning(1371)]
        public static unsafe UnsafeMultiHashMap<TK, TV> AllocateUnsafeMultiHashMap<TK, TV>(int capacity, Allocator allocator, int stackTraceDepth = 0)
            where TK : struct, IEquatable<TK>
            where TV : struct
        {
            UnsafeMultiHashMap<TK, TV> map = new UnsafeMultiHashMap<TK, TV>(capacity, allocator);
            AddPointer((long)GetMultiMapBufferPointer(map), allocator, stackTraceDepth + 1);
            return map;
        }
        /// <summary>
        /// Allocates an unsafe bit array with the given allocation parameters. Adds to tracker for leak detection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [IgnoreWarning(1371)]
        public static unsafe UnsafeBitArray AllocateUnsafeBitArray(int capacity, Allocator allocator, int stackTraceDepth = 0)
        {
            UnsafeBitArray array = new UnsafeBitArray(capacity, allocator, NativeArrayOptions.ClearMemory);
            AddPointer((long)GetBitArrayBufferPointer(array), allocator, stackTraceDepth + 1);
            return array;
        }

        /// <summary>
        /// Allocates an unsafe chunk of memory with the given allocation parameters. Adds to tracker for leak detection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void* Malloc(long size, int alignment, Allocator allocator, int stackTraceDepth = 0)
        {
            void* ptr = UnsafeUtility.Malloc(size, alignment, allocator);
            AddPointer((long)ptr, allocator, stackTraceDepth + 1);
            return ptr;
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Deallocates an unsafe list with the given allocation parameters. Removes from tracker for leak detection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void Dispose(UnsafeList* list)
        {
            // The allocator is read before Destroy, because the list header is freed by it.
            RemovePointer((long)(IntPtr)list, list->Allocator);
            UnsafeList.Destroy(list);
        }
        /// <summary>
        /// Deallocates an unsafe hash map with the given allocation parameters. Removes from tracker for leak detection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [IgnoreWarning(1371)]
        public static unsafe void Dispose<TK, TV>(UnsafeHashMap<TK, TV> map)
            where TK : struct, IEquatable<TK>
            where TV : struct
        {
            // The pointer and allocator come from the raw map layout and must be read before
            // Dispose releases the buffer.
            RemovePointer((long)GetMapBufferPointer(map), GetHashMapAllocator(map));
            map.Dispose();
        }
        /// <summary>
        /// Deallocates an unsafe multi hash map with the given allocation parameters. Removes from tracker for leak detection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [IgnoreWarning(1371)]
        public static unsafe void Dispose<TK, TV>(UnsafeMultiHashMap<TK, TV> map)
            where TK : struct, IEquatable<TK>
            where TV : struct
        {
            RemovePointer((long)GetMultiMapBufferPointer(map), GetMultiMapAllocator(map));
            map.Dispose();
        }

        /// <summary>
        /// Deallocates an unsafe bit array with the given allocation parameters. Removes from tracker for leak detection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [IgnoreWarning(1371)]
        public static unsafe void Dispose(UnsafeBitArray array)
        {
            RemovePointer((long)GetBitArrayBufferPointer(array), array.Allocator);
            array.Dispose();
        }

        /// <summary>
        /// Deallocates an unsafe hash map with the given allocation parameters. Removes from tracker for leak detection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [IgnoreWarning(1371)]
        public static unsafe JobHandle Dispose<TK, TV>(UnsafeHashMap<TK, TV> map, JobHandle handle)
            where TK : struct, IEquatable<TK>
            where TV : struct
        {
            // The entry is removed at once, although the memory is freed only after the handle's
            // jobs finish.
            RemovePointer((long)GetMapBufferPointer(map), GetHashMapAllocator(map));
            return map.Dispose(handle);
        }
        /// <summary>
        /// Deallocates an unsafe multi hash map with the given allocation parameters. Removes from tracker for leak detection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [IgnoreWarning(1371)]
        public static unsafe JobHandle Dispose<TK, TV>(UnsafeMultiHashMap<TK, TV> map, JobHandle handle)
            where TK : struct, IEquatable<TK>
            where TV : struct
        {
            RemovePointer((long)GetMultiMapBufferPointer(map), GetMultiMapAllocator(map));
            return map.Dispose(handle);
        }

        /// <summary>
        /// Deallocates an unsafe bit array with the given allocation parameters. Removes from tracker for leak detection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [IgnoreWarning(1371)]
        public static unsafe JobHandle Dispose(UnsafeBitArray array, JobHandle handle)
        {
            RemovePointer((long)GetBitArrayBufferPointer(array), array.Allocator);
            return array.Dispose(handle);
        }
        /// <summary>
        /// Deallocates an unsafe chunk of memory with the given allocation parameters. Removes from tracker for leak detection.        
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void Free(void* ptr, Allocator allocator)
        {
            RemovePointer((long)ptr, allocator);
            UnsafeUtility.Free(ptr, allocator);
        }
        #endregion

        #region Other
        /// <summary>
        /// Logs any unfreed allocated memroy still in the factory
        /// </summary>
        [Conditional("ENABLE_UNITY_COLLECTIONS_CHECKS")]
        public static void LogLeaks()
        {
            // Without stack-trace leak detection no traces exist, so one generic error is logged
            // per leaked pointer.
            lock (_traces)
            {
                if (NativeLeakDetection.Mode != NativeLeakDetectionMode.EnabledWithStackTrace)
                {
                    foreach (var key in _traces.Keys)
                    {
                        UnityEngine.Debug.LogError("[ALLOCATION FACTORY] Unsafe Memory Leaked! Turn on deep tracing to find location!");
                    }
                    return;
                }
                foreach (var pair in _traces)
                {
                    // Entries made before deep tracing was turned on have no stack trace.
                    if (pair.Value.stackTrace == null)
                    {
                        UnityEngine.Debug.LogError("[ALLOCATION FACTORY] Unsafe Memory Leaked! Turn on deep tracing to find location!");
                        continue;
                    }
                    string message = "[ALLOCATION FACTORY] Unsafe Memory Leaked! Allocated at: " + DebugUtil.GetStackTrace(pair.Value.stackTrace);
                    string fileName = "";
                    int line = 0;
                    // Frame 0 is the allocating caller, given the depth offset used when
                    // recording.
                    if (pair.Value.stackTrace.FrameCount > 0)
                    {
                        fileName = pair.Value.stackTrace.GetFrame(0).GetFileName();
                        line = pair.Value.stackTrace.GetFrame(0).GetFileLineNumber();
                    }
                    UnityEngine.Debug.LogError(message + $"\n{fileName}:{line}");
                }
            }
        }
        /// <summary>
        /// Gets the entry count of macros in the factory. Any macros still in the factory were not deallocated with a call to the
        /// allocation factory
        /// </summary>
        public static int EntryCount()
        {
            lock (_traces)
            {
                return _traces.Count;
            }
        }
        /// <summary>
        /// Clears all entries in the factory. Note that this will not deallocate anything that has not been freed. Can be useful if dealing with asset bundles that may
        /// have allocated some memory but can't be unloaded
        /// </summary>
        [Conditional("ENABLE_UNITY_COLLECTIONS_CHECKS")]
        public static void Clear()
        {
            lock (_traces)
            {
                _traces.Clear();
            }
        }
        #endregion
        #region Internal
        /// <summary>
        /// Compiled out without collection checks, and skipped in Burst code, so tracking happens
        /// only in managed calls.
        /// </summary>
        [Conditional("ENABLE_UNITY_COLLECTIONS_CHECKS")]
        [BurstDiscard]
        private unsafe static void AddPointer(long ptrLong, Allocator allocator, int stackTraceDepth)
        {
            void* ptr = (void*)ptrLong;

            // Temp memory is freed automatically, so it is never tracked and its frees are skipped
            // to match.
            if (allocator == Allocator.Temp)
                return;

            if (forceDisable)
                return;

            // Burst-compiled callers never reach this method, so any tracking would have gaps;
            // tracking is turned off and a warning is logged once.
            if (BurstCompiler.Options.IsEnabled)
            {
                if (!_burstWarned)
                {
                    _burstWarned = true;
                    UnityEngine.Debug.LogWarning("[ALLOCATION FACTORY] Burst is enabled, unsafe allocation will NOT be tracked!");
                }
                return;
            }

            var key = new AllocationEntryKey(ptr);
            var entry = new AllocationEntry();
            if (NativeLeakDetection.Mode == NativeLeakDetectionMode.EnabledWithStackTrace)
            {
                // One extra frame skips AddPointer itself.
                entry.stackTrace = new StackTrace(stackTraceDepth + 1, true);
            }

            lock (_traces)
            {
                // An address already present means it was allocated again without going through
                // our free; the old entry is reported, then overwritten.
                if (_traces.TryGetValue(key, out AllocationEntry alloc))
                {
                    if (NativeLeakDetection.Mode != NativeLeakDetectionMode.EnabledWithStackTrace || alloc.stackTrace == null)
                    {
                        UnityEngine.Debug.LogError("[ALLOCATION FACTORY] Pointer already allocated for memory! Turn on deep tracing to find location!");
                    }
                    else
                    {
                        string message = "[ALLOCATION FACTORY] Pointer already allocated for memory! Allocated at: " + DebugUtil.GetStackTrace(alloc.stackTrace);
                        string fileName = "";
                        int line = 0;
                        if (alloc.stackTrace.FrameCount > 0)
                        {
                            fileName = alloc.stackTrace.GetFrame(0).GetFileName();
                            line = alloc.stackTrace.GetFrame(0).GetFileLineNumber();
                        }
                        UnityEngine.Debug.LogError(message + $"\n{fileName}:{line}");
                    }
                }
                _traces[key] = entry;
            }
        }

        [Conditional("ENABLE_UNITY_COLLECTIONS_CHECKS")]
        [BurstDiscard]
        private unsafe static void RemovePointer(long ptrLong, Allocator allocator)
        {
            void* ptr = (void*)ptrLong;
            if (allocator == Allocator.Temp)
                return;

            // Must use the same skip rules as AddPointer, or untracked frees would be reported as
            // double frees.
            if (forceDisable || BurstCompiler.Options.IsEnabled)
                return;
            var key = new AllocationEntryKey(ptr);

            lock (_traces)
            {
                if (_traces.ContainsKey(key))
                {
                    _traces.Remove(key);
                    return;
                }

                // Also reached for memory allocated while tracking was off or after Clear.
                UnityEngine.Debug.LogError("[ALLOCATION FACTORY] Pointer not found in factory! Pointer was likely disposed twice!");
            }
        }

        unsafe static void* GetMapBufferPointer<TK, TV>(UnsafeHashMap<TK, TV> map)
            where TK : struct, IEquatable<TK>
            where TV : struct
        {
            // Reinterprets the map as its first fields; this depends on the Collections layout
            // putting the buffer pointer first and the allocator next.
            return (void*)(IntPtr)(UnsafeUtility.As<UnsafeHashMap<TK, TV>, InterpretedUnsafeHashMap>(ref map)).bufferPtr;
        }
        unsafe static void* GetMultiMapBufferPointer<TK, TV>(UnsafeMultiHashMap<TK, TV> map)
            where TK : struct, IEquatable<TK>
            where TV : struct
        {
            return (void*)(IntPtr)(UnsafeUtility.As<UnsafeMultiHashMap<TK, TV>, InterpretedUnsafeMultiHashMap>(ref map)).bufferPtr;
        }
        unsafe static void* GetBitArrayBufferPointer(UnsafeBitArray array)
        {
            // Takes the bit array's first 8 bytes as its buffer pointer, which again depends on
            // the Collections layout.
            return (void*)(IntPtr)(UnsafeUtility.As<UnsafeBitArray, long>(ref array));
        }

        static Allocator GetHashMapAllocator<TK, TV>(UnsafeHashMap<TK, TV> map)
            where TK : struct, IEquatable<TK>
            where TV : struct
        {
            return (UnsafeUtility.As<UnsafeHashMap<TK, TV>, InterpretedUnsafeHashMap>(ref map)).allocator;
        }
        static Allocator GetMultiMapAllocator<TK, TV>(UnsafeMultiHashMap<TK, TV> map)
            where TK : struct, IEquatable<TK>
            where TV : struct
        {
            return (UnsafeUtility.As<UnsafeMultiHashMap<TK, TV>, InterpretedUnsafeMultiHashMap>(ref map)).allocator;
        }

        private struct InterpretedUnsafeHashMap
        {
            public long bufferPtr;
            public Allocator allocator;
        }
        private struct InterpretedUnsafeMultiHashMap
        {
            public long bufferPtr;
            public Allocator allocator;
        }
        #endregion
    }
}
