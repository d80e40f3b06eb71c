// Stand-in for UnityEngine's Debug, Application, Resources and Gizmos (Unity engine, not rebuilt):
// logs go to Console.Out as one "[Level] message" line (with its context object, if any) and to
// Application.logMessageReceived; the application is a playing development player whose data
// folders, console flag and debug-build flag the host sets;
// Resources answers from the assets the host registered (StandInHost.RegisterResource); Gizmos,
// standing in for the renderer, logs what it would draw.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        /// <summary>A development build unless the host says otherwise: the project's debug-only paths run.</summary>
        public static bool isDebugBuild { get; set; } = true;

        public static void Log(object message)
        {
            Write(LogType.Log, "Log", Format(message));
        }

        public static void Log(object message, Object context)
        {
            Write(LogType.Log, "Log", Format(message), context);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, "Warning", Format(message));
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, "Warning", Format(message), context);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, "Error", Format(message));
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, "Error", Format(message), context);
        }

        /// <summary>Logs "Type: message"; the exception's own stack trace goes to the callback.</summary>
        public static void LogException(Exception exception)
        {
            string condition = exception == null ? "Null" : exception.GetType().FullName + ": " + exception.Message;
            Console.Out.WriteLine("[Exception] " + condition);
            Application.RaiseLogMessage(condition, exception?.StackTrace ?? "", LogType.Exception);
        }

        private static string Format(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        /// <summary>The console line names the context object, as Unity's console selects it.</summary>
        private static void Write(LogType type, string label, string message, Object context = null)
        {
            Console.Out.WriteLine("[" + label + "] " + message + (context == null ? "" : " [context: " + context + "]"));
            Application.RaiseLogMessage(message, new System.Diagnostics.StackTrace(2, false).ToString(), type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event Action quitting;

        public static bool isPlaying => true;

        public static bool isEditor => false;

        /// <summary>Set by the host to play a console build; false by default.</summary>
        public static bool isConsolePlatform { get; set; }

        /// <summary>The game's read-only data; defaults to HostData/Data under the working directory.</summary>
        public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "HostData", "Data");

        /// <summary>The player's saves; defaults to HostData/Persistent under the working directory.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "HostData", "Persistent");

        /// <summary>Raises quitting; the process itself is left running for the host to end.</summary>
        public static void Quit()
        {
            quitting?.Invoke();
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    /// <summary>Paths are like Unity's: relative to a Resources folder, no extension, '/' separated.</summary>
    public static class Resources
    {
        private static readonly List<KeyValuePair<string, Object>> _assets = new List<KeyValuePair<string, Object>>();

        /// <summary>The first registered asset at exactly this path that is a T, or null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            foreach (KeyValuePair<string, Object> entry in Snapshot())
            {
                if (entry.Key == path && entry.Value is T asset)
                {
                    return asset;
                }
            }
            return null;
        }

        /// <summary>Every T at the path or in folders below it ("" = everywhere), in registration order.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = (path ?? "").TrimEnd('/');
            var found = new List<T>();
            foreach (KeyValuePair<string, Object> entry in Snapshot())
            {
                bool inFolder = folder.Length == 0 || entry.Key == folder || entry.Key.StartsWith(folder + "/", StringComparison.Ordinal);
                if (inFolder && entry.Value is T asset)
                {
                    found.Add(asset);
                }
            }
            return found.ToArray();
        }

        internal static void Register(string path, Object asset)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            if (asset == null)
            {
                throw new ArgumentNullException(nameof(asset));
            }
            lock (_assets)
            {
                _assets.Add(new KeyValuePair<string, Object>(path, asset));
            }
        }

        internal static void Clear()
        {
            lock (_assets)
            {
                _assets.Clear();
            }
        }

        private static KeyValuePair<string, Object>[] Snapshot()
        {
            lock (_assets)
            {
                return _assets.ToArray();
            }
        }
    }

    public static class Gizmos
    {
        public static void DrawIcon(Vector3 center, string name)
        {
            Debug.Log("Gizmos.DrawIcon: " + name + " at " + center);
        }
    }
}
