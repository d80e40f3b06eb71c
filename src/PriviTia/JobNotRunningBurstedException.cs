/*
 * An exception that only passes its message through to the base Exception.
 */
using System;

namespace PriviTia {
	public class JobNotRunningBurstedException : Exception {
		public JobNotRunningBurstedException(string msg):base(msg){}
	}
}
