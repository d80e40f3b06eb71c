/*
 * Computes checksums and 32-bit hashes of raw memory, native containers and single values, either
 * directly or as Unity jobs that write into a NativeItem<uint>. Checksum entry points reduce their
 * input to a byte pointer and byte count, then choose by size: 10000 bytes or fewer get a
 * Fletcher-16 value, larger buffers get a hash of four 4-byte lanes over 16-byte blocks, a tail
 * pass and a final mix. The scheduled hash splits that work into four lane jobs sharing a
 * temporary array, then a combining job and a finishing job chained by JobHandle dependencies.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using PriviTia.Containers;
using PriviTia.Math;

namespace PriviTia.Hash {
    public static class GGHash {
        #region Constants
        /// <summary>
        /// Multipliers shared by the lane rounds, the tail loops and the final mix of both hash
        /// paths; the direct and job paths only produce equal hashes while both use these same
        /// values.
        /// </summary>
        private const uint PRIME32_1 = 2654435761U;
        private const uint PRIME32_2 = 2246822519U;
        private const uint PRIME32_3 = 3266489917U;
        private const uint PRIME32_4 =  668265263U;
        private const uint PRIME32_5 =  374761393U;

        //this length limits the use of simpler/faster checksum algorithms
        private const int LENGTH_USE_FLETCHER = 10000;
        #endregion  //Constants

        //store the hash of a type, so we don't need to generate it on the fly
        private static Dictionary<Type, uint> _typeToHashes = new();

        #region Schedule
        /// <summary>
        /// Byte count is element count times SizeOf&lt;T&gt;, e.g. 100 floats give 400 bytes and
        /// take the Fletcher branch; only the array's pointer is passed on, so its memory must stay
        /// alive until the returned handle completes.
        /// </summary>
        public static unsafe JobHandle 
        ScheduleCalculateChecksum<T>(NativeArray<T> buffer, NativeItem<uint> result, JobHandle handle = default) where T : struct {
            return ScheduleCalculateChecksum(buffer.GetUnsafeReadOnlyPtr(), buffer.Length * UnsafeUtility.SizeOf<T>(), result, handle);
        }

        /// <summary>
        /// Same as the array overload, over the slice's own start and length.
        /// </summary>
        public static unsafe JobHandle 
        ScheduleCalculateChecksum<T>(NativeSlice<T> buffer, NativeItem<uint> result, JobHandle handle = default) where T : struct {
            return ScheduleCalculateChecksum(buffer.GetUnsafeReadOnlyPtr(), buffer.Length * UnsafeUtility.SizeOf<T>(), result, handle);
        }

        /// <summary>
        /// Unlike the pointer overloads, the list's length and data are read inside the job, so the
        /// size decision is made when the job runs, after the jobs in handle.
        /// </summary>
        public static JobHandle
        ScheduleCalculateChecksum<T>(NativeList<T> list, NativeItem<uint> result, JobHandle handle = default) where T : struct {
            return new CalculateChecksumJob<T>() {
                list   = list,
                result = result,
            }.Schedule(handle);
        }

        /// <summary>
        /// The algorithm is chosen from the byte count at schedule time: 10000 bytes or fewer run
        /// one Fletcher16Job, 10001 or more go to the scheduled hash with seed 0. bufferPtr is only
        /// stored in the jobs, so the memory must outlive them.
        /// </summary>
        public static unsafe JobHandle ScheduleCalculateChecksum(void* bufferPtr, int length, NativeItem<uint> result, JobHandle handle = default) {
            if(length <= LENGTH_USE_FLETCHER) {
                return new Fletcher16Job {
                    bufferPtr = (byte*) bufferPtr,
                    length    = length,
                    result    = result
                }.Schedule(handle);
            }

            return ScheduleCalculateHash(bufferPtr, length, result, 0, handle);
        }
        #endregion  //Schedule

        #region Calculate
        /// <summary>
        /// Calculate a checksum of the native array data
        /// </summary>
        public static unsafe uint CalculateChecksum<T>(NativeArray<T> arr) where T : struct {
            // Reads the array's memory through its read-only pointer, Length * SizeOf<T> bytes in
            // all.
            return CalculateChecksum((byte*) arr.GetUnsafeReadOnlyPtr(), arr.Length * UnsafeUtility.SizeOf<T>());
        }

        /// <summary>
        /// Calculate a checksum of the native list data
        /// </summary>
        public static uint CalculateChecksum<T>(NativeList<T> list) where T : struct {
            return CalculateChecksum(list.AsArray());
        }

        /// <summary>
        /// Calculates a checksum of the item's data
        /// </summary>
        public static uint CalculateChecksum<T>(NativeItem<T> item) where T : struct {
            // The item's value is read immediately on the calling thread, so any job writing it
            // must be complete first.
            return CalculateChecksum(item.GetValue());
        }

        public static uint CalculateCustomChecksum<T>(NativeArray<T> arr) where T : struct, ICustomChecksum {
            // An empty array yields 0 and one element yields its own checksum unchanged; otherwise
            // checksums are folded left to right, so element order affects the result.
            if(arr.Length == 0) return 0;
            var result = arr[0].GetChecksum();

            for(int i = 1; i < arr.Length; ++i) {
                result = Combine(result, arr[i].GetChecksum());
            }

            return result;
        }

        public static uint CalculateCustomChecksum<T>(NativeList<T> list) where T : struct, ICustomChecksum {
            return CalculateCustomChecksum(list.AsArray());
        }

        public static unsafe uint CalculateChecksum<T>(UnsafeNativeArray<T> arr) where T : struct {
            // Same byte count rule as the NativeArray overload, taken from the buffer pointer of
            // this array type.
            return CalculateChecksum((byte*) arr.GetBufferPointer(), arr.Length * UnsafeUtility.SizeOf<T>());
        }

        public static uint CalculateChecksum<T>(UnsafeNativeList<T> list) where T : struct {
            return CalculateChecksum(list.AsArray());
        }

        /// <summary>
        /// Calculates the checksum of the item's data
        /// </summary>
        public static uint CalculateChecksum<T>(UnsafeNativeItem<T> item) where T : struct {
            return CalculateChecksum(item.GetValue());
        }


        public static uint CalculateCustomChecksum<T>(UnsafeNativeArray<T> arr) where T : struct, ICustomChecksum {
            // Same fold as the NativeArray overload: for three elements the result is
            // Combine(Combine(c0, c1), c2).
            if(arr.Length == 0) return 0;
            var result = arr[0].GetChecksum();

            for(int i = 1; i < arr.Length; ++i) {
                result = Combine(result, arr[i].GetChecksum());
            }

            return result;
        }

        public static uint CalculateCustomChecksum<T>(UnsafeNativeList<T> list) where T : struct, ICustomChecksum {
            return CalculateCustomChecksum(list.AsArray());
        }

        /// <summary>
        /// Calculate a checksum of the buffer
        /// </summary>
        public static unsafe uint CalculateChecksum(byte* bufferPtr, int length) {
            // Fletcher16 returns 16 bits widened to uint, so any checksum of 10000 bytes or fewer
            // is below 65536, while larger buffers use the full 32-bit hash; values from the two
            // size ranges come from different algorithms.
            if(length <= LENGTH_USE_FLETCHER) {
                return Fletcher16(bufferPtr, length);
            }

            return CalculateHash(bufferPtr, length);
        }

        /// <summary>
        /// Calculates the checksum of the referenced variable's data
        /// </summary>
        public static unsafe uint CalculateChecksum<T>(T s) where T : struct {
            // s is a by-value copy, so its address stays valid for this call; the raw SizeOf<T>
            // bytes of that copy are what gets checksummed.
            return CalculateChecksum((byte*)UnsafeUtility.AddressOf(ref s), UnsafeUtility.SizeOf<T>());
        }

        /// <summary>
        /// Schedules as xxHash job
        /// </summary>
        public static unsafe JobHandle ScheduleCalculateHash(void* bufferPtr, int length, NativeItem<uint> result, uint seed = 0, JobHandle handle = default) {
            int index = 0;

            if (length >= 16) {
                // Example: length 37 gives limit 32, so the lanes cover bytes 0..31 and
                // FinishHashJob handles the remaining 5 as one 4-byte word and one byte, the same
                // split the direct CalculateHash uses.
                var limit = (length / 16) * 16; // round down to nearest multiple of 16
                // Holds the four lane accumulators, seeded here on the calling thread with the
                // same start values as CalculateHash; it is freed only after CalculatePostVJob has
                // read it.
                var vResults = new NativeArray<uint>(4, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                vResults[0] = seed + PRIME32_1 + PRIME32_2;
                vResults[1] = seed + PRIME32_2;
                vResults[2] = seed;
                vResults[3] = seed - PRIME32_1;

                var job = new CalculateVJob() {
                    result    = vResults,
                    limit     = limit,
                    bufferPtr = (byte*) bufferPtr,
                    vIndex    = 0,
                };
                // The four lane jobs depend only on handle and not on each other, so they may run
                // in parallel; each reads and writes just its own vResults element.
                var vHandle1 = job.Schedule(handle);

                // Scheduling copies the job struct, so changing vIndex afterwards does not affect
                // copies already scheduled.
                job.vIndex = 1;
                var vHandle2 = job.Schedule(handle);
                
                job.vIndex = 2;
                var vHandle3 = job.Schedule(handle);

                job.vIndex = 3;
                var vHandle4 = job.Schedule(handle);

                // The combining job must wait for all four lanes before reading their
                // accumulators.
                var vCalcHandle = JobHandle.CombineDependencies(vHandle1, vHandle2, JobHandle.CombineDependencies(vHandle3, vHandle4));

                handle = new CalculatePostVJob() {
                    vResults = vResults,
                    result   = result
                }.Schedule(vCalcHandle);

                // Disposal is chained after the combining job so the array is not freed while
                // still in use.
                handle = vResults.Dispose(handle);

                // FinishHashJob starts at the first byte the lanes did not consume.
                index = limit;
            }
            else {
                // Under 16 bytes no lane jobs run; once the jobs before it are done with result, the
                // seed value is written now and FinishHashJob starts from it.
                handle.Complete();
                // Same start value as the short-input branch of CalculateHash.
                result.SetValue(seed + PRIME32_5);
            }

            // Adds the length, mixes the tail bytes, applies the final mix and stores the hash in
            // result; callers must wait on the returned handle before reading it.
            return new FinishHashJob() {
                bufferPtr = (byte*) bufferPtr,
                index     = index,
                length    = length,
                result    = result,
            }.Schedule(handle);
        }

        /// <summary>
        /// Calculate a xxHash
        /// </summary>
        public static unsafe uint CalculateHash(NativeArray<byte> buffer, uint seed = 0) {
            return CalculateHash((byte*) buffer.GetUnsafeReadOnlyPtr(), buffer.Length, seed);
        }

        /// <summary>
        /// numOfBytes, not bytes.Length, sets how much is hashed, so it must not exceed the array
        /// length; the array is pinned only for this call.
        /// </summary>
        public static unsafe uint CalculateHash(byte[] bytes, int numOfBytes, uint seed = 0) {
            fixed (byte* bufferPtr = bytes) {
                return CalculateHash(bufferPtr, numOfBytes, seed);
            }
        }

        /// <summary>
        /// Consumes whole 16-byte blocks in four lanes, then 4-byte words, then single bytes, and
        /// finally mixes the bits. For length 20: one block (bytes 0..15), one word (16..19), no
        /// single bytes.
        /// </summary>
        public static unsafe uint CalculateHash(byte* bufferPtr, int length, uint seed = 0) {
            uint result;
            
            int index = 0;
            if (length >= 16) {
                // The loop continues while a full 16-byte block remains; with length 16, limit is
                // 0 and exactly one block is read.
                var limit = length - 16;
                var v1 = seed + PRIME32_1 + PRIME32_2;
                var v2 = seed + PRIME32_2;
                var v3 = seed + 0;
                var v4 = seed - PRIME32_1;

                do {
                    v1 = CalcSubHash(v1, bufferPtr, index);

                    index += 4;
                    v2 = CalcSubHash(v2, bufferPtr, index);
                    
                    index += 4;
                    v3 = CalcSubHash(v3, bufferPtr, index);
                    
                    index += 4;
                    v4 = CalcSubHash(v4, bufferPtr, index);
                    
                    index += 4;
                } while(index <= limit);

                // Merges the four lanes; CalculatePostVJob uses the same expression, which keeps
                // the direct and job paths equal.
                result = RotateLeft(v1, 1) + RotateLeft(v2, 7) + RotateLeft(v3, 12) + RotateLeft(v4, 18);
            }
            else {
                // Inputs under 16 bytes skip the lanes and start from the seed plus a constant.
                result = seed + PRIME32_5;
            }

            // The byte count enters the hash as well as the contents.
            result += (uint)length;

            // Reads whole 4-byte words as uint in the machine's byte order.
            while (index <= length - 4) {
                result += *(uint*)(bufferPtr + index) * PRIME32_3;
                result = RotateLeft(result, 17) * PRIME32_4;
                index += 4;
            }

            // At most three leftover bytes reach this loop.
            while(index < length) {
                result += bufferPtr[index] * PRIME32_5;
                result = RotateLeft(result, 11) * PRIME32_1;
                index += 1;
            }

            // Final mixing steps, repeated in FinishHashJob; both copies must stay identical for
            // the two paths to agree.
            result ^= result >> 15;
            result *= PRIME32_2;
            result ^= result >> 13;
            result *= PRIME32_3;
            result ^= result >> 16;

            return result;
        }

        /// <summary>
        /// Both hashes are read inside the job, so jobs in handle may still be writing them.
        /// </summary>
        public static JobHandle ScheduleCombineHashes(NativeItem<uint> hash1, NativeItem<uint> hash2, NativeItem<uint> result, JobHandle handle) {
            return new CombineHashWithNItemJob() {
                hash1  = hash1,
                hash2  = hash2,
                result = result
            }.Schedule(handle);
        }

        /// <summary>
        /// hash2 is copied into the job at schedule time, while hash1 is read when the job runs.
        /// </summary>
        public static JobHandle ScheduleCombineHashes(NativeItem<uint> hash1, uint hash2, NativeItem<uint> result, JobHandle handle) {
            return new CombineHashJob() {
                hash1  = hash1,
                hash2  = hash2,
                result = result
            }.Schedule(handle);
        }

        /// <summary>
        /// Replaces hash with its combination with updateWith when the job runs, in place.
        /// </summary>
        public static JobHandle ScheduleUpdateHash(NativeItem<uint> hash, NativeItem<uint> updateWith, JobHandle handle) {
            return new UpdateHashWithNItemJob() {
                hash       = hash,
                updateWith = updateWith
            }.Schedule(handle);
        }

        public static JobHandle ScheduleUpdateHash(NativeItem<uint> hash, uint updateWith, JobHandle handle) {
            return new UpdateHashJob {
                hash       = hash,
                updateWith = updateWith
            }.Schedule(handle);
        }
        #endregion  //Calculate

        #region Combine
        /// <summary>
        /// Combines the first and second values using a simple inline FNV hashing function
        /// </summary>
        /// <param name="value1">some value</param>
        /// <param name="value2">some other value</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint Combine(uint value1, uint value2) {
            // Starts from the basis multiplied once by the prime, then xors in eight bytes (value1
            // low to high, then value2 low to high), multiplying by the prime after each except
            // the last. Arithmetic wraps modulo 2^32 inside unchecked. Bytes are fed in argument
            // order, so swapping value1 and value2 hashes a different byte sequence.
            const uint fnvOffsetBasis = 2166136261;
            const uint fnvPrime = 16777619;

            return unchecked((((((((
                fnvOffsetBasis * fnvPrime
                ^ (value1 & 0x000000FF)) * fnvPrime
                ^ ((value1 & 0x0000FF00) >> 8)) * fnvPrime
                ^ ((value1 & 0x00FF0000) >> 16)) * fnvPrime
                ^ ((value1 & 0xFF000000) >> 24)) * fnvPrime
                ^ (value2 & 0x000000FF)) * fnvPrime
                ^ ((value2 & 0x0000FF00) >> 8)) * fnvPrime
                ^ ((value2 & 0x00FF0000) >> 16)) * fnvPrime
                ^ ((value2 & 0xFF000000) >> 24));
        }

        /// <summary>
        /// Combines 3 values using a simple inline FNV hashing function
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="c3"></param>
        /// <returns></returns>
        public static uint Combine(uint c1, uint c2, uint c3) {
            // Left fold onto the two-value overload, so the argument order matters.
            return Combine(Combine(c1, c2), c3);
        }

        /// <summary>
        /// Combines 4 values using a simple inline FNV hashing function
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="c3"></param>
        /// <returns></returns>
        public static uint Combine(uint c1, uint c2, uint c3, uint c4){
            // Each longer overload extends the previous one by one more left-fold step.
            return Combine(Combine(c1, c2, c3), c4);
        }
        
        /// <summary>
        /// Combines 5 values using a simple inline FNV hashing function
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="c3"></param>
        /// <returns></returns>
        public static uint Combine(uint c1, uint c2, uint c3, uint c4, uint c5){
            return Combine(Combine(c1, c2, c3, c4), c5);
        }

        /// <summary>
        /// Combines 6 values using a simple inline FNV hashing function
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="c3"></param>
        /// <returns></returns>
        public static uint Combine(uint c1, uint c2, uint c3, uint c4, uint c5, uint c6){
            return Combine(Combine(c1, c2, c3, c4, c5), c6);
        }

        /// <summary>
        /// Combines 7 values using a simple inline FNV hashing function
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="c3"></param>
        /// <returns></returns>
        public static uint Combine(uint c1, uint c2, uint c3, uint c4, uint c5, uint c6, uint c7){
            return Combine(Combine(c1, c2, c3, c4, c5, c6), c7);
        }

        /// <summary>
        /// Combines 8 values using a simple inline FNV hashing function
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="c3"></param>
        /// <returns></returns>
        public static uint Combine(uint c1, uint c2, uint c3, uint c4, uint c5, uint c6, uint c7, uint c8){
            return Combine(Combine(c1, c2, c3, c4, c5, c6, c7), c8);
        }

        /// <summary>
        /// Combines 9 values using a simple inline FNV hashing function
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="c3"></param>
        /// <returns></returns>
        public static uint Combine(uint c1, uint c2, uint c3, uint c4, uint c5, uint c6, uint c7, uint c8, uint c9){
            return Combine(Combine(c1, c2, c3, c4, c5, c6, c7, c8), c9);
        }

        /// <summary>
        /// Combines 10 values using a simple inline FNV hashing function
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="c3"></param>
        /// <returns></returns>
        public static uint Combine(uint c1, uint c2, uint c3, uint c4, uint c5, uint c6, uint c7, uint c8, uint c9, uint c10){
            return Combine(Combine(c1, c2, c3, c4, c5, c6, c7, c8, c9), c10);
        }

        /// <summary>
        /// Combines 11 values together using a simple inline FNV hashing function
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="c3"></param>
        /// <returns></returns>
        public static uint Combine(uint c1, uint c2, uint c3, uint c4, uint c5, uint c6, uint c7, uint c8, uint c9, uint c10, uint c11){
            // Eleven values take ten nested two-value Combine calls.
            return Combine(Combine(c1, c2, c3, c4, c5, c6, c7, c8, c9, c10), c11);
        }

        /// <summary>
        /// One lane round: adds the 4-byte word at index times a prime, rotates left by 13 and
        /// multiplies; CalculateVJob writes the same steps inline, so both must change together.
        /// </summary>
        private static unsafe uint CalcSubHash(uint value, byte* bufferPtr, int index) {
            var readValue = *(uint*)(bufferPtr + index);

            value += readValue * PRIME32_2;
            value  = RotateLeft(value, 13);
            value *= PRIME32_1;

            return value;
        }

        private static uint RotateLeft(uint value, int count) {
            // All calls pass constants from 1 to 18, so both shift counts stay within 0..31.
            return (value << count) | (value >> (32 - count));
        }
        #endregion  //Combine

        #region Checksums
        /// <summary>
        /// Calculate a fletcher checksum of the nativearray data
        /// </summary>
        public static unsafe ushort Fletcher16<T>(NativeArray<T> data) where T : struct {
            // Length in bytes is element count times SizeOf<T>.
            return Fletcher16((byte*) data.GetUnsafeReadOnlyPtr(), data.Length * UnsafeUtility.SizeOf<T>());
        }

        public static unsafe ushort Fletcher16(byte* data, int len) {
            // For len 0 or less the loop is skipped and the result is 0xFFFF. For one byte 0x01:
            // sum1 becomes 0x100 and sum2 0x1FF, the folds give 1 and 0x100, the final reduction
            // gives 1 and 1, so the result is 0x0101.
            ushort sum1 = 0xff, sum2 = 0xff;
            while (len > 0) {
                // Bytes are added in blocks of at most 20 before each fold; remaining is at least
                // 1 here, which the do-while needs.
                var remaining = len > 20 ? 20 : len;
                len -= remaining;
                do {
                    sum1 += *data++;
                    sum2 += sum1;
                }while (--remaining > 0);

                // Adding the high byte to the low byte shrinks each sum while keeping it congruent
                // modulo 255.
                sum1 = (ushort)((sum1 & 0xff) + (sum1 >> 8));
                sum2 = (ushort)((sum2 & 0xff) + (sum2 >> 8));
            }

            /* Second reduction step to reduce sums to 8 bits */
            sum1 = (ushort)((sum1 & 0xff) + (sum1 >> 8));
            sum2 = (ushort)((sum2 & 0xff) + (sum2 >> 8));

            // sum2 forms the high byte and sum1 the low byte.
            return (ushort)((sum2 << 8) | sum1);
        }
        #endregion  //Checksums

        #region Hash Id's
        /// <summary>
        /// Calculates a hash of the type's assembly qualified name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static uint GetTypeHash<T>() {
            return GetTypeHash(typeof(T));
        }

        /// <summary>
        /// Calculates a hash of the type's assembly qualified name
        /// </summary>
        public static uint GetTypeHash(Type type) {
            // Computed on the first request for a type and served from the static cache
            // afterwards.
            if (!_typeToHashes.TryGetValue(type, out var result)) {
                // The string hash is reinterpreted as uint, so negative hash codes become large
                // unsigned values.
                result = (uint) type.AssemblyQualifiedName.GetHashCode();
                _typeToHashes[type] = result;
            }

            return result;
        }
        #endregion  //HashId

        #region Jobs
        /// <summary>
        /// One of four lane jobs: lane vIndex reads the words at byte offsets vIndex*4, vIndex*4+16
        /// and so on below limit; with limit 32, lane 2 reads offsets 8 and 24. The inline round
        /// must match CalcSubHash.
        /// </summary>
        [BurstCompile]
        private unsafe struct CalculateVJob : IJob {
            [NativeDisableUnsafePtrRestriction]
            public byte* bufferPtr;
            /// <summary>
            /// Lets four job instances share one array; each touches only element vIndex, so their
            /// writes do not overlap.
            /// </summary>
            [NativeDisableContainerSafetyRestriction]
            public NativeArray<uint> result;

            public int vIndex;
            public int limit;

            public void Execute() {
                var v = result[vIndex];
                for (var i = vIndex * 4; i < limit; i += 16) {
                    var readValue = *(uint*) (bufferPtr + i);
                    v += readValue * PRIME32_2;
                    v = (v << 13) | (v >> (32 - 13));
                    v *= PRIME32_1;
                }

                result[vIndex] = v;
            }
        }

        /// <summary>
        /// Merges the four lane results as CalculateHash does and writes the start value
        /// FinishHashJob reads.
        /// </summary>
        [BurstCompile]
        private struct CalculatePostVJob : IJob {
            public NativeArray<uint> vResults;

            [NativeDisableContainerSafetyRestriction]
            public NativeItem<uint> result;

            public void Execute() {
                var v1 = vResults[0];
                var v2 = vResults[1];
                var v3 = vResults[2];
                var v4 = vResults[3];

                result.SetValue(RotateLeft(v1, 1) + RotateLeft(v2, 7) + RotateLeft(v3, 12) + RotateLeft(v4, 18));
            }
        }

        /// <summary>
        /// Reads the start value from result, written by CalculatePostVJob or by the calling
        /// thread, and continues from index exactly like the tail of CalculateHash.
        /// </summary>
        [BurstCompile]
        private unsafe struct FinishHashJob : IJob {
            [NativeDisableUnsafePtrRestriction]
            public byte* bufferPtr;
            public int index;
            public int length;

            [NativeDisableContainerSafetyRestriction]
            public NativeItem<uint> result;

            public void Execute() {
                var hash = result.GetValue();
                hash += (uint) length;

                while(index <= length - 4) {
                    hash += *(uint*)(bufferPtr + index) * PRIME32_3;
                    hash = RotateLeft(hash, 17) * PRIME32_4;

                    index += 4;
                }

                while(index < length) {
                    hash += bufferPtr[index] * PRIME32_5;
                    hash = RotateLeft(hash, 11) * PRIME32_1;

                    index += 1;
                }

                hash ^= hash >> 15;
                hash *= PRIME32_2;
                hash ^= hash >> 13;
                hash *= PRIME32_3;
                hash ^= hash >> 16;

                result.SetValue(hash);
            }
        }

        /// <summary>
        /// Stores the 16-bit Fletcher value widened to uint.
        /// </summary>
        [BurstCompile]
        private unsafe struct Fletcher16Job : IJob {
            [NativeDisableUnsafePtrRestriction]
            public byte* bufferPtr;
            public int length;

            [NativeDisableContainerSafetyRestriction]
            public NativeItem<uint> result;

            public void Execute() {
                result.SetValue(Fletcher16(bufferPtr, length));
            }
        }

        /// <summary>
        /// Combines two hashes that are both read when the job runs.
        /// </summary>
        [BurstCompile]
        private struct CombineHashWithNItemJob : IJob {
            public NativeItem<uint> hash1;
            public NativeItem<uint> hash2;

            [NativeDisableContainerSafetyRestriction]
            public NativeItem<uint> result;

            public void Execute() {
                result.SetValue(Combine(hash1.GetValue(), hash2.GetValue()));
            }
        }

        [BurstCompile]
        private struct CombineHashJob : IJob {
            public NativeItem<uint> hash1;

            public uint hash2;

            [NativeDisableContainerSafetyRestriction]
            public NativeItem<uint> result;

            public void Execute() {
                result.SetValue(Combine(hash1.GetValue(), hash2));
            }
        }

        /// <summary>
        /// Reads and writes the same item, so the hash is updated in place.
        /// </summary>
        [BurstCompile]
        private struct UpdateHashWithNItemJob : IJob {
            [NativeDisableContainerSafetyRestriction]
            public NativeItem<uint> hash;

            public NativeItem<uint> updateWith;

            public void Execute() {
                hash.SetValue(Combine(hash.GetValue(), updateWith.GetValue()));
            }
        }

        [BurstCompile]
        private struct UpdateHashJob : IJob {
            [NativeDisableContainerSafetyRestriction]
            public NativeItem<uint> hash;

            public uint updateWith;

            public void Execute() {
                hash.SetValue(Combine(hash.GetValue(), updateWith));
            }
        }

        /// <summary>
        /// Applies the same 10000-byte threshold as CalculateChecksum, but measures the list when
        /// the job runs.
        /// </summary>
        [BurstCompile]
        private unsafe struct CalculateChecksumJob<T> : IJob where T : struct {
            [ReadOnly]
            public NativeList<T> list;

            [NativeDisableContainerSafetyRestriction]
            public NativeItem<uint> result;

            public void Execute() {
                var bytesLength = list.Length * UnsafeUtility.SizeOf<T>();

                if(bytesLength <= LENGTH_USE_FLETCHER) {
                    result.SetValue(Fletcher16(list.AsArray()));
                    return;
                }

                result.SetValue(CalculateHash((byte*)list.GetUnsafeReadOnlyPtr(), bytesLength));
            }
        }

        #endregion  //Jobs
    }
}
