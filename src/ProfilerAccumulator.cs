using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Profiling;

/// <summary>
/// Utility class that uses the ProfileRecorder API and accumulates the results
/// in a dictionary. You can the Get the total accumulated value after a certain range
/// and clear the stats.
/// </summary>
public static class ProfilerAccumulator
{
    private const double NANOSECONDS_PER_MILLISECOND = 1000000.0;
    private static Dictionary<string, Recorder> _recorders = new Dictionary<string, Recorder>();
    private static List<string> _labels = new List<string>();

    public static void Record(string label)
    {
        // Recorders only record in debug builds; in a release build GetResult reports no samples.
        if (!_recorders.ContainsKey(label))
        {
            var recorder = Recorder.Get(label);
            recorder.enabled = Debug.isDebugBuild;
            _recorders[label] = recorder;
            _labels.Add(label);
        }
    }
    public static void Record(CustomSampler sampler)
    {
        Record(sampler.name);
    }
    public struct RecordedResult : System.IComparable<RecordedResult>
    {
        public string label;
        public int count;
        public double result;
        public RecordedResult(string label, int count, double result)
        {
            this.label = label;
            this.count = count;
            this.result = result;
        }

        public int CompareTo(RecordedResult other)
        {
            return result.CompareTo(other.result);
        }
    }
    public static RecordedResult GetResult(string label)
    {
        // Throws KeyNotFoundException for a label never passed to Record.
        var recorder = _recorders[label];        
        return new RecordedResult(label, recorder.sampleBlockCount, recorder.elapsedNanoseconds / NANOSECONDS_PER_MILLISECOND);
    }
    public static RecordedResult GetResult(CustomSampler sampler)
    {
        return GetResult(sampler.name);
    }
    /// <summary>
    /// Appends to the caller's list rather than clearing it, then orders by total time, longest
    /// first.
    /// </summary>
    public static void GetResults(List<RecordedResult> results)
    {
        for (int i = 0; i < _labels.Count; i++)
        {
            results.Add(GetResult(_labels[i]));
        }
        results.Sort();
        results.Reverse();
    }
    public static CustomSampler GetSamplerAndRecord(string label)
    {
        var sampler = CustomSampler.Create(label);
        Record(sampler);
        return sampler;
    }
}
