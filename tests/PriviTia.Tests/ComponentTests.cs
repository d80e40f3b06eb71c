/*
 * Exercises MonoBehaviours attached to GameObjects under StandInHost, and the asset reference that
 * accepts only scenes. The component tests capture Unity log messages through the nested Logs
 * listener, add components, drive activation or gizmo drawing, and then check the lines that were
 * logged. Application.isConsolePlatform is shared by the whole process, so both component tests
 * save it first and restore it in finally. They also deactivate their objects there, so no script
 * keeps reacting after a test ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PriviTia.Tests
{
    // The MonoBehaviours and the scene reference on the stand-in host's GameObjects.
    public class ComponentTests
    {
        /// <summary>
        /// Collects every message passed to Application.logMessageReceived between construction and
        /// Dispose. It is used in a using block so the handler is removed even when an assertion
        /// inside throws.
        /// </summary>
        private sealed class Logs : System.IDisposable
        {
            public readonly List<(string text, LogType type)> lines = new List<(string, LogType)>();

            public Logs() { Application.logMessageReceived += OnLog; }

            /// <summary>
            /// Only the condition text and the log type are kept. The stack trace is dropped so
            /// tests can compare plain tuples.
            /// </summary>
            private void OnLog(string condition, string stackTrace, LogType type) { lines.Add((condition, type)); }

            public void Dispose() { Application.logMessageReceived -= OnLog; }
        }

        // As example/Program.cs joins them. Application.Quit() is raised here only: isQuitting then
        // stays true for the rest of the run (nothing else in the suite reads it).
        [Fact]
        public void WidgetShowsItsComponentsAndQuittingIsSeen()
        {
            bool console = Application.isConsolePlatform;
            var widget = new GameObject("Widget");
            try
            {
                // Forced off so HideOnConsoles leaves the widget active, which makes the later
                // disable message come from the explicit SetActive(false).
                Application.isConsolePlatform = false;
                // Start runs before the isQuitting check and is given the assembly that holds
                // GameUtil.
                StandInHost.Start(typeof(GameUtil).Assembly);
                Assert.False(GameUtil.isQuitting);

                using (var logs = new Logs())
                {
                    widget.AddComponent<LogOnDisable>();
                    widget.AddComponent<HideOnConsoles>();
                    widget.AddComponent<SetScrollRectSensitivity>();
                    // The icon name is read back in the DrawIcon log line. The position is printed
                    // with two decimals, so (1, 2, 3) becomes (1.00, 2.00, 3.00).
                    widget.AddComponent<GizmoIcon>().iconName = "widget.png";
                    widget.transform.position = new Vector3(1, 2, 3);
                    StandInHost.DrawGizmos();
                    Assert.True(widget.activeSelf);
                    widget.SetActive(false);

                    // These two lines are found with Contains rather than by position, because the
                    // other components may log in between. Only the disable message has to be
                    // last.
                    Assert.Contains(("Widget (LogOnDisable) was enabled", LogType.Log), logs.lines);
                    Assert.Contains(("Gizmos.DrawIcon: widget.png at (1.00, 2.00, 3.00)", LogType.Log), logs.lines);
                    Assert.Equal(("Widget (LogOnDisable) was disabled", LogType.Log), logs.lines[logs.lines.Count - 1]);
                }
                // Checked after the log scope ends: a ScrollRect is found on the widget and its
                // sensitivity reads 16.
                Assert.Equal(16f, widget.GetComponent<ScrollRect>().scrollSensitivity);

                Application.Quit();
                Assert.True(GameUtil.isQuitting);
            }
            finally
            {
                // Disabling in finally stops the object's scripts from reacting to anything later
                // in the run if an assertion failed.
                widget.SetActive(false);
                Application.isConsolePlatform = console;
            }
        }

        [Fact]
        public void HideOnConsolesHidesItsObjectOnAConsole()
        {
            bool console = Application.isConsolePlatform;
            var go = new GameObject("Console Widget");
            try
            {
                // Set before HideOnConsoles is added, because the test expects the object to be
                // inactive as soon as AddComponent returns.
                Application.isConsolePlatform = true;
                using (var logs = new Logs())
                {
                    var logger = go.AddComponent<LogOnDisable>();
                    go.AddComponent<HideOnConsoles>();
                    Assert.False(go.activeSelf);
                    // Hidden through SetActive(false): the object's other scripts are disabled too.
                    Assert.Equal((logger + " was disabled", LogType.Log), logs.lines[logs.lines.Count - 1]);
                }
            }
            finally
            {
                go.SetActive(false);
                Application.isConsolePlatform = console;
            }
        }

        [Fact]
        public void AssetReferenceSceneAcceptsOnlySceneFiles()
        {
            var reference = new AssetReferenceScene("guid-scene");
            // Only a path with the .unity extension passes. A prefab, a scene's .meta file and a
            // path whose last segment is just named unity are all rejected.
            Assert.True(reference.ValidateAsset("Assets/Scenes/Main.unity"));
            Assert.False(reference.ValidateAsset("Assets/Scenes/Main.prefab"));
            Assert.False(reference.ValidateAsset("Assets/Scenes/Main.unity.meta"));
            Assert.False(reference.ValidateAsset("Assets/Scenes/unity"));
            // A non-scene object rather than a path is also rejected.
            Assert.False(reference.ValidateAsset(ScriptableObject.CreateInstance<ScriptableObject>()));
        }
    }
}
