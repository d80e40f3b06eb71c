// Stand-in for Unity.Collections (a library): the allocator and option enums, leak detection
// settings and the job-safety attributes. The attributes carry nothing; no safety system reads them.
using System;

namespace Unity.Collections
{
    /// <summary>Where a container's memory comes from. Invalid (the default) means "not created".</summary>
    public enum Allocator
    {
        Invalid = 0,
        Temp = 1,
        TempJob = 2,
        Persistent = 3,
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1,
    }

    public enum NativeLeakDetectionMode
    {
        Disabled,
        Enabled,
        EnabledWithStackTrace,
    }

    /// <summary>A setting only: the stand-in tracks no allocations itself.</summary>
    public static class NativeLeakDetection
    {
        public static NativeLeakDetectionMode Mode { get; set; } = NativeLeakDetectionMode.Enabled;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableUnsafePtrRestrictionAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableContainerSafetyRestrictionAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeSetThreadIndexAttribute : Attribute
    {
    }
}
