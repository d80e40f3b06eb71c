using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriviTia
{
	/// <summary>
	/// Provides functions to read command line arguments in-game.
	/// This is similar to environment variables, but doable while running the game.
	/// </summary>
	public static class CmdArgs
	{
		public struct CommandArgument
		{
			public string arg;
			public string value;
		}
		
		private static List<CommandArgument> _args;

		/// <summary>
		/// Arguments are parsed once, on first use of the class. Only entries starting with '-'
		/// become arguments. Other entries are kept only as the value of the flag right before
		/// them.
		/// </summary>
		static CmdArgs()
		{
			_args = new List<CommandArgument>();
			
			string[] args = Environment.GetCommandLineArgs();
			for (int i = 0; i < args.Length; i++)
			{
				string arg = args[i];

				// Skip value args
				if (!arg.StartsWith("-"))
				{
					continue;
				}

				CommandArgument commandArgument = new CommandArgument();
				// Names are lower-cased here and in lookups, so matching ignores case. Values keep
				// their case.
				commandArgument.arg = arg.ToLower();

				// A flag followed by another flag, or last on the line, gets a null value. A
				// negative number such as "-5" is read as a flag, not as a value.
				if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
				{
					commandArgument.value = args[i + 1];
				}
					
				_args.Add(commandArgument);
			}
		}
		
		/// <summary>
		/// Attempts to get the argument value as an arbitrary type.
		/// </summary>
		public static bool TryGetArgument<T>(string argName, out T value)
		{
			value = default(T);

			int index = GetArgumentIndex(argName);
			if (index < 0)
			{
				return false;
			}

			try
			{
				value = (T)Convert.ChangeType(_args[index].value, typeof(T));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Attempts to get an argument value or returns a default if it's not present or invalid.
		/// </summary>
		public static T TryGetArgumentOrDefault<T>(string argName, T defaultValue)
		{
			if (TryGetArgument<T>(argName, out T value) == false)
			{
				value = defaultValue;
			}

			return value;
		}

		/// <summary>
		/// Checks whether the program is running in headless mode based on the command line arguments.
		/// Returns true if headless, otherwise false.
		/// </summary>
		public static bool IsHeadless()
		{
			return HasArgument("-batchmode") && HasArgument("-nographics");
		}

		/// <summary>
		/// Checks whether the argument exists at all
		/// </summary>
		public static bool HasArgument(string argName)
		{
			return GetArgumentIndex(argName) >= 0;
		}

		/// <summary>
		/// Gets the index in the list of the argument for the name or -1 if it's not found.
		/// </summary>
		private static int GetArgumentIndex(string argName)
		{
			argName = argName.ToLower();
			// Repeated flags resolve to their first occurrence.
			for (int i = 0; i < _args.Count; ++i)
			{
				if (argName == _args[i].arg)
				{
					return i;
				}
			}

			return -1;
		}
	}
}
