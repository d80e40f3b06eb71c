// Stand-in for Unity.Burst (Unity's Burst compiler): nothing is compiled, so the attributes carry
// nothing, BurstCompiler.Options.IsEnabled is false, and SharedStatic<T> is a plain static slot.
using System;
using System.Runtime.CompilerServices;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public class BurstCompileAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class BurstDiscardAttribute : Attribute
    {
    }

    public static class BurstCompiler
    {
        public static BurstCompilerOptions Options { get; } = new BurstCompilerOptions();
    }

    public sealed class BurstCompilerOptions
    {
        internal BurstCompilerOptions()
        {
        }

        /// <summary>Always false: there is no Burst compiler here, every job runs as managed code.</summary>
        public bool IsEnabled => false;

        public bool EnableBurstCompileSynchronously { get; }
    }

    /// <summary>One value of T shared by every caller that names the same TContext.</summary>
    public readonly struct SharedStatic<T> where T : struct
    {
        private readonly StrongBox<T> _box;

        private SharedStatic(StrongBox<T> box)
        {
            _box = box;
        }

        public ref T Data => ref _box.Value;

        public static SharedStatic<T> GetOrCreate<TContext>() => new SharedStatic<T>(Slot<TContext>.Box);

        // The runtime creates one Slot class, and so one box, per (T, TContext) pair.
        private static class Slot<TContext>
        {
            public static readonly StrongBox<T> Box = new StrongBox<T>();
        }
    }
}

namespace Unity.Burst.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class IgnoreWarningAttribute : Attribute
    {
        public IgnoreWarningAttribute(int warning)
        {
        }
    }
}

namespace Unity.Burst.Intrinsics
{
    // Placeholder so `using Unity.Burst.Intrinsics;` resolves; the project uses no intrinsics.
    public static class X86
    {
    }
}
