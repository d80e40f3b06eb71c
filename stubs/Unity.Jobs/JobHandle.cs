// Stand-in for Unity.Jobs.JobHandle (Unity's job system): jobs run at once on the calling
// thread, so every handle is already complete. The layout (IntPtr jobGroup; int version) is the
// one JobHandleExtensions checks by reflection.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Unity.Jobs
{
    [StructLayout(LayoutKind.Sequential)]
    public struct JobHandle
    {
        private IntPtr jobGroup;
        private int version;

        private static int _lastVersion;

        /// <summary>A handle for work that has just run; jobGroup is never zero.</summary>
        internal static JobHandle Completed()
        {
            JobHandle handle;
            handle.jobGroup = (IntPtr)1;
            handle.version = Interlocked.Increment(ref _lastVersion);
            return handle;
        }

        public bool IsCompleted => true;

        public void Complete() { }

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1) => Completed();

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1, JobHandle job2) => Completed();
    }
}
