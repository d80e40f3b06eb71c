/*
 * Lets job worker threads send trace lines to the shared Tracer. Trace first checks the given
 * thread index and then forwards the message unchanged to Tracer.Trace.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PriviTia.FileIO;
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PriviTia {
	public static class BurstTracer {
		private static readonly SharedStatic<ulong> _threadEntries = SharedStatic<ulong>.GetOrCreate<Context>();

		/// <summary>
		/// Indices up to 127 pass; 128 or higher throws before anything is written.
		/// </summary>
		private static void VerifyThreadIndex(int threadIndex) {
			if (threadIndex >= 128) {
				throw new IndexOutOfRangeException("Thread index supplied larger than max!");
			}
		}

		/// <summary>
		/// Hands a line traced from a job's worker thread to the Tracer.
		/// </summary>
		public static void Trace(string message, int threadIndex) {
			VerifyThreadIndex(threadIndex);
			Tracer.Trace(message);
		}

		private class Context {
		}

		private struct BurstTracerLogEntry {
			public TraceType type;
			public FixedString4096 str;
		}
		
		private enum TraceType {
			Info,
			Warning,
			Error
		}
	}
}
