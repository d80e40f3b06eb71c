// Stand-in for Unity.Jobs.LowLevel.Unsafe (Unity's job system): whether the current thread is
// running a job, and combining handles given by pointer.
using System;

namespace Unity.Jobs.LowLevel.Unsafe
{
    public static class JobsUtility
    {
        [ThreadStatic]
        private static bool _isExecutingJob;

        /// <summary>True only while a job's Execute runs on this thread.</summary>
        public static bool IsExecutingJob => _isExecutingJob;

        /// <summary>Marks this thread as running a job until the returned scope is disposed.</summary>
        internal static JobScope EnterJob()
        {
            JobScope scope = new JobScope(_isExecutingJob);
            _isExecutingJob = true;
            return scope;
        }

        /// <summary>Puts back the flag's earlier value, also when Execute throws.</summary>
        internal readonly struct JobScope : IDisposable
        {
            private readonly bool _previous;

            public JobScope(bool previous)
            {
                _previous = previous;
            }

            public void Dispose()
            {
                _isExecutingJob = _previous;
            }
        }
    }

    public static class JobHandleUnsafeUtility
    {
        /// <summary>Completes the count handles at jobs and returns one completed handle.</summary>
        public static unsafe JobHandle CombineDependencies(JobHandle* jobs, int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            if (jobs == null && count > 0)
            {
                throw new ArgumentNullException(nameof(jobs));
            }

            for (int i = 0; i < count; i++)
            {
                jobs[i].Complete();
            }
            return JobHandle.Completed();
        }
    }
}
