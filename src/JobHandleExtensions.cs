/*
 * Reads Unity's JobHandle internals by copying its bytes into JobHandleData, a struct laid out the
 * same way. The static constructor compares both structs' field offsets and total size and throws
 * on any mismatch, so the first use of any member fails instead of reading a wrong layout. IsValid
 * treats a zero job group pointer as an invalid handle. CombineDependenciesFast hands a
 * NativeList's buffer straight to the low-level combine call.
 */
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Jobs.LowLevel.Unsafe;

public static class JobHandleExtensions
{

    private static int _jobGroupOffset;
    private static int _versionOffset;
    private static int _jobHandleSize;
    private static int _ourJobGroupOffset;
    private static int _ourVersionOffset;
    private static int _ourJobHandleSize;

    static JobHandleExtensions()
    {
        // NonPublic is included so the lookup also finds the private fields of JobHandle.
        _jobGroupOffset = UnsafeUtility.GetFieldOffset(typeof(JobHandle).GetField("jobGroup", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
        _versionOffset = UnsafeUtility.GetFieldOffset(typeof(JobHandle).GetField("version", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
        _jobHandleSize = UnsafeUtility.SizeOf(typeof(JobHandle));

        _ourJobGroupOffset = UnsafeUtility.GetFieldOffset(typeof(JobHandleData).GetField(nameof(JobHandleData.jobGroup), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
        _ourVersionOffset = UnsafeUtility.GetFieldOffset(typeof(JobHandleData).GetField(nameof(JobHandleData.version), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
        _ourJobHandleSize = UnsafeUtility.SizeOf(typeof(JobHandleData));


        // All three values must match: one offset or size differing is enough to throw.
        if (_jobGroupOffset != _ourJobGroupOffset ||
                _versionOffset != _ourVersionOffset ||
                _jobHandleSize != _ourJobHandleSize)
        {
            throw new Exception($"Unity's JobHandle ({_jobHandleSize} bytes) does not match the struct layout of our JobHandleData ({_ourJobHandleSize} bytes). " +
                                "Most likely the jobs package was updated and appropriate changes need to be made here.");
        }
    }


    /// <summary>
    /// Our layout of the internal JobHandle, allowing us to reinterpret_cast it.
    /// </summary>
    public struct JobHandleData
    {
        /// <summary>
        /// Field order and types must mirror JobHandle, since the static constructor checks the
        /// offsets and size against it.
        /// </summary>
        public IntPtr jobGroup;
        public int version;

        public override string ToString()
        {
            return $"ptr: {jobGroup} version: {version}";
        }
    }

    public unsafe static JobHandleData GetInternalData(this JobHandle handle)
    {
        JobHandleData data;
        // Copies the raw bytes of the by-value handle parameter into data; this is only meaningful
        // because the layouts were checked at type load.
        UnsafeUtility.CopyPtrToStructure(UnsafeUtility.AddressOf(ref handle), out data);
        return data;
    }

    public static bool IsValid(this JobHandle handle)
    {
        return IsJobGroupValid(handle.GetInternalData().jobGroup);
    }

    public static bool IsJobGroupValid(IntPtr jobGroup)
    {
        // default(JobHandle) is all zeros, so its jobGroup is zero and IsValid returns false for
        // it.
        return jobGroup != IntPtr.Zero;
    }

    /// <summary>
    /// Calls JobHandle.CombineDependencies() without allocation. Higher performance!
    /// </summary>
    /// <param name="handles">Handles.</param>
    public unsafe static JobHandle CombineDependenciesFast(NativeList<JobHandle> handles)
    {
        // Reads handles.Length handles directly from the list's buffer, so no temporary array is
        // built.
        return JobHandleUnsafeUtility.CombineDependencies((JobHandle*)NativeListUnsafeUtility.GetUnsafePtr(handles), handles.Length);

    }
}
