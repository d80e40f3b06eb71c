using Unity.Burst;
using Unity.Jobs;
using UnityEngine;
using Unity.Collections;
using UnityEngine.LowLevel;
using Debug = UnityEngine.Debug;

namespace PriviTia {
	/// <remarks>Use this instruction to launch a coroutine and make the coroutine wait for a job to complete</remarks>
	public class WaitForJobHandle : CustomYieldInstruction {
		JobHandle _handle;

		/// <summary>
		/// This polls IsCompleted without calling Complete, so the job's results still need
		/// Complete before they are read.
		/// </summary>
		public override bool keepWaiting => !_handle.IsCompleted;

		public WaitForJobHandle(JobHandle handle) {
			_handle = handle;
		}
	}
}
