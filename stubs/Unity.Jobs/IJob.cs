// Stand-in for Unity's job system (Unity.Jobs): the job interfaces and IJobExtensions.Schedule.
// There are no worker threads: Schedule runs the job at once on the calling thread and returns a
// handle that is already complete.
using Unity.Jobs.LowLevel.Unsafe;

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    // The project only names the other job interfaces in typeof(), so they declare no members.
    public interface IJobParallelFor
    {
    }

    public interface IJobFor
    {
    }

    public interface IJobParallelForDefer
    {
    }

    public interface IJobParallelForFilter
    {
    }

    public static class IJobExtensions
    {
        /// <summary>
        /// Completes dependsOn, then runs jobData.Execute() on this thread with
        /// JobsUtility.IsExecutingJob set, and returns a completed handle.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            dependsOn.Complete();
            using (JobsUtility.EnterJob())
            {
                jobData.Execute();
            }
            return JobHandle.Completed();
        }
    }
}
