/*
 * Lets a coroutine wait until a Task finishes, and rethrows the task's failure.
 */
using System;
using System.Threading.Tasks;
using Unity.Jobs;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PriviTia {
	
	public class WaitForTask : CustomYieldInstruction {
		Task _task;

		public override bool keepWaiting {
			get {
				// A faulted task also counts as completed, so the exception is checked first.
				// Otherwise a failure would end the wait silently.
				if (_task.Exception != null) {
					Debug.LogException(_task.Exception);
					throw _task.Exception.GetBaseException();
				}
				return !_task.IsCompleted;
			}
		}

		public WaitForTask(Task task) {
			_task = task;
		}
	}
}
