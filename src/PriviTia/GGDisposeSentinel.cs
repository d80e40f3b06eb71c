using System;
using System.Diagnostics;
using Unity.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PriviTia
{
	/// <summary>
	/// Logs an error from the finalizer when an instance is collected before Dispose has been
	/// called.
	/// </summary>
	public class GGDisposeSentinel
	{
		private bool _isCreated;
		private StackTrace _stackTrace;
		private Func<bool> _shouldLogError;
		
		private GGDisposeSentinel()
		{
			
		}
		
		/// <summary>
		/// Creates and initializes a new DisposeSentinel.
		/// </summary>
		public static GGDisposeSentinel Create(int callSiteStackDepth)
		{
			// Adds one to the depth to account for this forwarding frame.
			return Create(null, callSiteStackDepth+1);
		}

		/// <summary>
		/// Creates and initializes a new DisposeSentinel.
		/// </summary>
		public static GGDisposeSentinel Create(Func<bool> shouldLogError, int callSiteStackDepth)
		{
			var instance = new GGDisposeSentinel();
			instance._isCreated = true;
			instance._shouldLogError = shouldLogError;
			Update(instance, callSiteStackDepth);
			return instance;
		}
		
		/// <summary>
		/// Updates the disposesentinel to specify the newly "Active" usage owner of the Collection.
		/// </summary>
		public static void Update(GGDisposeSentinel sentinel, int callSiteStackDepth)
		{
			sentinel._stackTrace = NativeLeakDetection.Mode == NativeLeakDetectionMode.EnabledWithStackTrace ? new StackTrace(callSiteStackDepth + 1, true) : null;
		}
		
		/// <summary>
		/// Used by collections when they are being disposed.
		/// </summary>
		public static void Dispose(GGDisposeSentinel sentinel)
		{
			if (sentinel != null)
			{
				// Clearing the flag is what keeps the finalizer silent. A null sentinel is
				// ignored.
				sentinel._isCreated = false;
			}
		}

		/// <summary>
		/// If Finalize is called then some code missed calling Dispose on the collection.
		/// </summary>
		~GGDisposeSentinel()
		{
			if (_isCreated == false)
			{
				return;
			}
			
			// A null callback means the error is always logged. A callback that returns false
			// suppresses it.
			if (_shouldLogError != null && !_shouldLogError())
			{
				return;
			}
			
			string filename = "";
			int linenumber = 0;
			
			if (_stackTrace != null)
			{
				string msg = "Memory has been left to garbage. Last updated from:\n" + DebugUtil.GetStackTrace(_stackTrace);
				
				if (_stackTrace.FrameCount >= 1)
				{
					filename = _stackTrace.GetFrame(0).GetFileName();
					linenumber = _stackTrace.GetFrame(0).GetFileLineNumber();
				}
				
				Debug.LogError(msg + $"\n{filename}:{linenumber}");
			}
			else
			{
				Debug.LogError("Memory has been left to garbage.");
			}
			
		}
	}
	
}
