/*
 * Traces serialization steps by prefixing each message with "[Serialization]" and handing it to
 * Tracer, or to BurstTracer from the struct. Every method is Conditional on
 * ENABLE_GG_SERIALIZATION_TRACING, so without that symbol the calls, including their arguments,
 * are removed. BurstDiscard drops the static class's bodies from Burst-compiled code; the struct
 * takes FixedString128 labels instead. Warnings and errors get the same prefix and no level of
 * their own.
 */
using System.Diagnostics;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;

namespace PriviTia.Serialization
{
	public static class SerializationTracer
	{
        [Conditional("ENABLE_GG_SERIALIZATION_TRACING"), BurstDiscard]
        public static void Trace(string msg)
		{
			Tracer.Trace($"[Serialization] {msg}");
		}
		
		[Conditional("ENABLE_GG_SERIALIZATION_TRACING"), BurstDiscard]
		public static void TraceWarning(string msg)
		{
			Tracer.Trace($"[Serialization] {msg}");
		}
		
		[Conditional("ENABLE_GG_SERIALIZATION_TRACING"), BurstDiscard]
		public static void TraceError(string msg)
		{
			Tracer.Trace($"[Serialization] {msg}");
		}

		[Conditional("ENABLE_GG_SERIALIZATION_TRACING"), BurstDiscard]
		public static void TracePosition(string label, int position)
		{
			Tracer.Trace($"[Serialization] {label} - Position: {position}");
		}

		[Conditional("ENABLE_GG_SERIALIZATION_TRACING"), BurstDiscard]
		public static void TraceBytes(string label, int bytes)
		{
			Tracer.Trace($"[Serialization] {label} - Bytes: {bytes}");
		}

		[Conditional("ENABLE_GG_SERIALIZATION_TRACING"), BurstDiscard]
		public static void IncrementIndent()
		{
			Tracer.IncrementIndent();
		}

		[Conditional("ENABLE_GG_SERIALIZATION_TRACING"), BurstDiscard]
		public static void DecrementIndent()
		{
			Tracer.DecrementIndent();
		}
	}

	public struct SerializationBurstTracer
	{
		/// <summary>
		/// The job system fills this with the running thread's index when the struct sits in a
		/// scheduled job, and every trace passes it to BurstTracer.
		/// </summary>
		[NativeSetThreadIndex] public int threadIndex;

		[Conditional("ENABLE_GG_SERIALIZATION_TRACING")]
		public void Trace(FixedString128 label)
		{
			BurstTracer.Trace($"[Serialization] {label}", threadIndex);
		}

		[Conditional("ENABLE_GG_SERIALIZATION_TRACING")]
		public void TracePosition(FixedString128 label, int position)
		{
			BurstTracer.Trace($"[Serialization] {label} - Position: {position}", threadIndex);
		}

		[Conditional("ENABLE_GG_SERIALIZATION_TRACING")]
		public void TraceBytes(FixedString128 label, int bytes)
		{
			BurstTracer.Trace($"[Serialization] {label} - Bytes: {bytes}", threadIndex);
		}
	}
}
