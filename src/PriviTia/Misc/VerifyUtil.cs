/*
 * Argument and context checks that throw when a value is out of range. Every method is marked
 * Conditional, so each call, including the evaluation of its arguments, is removed unless
 * ENABLE_GG_SAFETY_CHKS is defined where the call is compiled. The methods come in pairs: one
 * builds a message from method and argument names, while the Burst variant takes an optional
 * FixedString64 context, logs it when it is not empty and throws a bare ArgumentException. The
 * remaining checks cover NativeArray allocation and length, whether the caller is on a job thread,
 * and whether a job runs under Burst.
 */
using System;
using System.Diagnostics;
using Unity.Collections;
using Unity.Jobs.LowLevel.Unsafe;
using Unity.Mathematics;
using Unity.Burst;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PriviTia.Misc
{
	public static class VerifyUtil
	{
		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyArgPositive(float value, string methodName, string argName)
		{
			// Zero fails here but passes VerifyArgNotNegative; NaN passes both checks because
			// every comparison with NaN is false.
			if(value <= 0) { throw new ArgumentException($"{methodName} - Argument {argName} must be positive!"); }
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyArgNotNegative(float value, string methodName, string argName)
		{
			if(value < 0) { throw new ArgumentException($"{methodName} - Argument {argName} must not be negative!"); }
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyArgPositive(float2 value, string methodName, string argName)
		{
			// Both components must be above zero, so (1, 0) throws.
			if(value.x <= 0 || value.y <= 0) { throw new ArgumentException($"{methodName} - Argument {argName} must be positive!"); }
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyLayerMask(int layerMask, string methodName)
		{
			// A mask of 0 selects no layer at all.
			if(layerMask == 0) { throw new ArgumentException(methodName + " - LayerMask cannot be empty!"); }
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyLayer(int layer, string methodName)
		{
			// Each layer is one bit of a 32-bit int mask, so only 0 through 31 are valid; 32
			// throws.
			if(layer < 0 || layer >= 32) { throw new ArgumentException($"{methodName} - Layer {layer} must be 0 - 31!"); }
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyLayerMaskBurst(int layerMask, FixedString64 context = default)
		{
			if(layerMask == 0)
			{
				// An empty context skips the log, leaving the exception as the only signal.
				if(!context.IsEmpty) { Debug.LogError(context); }
				throw new ArgumentException();
			}
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyLayerBurst(int layer, FixedString64 context = default)
		{
			if(layer < 0 || layer >= 32)
			{
				if(!context.IsEmpty) { Debug.LogError(context); }
				throw new ArgumentException();
			}
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyArgPositiveBurst(float value, FixedString64 context = default)
		{
			if(value <= 0)
			{
				if(!context.IsEmpty) { Debug.LogError(context); }
				throw new ArgumentException();
			}
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyArgNotNegativeBurst(float value, FixedString64 context = default)
		{
			if(value < 0)
			{
				if(!context.IsEmpty) { Debug.LogError(context); }
				throw new ArgumentException();
			}
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyArgPositiveBurst(float2 value, FixedString64 context = default)
		{
			if(value.x <= 0 || value.y <= 0)
			{
				if(!context.IsEmpty) { Debug.LogError(context); }
				throw new ArgumentException();
			}
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyArgsIsCreated<T>(NativeArray<T> array, string methodName, string arrayName) where T : struct
		{
			if(!array.IsCreated) { throw new ArgumentNullException(arrayName, $"{methodName} - Array argument is not allocated!"); }
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyArgsSameLength<T1, T2>(NativeArray<T1> array1, NativeArray<T2> array2, string methodName, string array1Name, string array2Name)
			where T1 : struct
			where T2 : struct
		{
			if(array1.Length != array2.Length) { throw new ArgumentException($"{methodName} - Array arguments ({array1Name} and {array2Name}) are not the same length!"); }
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyInJob()
		{
			// JobsUtility.IsExecutingJob is true only while code runs inside a job.
			if(!JobsUtility.IsExecutingJob) { throw new InvalidOperationException("Cannot call function outside of a job!"); }
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		public static void VerifyNotInJob()
		{
			if(JobsUtility.IsExecutingJob) { throw new InvalidOperationException("Cannot call function in a job!"); }
		}

		[Conditional("ENABLE_GG_SAFETY_CHKS")]
		[BurstDiscard]
		public static void VerifyIsRunningBursted<T>()
			where T : struct
		{
			// BurstDiscard strips this body from Burst-compiled code, so getting here inside a job
			// means the job runs as managed code. In the editor the check applies only with
			// synchronous compilation, since asynchronous compilation can let a job run managed
			// before its compiled version is ready.
			if(JobsUtility.IsExecutingJob && BurstCompiler.Options.IsEnabled && (!Application.isEditor || BurstCompiler.Options.EnableBurstCompileSynchronously))
			{
				throw new JobNotRunningBurstedException($"Job {TypeUtil.GetFriendlyTypeName(typeof(T))} not running bursted!");
			}
		}
	}
}
