// Host control for the UnityEngine stand-in. NOT Unity API: Unity's player loop does this work in a
// real game. The example program and the tests play the host through this class: start-up
// ([RuntimeInitializeOnLoadMethod]), the assets Resources answers from, frames that step
// coroutines, and the gizmo pass of the editor. Like Unity, the host is single-threaded: drive it
// from one thread at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class StandInHost
    {
        private static readonly HashSet<MethodInfo> _initializersRun = new HashSet<MethodInfo>();
        private static MonoBehaviour _runHost;

        /// <summary>Frames pumped so far.</summary>
        public static int frameCount => CoroutineScheduler.frameCount;

        public static void Start()
        {
            Start(Array.Empty<Assembly>());
        }

        /// <summary>
        /// Runs every static [RuntimeInitializeOnLoadMethod] method of the loaded assemblies, once
        /// per process. The entry assembly's references are loaded first (recursively) so the
        /// library is present; extra names assemblies to load and scan as well (for a test host).
        /// </summary>
        public static void Start(params Assembly[] extra)
        {
            var seen = new HashSet<string>();
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                LoadReferences(entry, seen);
            }
            foreach (Assembly assembly in extra ?? Array.Empty<Assembly>())
            {
                LoadReferences(assembly, seen);
            }

            var assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Assembly assembly in extra ?? Array.Empty<Assembly>())
            {
                if (!assemblies.Contains(assembly))
                {
                    assemblies.Add(assembly);
                }
            }
            foreach (Assembly assembly in assemblies)
            {
                RunInitializers(assembly);
            }
        }

        public static void RegisterResource(string path, Object asset)
        {
            Resources.Register(path, asset);
        }

        public static void ClearResources()
        {
            Resources.Clear();
        }

        /// <summary>One frame: every running coroutine is stepped once.</summary>
        public static void PumpFrame()
        {
            CoroutineScheduler.PumpFrame();
        }

        /// <summary>
        /// Starts the routine on a hidden host MonoBehaviour and pumps frames until it ends. An
        /// exception thrown inside it propagates out of Run; still running after maxFrames frames,
        /// it is stopped and Run throws InvalidOperationException. After the first frame about a
        /// millisecond passes between frames, so tasks and threads the routine waits on can get on
        /// (100000 frames take about 100 s).
        /// </summary>
        public static void Run(IEnumerator routine, int maxFrames = 100000)
        {
            if (routine == null)
            {
                throw new ArgumentNullException(nameof(routine));
            }
            if (_runHost == null)
            {
                _runHost = new GameObject("StandInHost", false).AddComponent<RunHost>();
            }

            Coroutine coroutine = _runHost.StartCoroutine(routine, true);
            int frames = 0;
            while (!coroutine.isDone)
            {
                if (frames >= maxFrames)
                {
                    coroutine.Stop();
                    throw new InvalidOperationException("The coroutine was still running after " + maxFrames + " frames.");
                }
                if (frames > 0)
                {
                    Thread.Sleep(1);
                }
                PumpFrame();
                frames++;
            }
            coroutine.ThrowIfFaulted();
        }

        /// <summary>
        /// The editor's gizmo pass: OnDrawGizmos on every MonoBehaviour of every live GameObject
        /// that is active in the hierarchy.
        /// </summary>
        public static void DrawGizmos()
        {
            foreach (GameObject go in GameObject.GetLiveObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (MonoBehaviour behaviour in go.GetBehaviours())
                {
                    ScriptMessages.Send(behaviour, "OnDrawGizmos");
                }
            }
        }

        private static void LoadReferences(Assembly assembly, HashSet<string> seen)
        {
            foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
            {
                if (IsFrameworkAssembly(reference.Name) || !seen.Add(reference.FullName))
                {
                    continue;
                }
                Assembly loaded;
                try
                {
                    loaded = Assembly.Load(reference);
                }
                catch (Exception)
                {
                    continue; // a reference the program never loads at run time either
                }
                LoadReferences(loaded, seen);
            }
        }

        private static bool IsFrameworkAssembly(string name)
        {
            return name == "System" || name == "mscorlib" || name == "netstandard"
                || name.StartsWith("System.", StringComparison.Ordinal)
                || name.StartsWith("Microsoft.", StringComparison.Ordinal);
        }

        /// <summary>Only assemblies that reference this stand-in can carry the attribute.</summary>
        private static void RunInitializers(Assembly assembly)
        {
            Assembly engine = typeof(RuntimeInitializeOnLoadMethodAttribute).Assembly;
            if (assembly != engine && Array.TrueForAll(assembly.GetReferencedAssemblies(), r => r.Name != engine.GetName().Name))
            {
                return;
            }

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }

            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type type in types)
            {
                if (type == null || type.ContainsGenericParameters)
                {
                    continue;
                }
                foreach (MethodInfo method in type.GetMethods(flags))
                {
                    if (method.IsGenericMethodDefinition || method.GetParameters().Length != 0
                        || !method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                    {
                        continue;
                    }
                    lock (_initializersRun)
                    {
                        if (!_initializersRun.Add(method))
                        {
                            continue;
                        }
                    }
                    try
                    {
                        method.Invoke(null, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                }
            }
        }

        /// <summary>The hidden behaviour that Run starts its routines on.</summary>
        private sealed class RunHost : MonoBehaviour
        {
        }
    }
}
