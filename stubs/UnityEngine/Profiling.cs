// Stand-in for Unity's profiler API, UnityEngine.Profiling (Recorder, CustomSampler) and
// Unity.Profiling (ProfilerMarker) (Unity engine, not rebuilt): a sampler's Begin/End pair is
// timed with a Stopwatch and added as one sample block to the Recorder of the same name while that
// recorder is enabled. Recorders accumulate from the moment they are enabled; there are no frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine.Profiling
{
    public sealed class Recorder
    {
        private static readonly Dictionary<string, Recorder> _recorders = new Dictionary<string, Recorder>();

        private int _sampleBlockCount;
        private long _elapsedNanoseconds;

        private Recorder()
        {
        }

        /// <summary>The one recorder for this sampler name.</summary>
        public static Recorder Get(string samplerName)
        {
            lock (_recorders)
            {
                if (!_recorders.TryGetValue(samplerName, out Recorder recorder))
                {
                    recorder = new Recorder();
                    _recorders[samplerName] = recorder;
                }
                return recorder;
            }
        }

        public bool enabled { get; set; }

        public int sampleBlockCount => _sampleBlockCount;

        public long elapsedNanoseconds => _elapsedNanoseconds;

        internal static void AddSample(string samplerName, long nanoseconds)
        {
            Recorder recorder;
            lock (_recorders)
            {
                if (!_recorders.TryGetValue(samplerName, out recorder))
                {
                    return;
                }
            }
            lock (recorder)
            {
                if (!recorder.enabled)
                {
                    return;
                }
                recorder._sampleBlockCount++;
                recorder._elapsedNanoseconds += nanoseconds;
            }
        }
    }

    public sealed class CustomSampler
    {
        private readonly Stack<long> _starts = new Stack<long>();

        private CustomSampler(string name)
        {
            this.name = name;
        }

        public static CustomSampler Create(string name)
        {
            return new CustomSampler(name);
        }

        public string name { get; }

        public void Begin()
        {
            lock (_starts)
            {
                _starts.Push(Stopwatch.GetTimestamp());
            }
        }

        /// <summary>Closes the innermost Begin; an End without a Begin does nothing.</summary>
        public void End()
        {
            long start;
            lock (_starts)
            {
                if (_starts.Count == 0)
                {
                    return;
                }
                start = _starts.Pop();
            }
            long ticks = Stopwatch.GetTimestamp() - start;
            Recorder.AddSample(name, (long)(ticks * (1e9 / Stopwatch.Frequency)));
        }
    }
}

namespace Unity.Profiling
{
    /// <summary>A named marker whose Begin/End feed the Recorder of the same name.</summary>
    public struct ProfilerMarker
    {
        private readonly UnityEngine.Profiling.CustomSampler _sampler;

        public ProfilerMarker(string name)
        {
            _sampler = UnityEngine.Profiling.CustomSampler.Create(name);
        }

        public void Begin()
        {
            _sampler?.Begin();
        }

        public void End()
        {
            _sampler?.End();
        }

        /// <summary>Begins now and ends when the scope is disposed.</summary>
        public AutoScope Auto()
        {
            Begin();
            return new AutoScope(this);
        }

        public struct AutoScope : IDisposable
        {
            private readonly ProfilerMarker _marker;

            internal AutoScope(ProfilerMarker marker)
            {
                _marker = marker;
            }

            public void Dispose()
            {
                _marker.End();
            }
        }
    }
}
