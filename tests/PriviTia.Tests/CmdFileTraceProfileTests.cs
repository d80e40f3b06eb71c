/*
 * Checks command-line parsing, the file IO layer, the tracers and the profiler accumulator through
 * their static entry points. CmdArgs is tested by starting this test assembly again as a child
 * process through dotnet exec with chosen arguments, then reading the "answer" lines it prints.
 * The file tests swap in a FileIODesktop rooted in a temp folder via GGFileIO.SetTestPlatformIO.
 * Because that IO, the tracer stream and the indent level are static, each test restores the
 * default desktop IO and closes or resets the tracer in a finally block. The profiler tests
 * register samplers by label and read back call counts and accumulated times.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PriviTia.FileIO;
using PriviTia.Serialization;
using Steamworks;
using UnityEngine;
using UnityEngine.Profiling;
using Xunit;

namespace PriviTia.Tests
{
    /// <summary>
    /// Entry point of the test assembly (its generated empty Main is turned off in the project file). CmdArgs reads the
    /// process's command line once, so the tests run this in a child process on a command line they choose.
    /// </summary>
    public static class CmdArgsChild
    {
        /// <summary>
        /// Each result is printed as "answer key=value" so RunChild can pick it out of any other
        /// output. The lookups use a different case from the arguments passed, and the test expects
        /// the first "-Level 3" to win over a later "-level 9".
        /// </summary>
        public static void Main()
        {
            Console.WriteLine("answer level=" + CmdArgs.TryGetArgumentOrDefault("-LEVEL", 0));
            Console.WriteLine("answer name=" + CmdArgs.TryGetArgumentOrDefault("-name", "none"));
            Console.WriteLine("answer missing=" + CmdArgs.TryGetArgumentOrDefault("-missing", 7));
            // "-Name" holds "Bob", which does not parse as an int, so the default 7 is expected
            // along with an "[Exception]" log line in the output.
            Console.WriteLine("answer nameAsInt=" + CmdArgs.TryGetArgumentOrDefault("-Name", 7));
            Console.WriteLine("answer flagAsInt=" + CmdArgs.TryGetArgumentOrDefault("-flag", 5));
            // "-flag" is followed directly by "-level", so it has no value; the test expects found
            // to be true and the value to be null.
            bool found = CmdArgs.TryGetArgument("-flag", out string flag);
            Console.WriteLine("answer flag=" + found + "/" + (flag == null));
            // "Bob" appears only as a value, and the test expects HasArgument to report it false.
            Console.WriteLine("answer has=" + CmdArgs.HasArgument("-FLAG") + "/" + CmdArgs.HasArgument("Bob") + "/" + CmdArgs.HasArgument("-missing"));
            Console.WriteLine("answer headless=" + CmdArgs.IsHeadless());
        }
    }

    public class CmdFileTraceProfileTests
    {
        /// <summary>
        /// Collects Unity log messages while it is alive; Dispose unsubscribes so later tests do
        /// not keep adding to this list. Use it in a using statement.
        /// </summary>
        private sealed class LogCapture : IDisposable
        {
            public readonly List<(string text, LogType type)> logs = new List<(string, LogType)>();

            public LogCapture() => Application.logMessageReceived += OnLog;

            private void OnLog(string condition, string stackTrace, LogType type) => logs.Add((condition, type));

            public void Dispose() => Application.logMessageReceived -= OnLog;
        }

        /// <summary>
        /// DOTNET_HOST_PATH names the host running the tests and falls back to "dotnet" on the
        /// PATH. Standard output is read to the end before WaitForExit so a full pipe cannot block
        /// the child. A nonzero exit code fails the test.
        /// </summary>
        private static (Dictionary<string, string> answers, string output) RunChild(params string[] args)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            // ArgumentList passes each argument separately, so no quoting is needed.
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(typeof(CmdArgsChild).Assembly.Location);
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            // Drops the 7-character "answer " prefix and splits at the first '=' only. For
            // example, "answer flag=True/True" becomes key "flag" and value "True/True". A
            // repeated key would make ToDictionary throw.
            var answers = output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("answer "))
                .Select(l => l.Substring(7).Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
            return (answers, output);
        }

        /// <summary>
        /// The persistent data path joined with the Steam id, the user-data root the default IO is
        /// rebuilt on.
        /// </summary>
        private static string UserRoot() => Path.Combine(Application.persistentDataPath, SteamClient.SteamId.ToString());

        /// <summary>Puts back a desktop IO on the roots the default one uses.</summary>
        private static void RestoreDefaultIO() => GGFileIO.SetTestPlatformIO(new FileIODesktop(Application.dataPath, UserRoot()));

        private static string NewTempFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so parallel runs get distinct
            // folders.
            string dir = Path.Combine(Path.GetTempPath(), "privitia-cftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A game reads its launch options.
        [Fact]
        public void CmdArgsReadsTheProcessCommandLine()
        {
            var (answers, output) = RunChild("-Level", "3", "-Name", "Bob", "-batchmode", "-nographics", "-flag", "-level", "9");

            Assert.Equal("3", answers["level"]);
            Assert.Equal("Bob", answers["name"]);
            Assert.Equal("True", answers["headless"]);
            Assert.Equal("7", answers["missing"]);
            // "Bob" and a flag's null value do not convert to int: the caller's default, and the exception is logged.
            Assert.Equal("7", answers["nameAsInt"]);
            Assert.Equal("5", answers["flagAsInt"]);
            Assert.Contains("[Exception]", output);
            Assert.Equal("True/True", answers["flag"]);
            Assert.Equal("True/False/False", answers["has"]);

            (answers, _) = RunChild("-batchmode");
            // With "-batchmode" but no "-nographics", the child must not report headless.
            Assert.Equal("False", answers["headless"]);
        }

        // Game data and the player's saves through the default IO.
        [Fact]
        public void DefaultFileIOWritesGameDataAndSteamUserData()
        {
            // This test writes under the real game-data and user roots, so cleanup must remove
            // only what it created.
            string sub = "privitia-cftp-" + Guid.NewGuid().ToString("N");
            // If a root does not exist yet, its outermost missing folder is deleted so the whole
            // created chain goes. For example, with root C:/a/b where only C:/a exists, C:/a/b is
            // removed. Otherwise only the unique sub folder is deleted.
            var made = new[] { Application.dataPath, UserRoot() }.Select(r => TopMissing(r) ?? Path.Combine(r, sub)).ToArray();
            try
            {
                var game = GGFileIO.GetHandle(FileIOLocation.GameData, sub + "/level.bin");
                var user = GGFileIO.GetHandle(FileIOLocation.UserData, sub + "/save.txt");
                Assert.Equal(Path.GetFullPath(Path.Combine(Application.dataPath, sub, "level.bin")), Path.GetFullPath(game.path));
                Assert.Equal(Path.GetFullPath(Path.Combine(UserRoot(), sub, "save.txt")), Path.GetFullPath(user.path));

                GGFileIO.WriteFile(game, new byte[] { 1, 2, 3 });
                GGFileIO.WriteFile(user, "hello");
                // The writes are committed before they are read back.
                GGFileIO.Commit();

                Assert.Equal(new byte[] { 1, 2, 3 }, GGFileIO.ReadFile(game));
                Assert.Equal("hello", Encoding.UTF8.GetString(GGFileIO.ReadFile(user)));
            }
            finally
            {
                foreach (string dir in made)
                    if (Directory.Exists(dir))
                        Directory.Delete(dir, true);
            }
        }

        /// <summary>The outermost folder of the path that does not exist yet, or null.</summary>
        private static string TopMissing(string dir)
        {
            string top = null;
            // Walks upward from the full path, overwriting top at each missing level, so it ends
            // at the outermost missing folder. It stops at the first existing folder or at the
            // drive root, where GetDirectoryName returns null. It returns null if dir already
            // exists.
            for (string d = Path.GetFullPath(dir); d != null && !Directory.Exists(d); d = Path.GetDirectoryName(d))
                top = d;
            return top;
        }

        [Fact]
        public void FileIORulesOnATestPlatformIO()
        {
            string temp = NewTempFolder();
            string gameRoot = Path.Combine(temp, "game");
            using var log = new LogCapture();
            try
            {
                GGFileIO.SetTestPlatformIO(new FileIODesktop(gameRoot, Path.Combine(temp, "user")));

                // A rewrite leaves nothing of the longer old content.
                var data = GGFileIO.GetHandle(FileIOLocation.UserData, "a/data.txt");
                GGFileIO.WriteFile(data, "long old text");
                GGFileIO.WriteFile(data, "new");
                // Checked on disk rather than through ReadFile: "new" alone proves the old
                // 13-character content was truncated.
                Assert.Equal("new", File.ReadAllText(Path.Combine(temp, "user", "a", "data.txt")));
                GGFileIO.WriteFile(data, new byte[] { 9 });
                Assert.Equal(new byte[] { 9 }, GGFileIO.ReadFile(data));

                // Streams: write makes missing folders and truncates, append appends, read-write edits in place.
                var s = GGFileIO.GetHandle(FileIOLocation.GameData, "deep/er/s.txt");
                // Trace: Write "abcdef", then Write "X" truncates the file to "X", then Append
                // "YZ" gives "XYZ".
                foreach (var (access, text) in new[] { (FileAccessType.Write, "abcdef"), (FileAccessType.Write, "X"), (FileAccessType.Append, "YZ") })
                    using (var stream = GGFileIO.OpenStream(s, access))
                        stream.Write(Encoding.ASCII.GetBytes(text));
                Assert.Equal("XYZ", File.ReadAllText(s.path));
                using (var stream = GGFileIO.OpenStream(s, FileAccessType.ReadWrite))
                {
                    // Reading 'X' moves the position to 1, so the written 'q' replaces 'Y' and the
                    // file becomes "XqZ".
                    Assert.Equal((int)'X', stream.ReadByte());
                    stream.WriteByte((byte)'q');
                }
                using (var stream = GGFileIO.OpenStream(s, FileAccessType.Read))
                using (var reader = new StreamReader(stream))
                    Assert.Equal("XqZ", reader.ReadToEnd());

                // A missing file reads as empty and logs an error.
                Assert.Empty(GGFileIO.ReadFile(GGFileIO.GetHandle(FileIOLocation.GameData, "missing.bin")));
                // The error message must name the missing file.
                Assert.Contains(log.logs, l => l.type == LogType.Error && l.text.Contains("missing.bin"));

                // Listing gives files only; a missing folder gives an empty array.
                GGFileIO.WriteFile(GGFileIO.GetHandle(FileIOLocation.GameData, "deep/t.txt"), "t");
                var listed = GGFileIO.GetFileHandles(GGFileIO.GetHandle(FileIOLocation.GameData, "deep"));
                // "deep" also holds the folder "er", and only t.txt is expected, so subfolders are
                // not listed.
                Assert.Equal(new[] { "t.txt" }, listed.Select(h => Path.GetFileName(h.path)));
                Assert.Empty(GGFileIO.GetFileHandles(GGFileIO.GetHandle(FileIOLocation.GameData, "nowhere")));

                GGFileIO.DeleteFile(listed[0]);
                Assert.False(File.Exists(listed[0].path));

                // A leading slash or backslash stays under the root.
                Assert.Equal(Path.Combine(gameRoot, "lead.txt"), GGFileIO.GetHandle(FileIOLocation.GameData, "/lead.txt").path);
                Assert.Equal(Path.Combine(gameRoot, "lead.txt"), GGFileIO.GetHandle(FileIOLocation.GameData, "\\lead.txt").path);
            }
            finally
            {
                // The platform IO is static, so other tests would otherwise keep the temp roots
                // after this folder is deleted.
                RestoreDefaultIO();
                Directory.Delete(temp, true);
            }
        }

        // A trace without a set stream goes to a new file under Logs~/Traces in game data.
        [Fact]
        public void TracerWritesATraceFileInGameData()
        {
            string temp = NewTempFolder();
            try
            {
                GGFileIO.SetTestPlatformIO(new FileIODesktop(temp, Path.Combine(temp, "user")));
                // Closes any tracer left open by another test, so the first Trace below opens a
                // fresh file.
                Tracer.Close();
                Tracer.Trace("started");
                Assert.True(Tracer.IsOpened());
                Tracer.Close();
                Assert.False(Tracer.IsOpened());

                // Exactly one file is expected, named with a "trace-" prefix.
                string file = Assert.Single(Directory.GetFiles(Path.Combine(temp, "Logs~", "Traces")));
                Assert.StartsWith("trace-", Path.GetFileName(file));
                Assert.Equal(new[] { "[Info] started" }, File.ReadAllLines(file));
            }
            finally
            {
                Tracer.Close();
                RestoreDefaultIO();
                Directory.Delete(temp, true);
            }
        }

        [Fact]
        public void TracerLevelsIndentationAndSerializationTracers()
        {
            string temp = NewTempFolder();
            var memory = new MemoryStream();
            try
            {
                GGFileIO.SetTestPlatformIO(new FileIODesktop(temp, Path.Combine(temp, "user")));
                // The indent level is static and shared with other tests, so it starts from zero.
                Tracer.SetIndentLevel(0);
                Tracer.SetStream(memory);
                Tracer.Trace("a");
                Tracer.IncrementIndent();
                Tracer.TraceWarning("b");
                Tracer.SetIndentLevel(2);
                Tracer.TraceError("c");
                // The expected output shows "d" with no indent after SetIndentLevel(-3) and a
                // decrement, so a negative level writes no spaces. Levels 1 and 2 give 2 and 4
                // spaces for "b" and "c".
                Tracer.SetIndentLevel(-3);
                Tracer.DecrementIndent();
                Tracer.Trace("d");
                // SerializationTracer writes to the same stream and indent as Tracer, with an
                // "[Serialization]" prefix. Its warning is expected as "[Info]".
                SerializationTracer.IncrementIndent();
                SerializationTracer.TraceWarning("w");
                SerializationTracer.TracePosition("p", 4);
                SerializationTracer.DecrementIndent();
                SerializationTracer.TraceBytes("n", 8);
                // The test expects thread index 127 to be accepted and 128 to throw.
                new SerializationBurstTracer { threadIndex = 127 }.TracePosition("job", 5);
                Assert.Throws<IndexOutOfRangeException>(() => new SerializationBurstTracer { threadIndex = 128 }.Trace("x"));
                Tracer.Close();
                Assert.False(Tracer.IsOpened());

                // Splitting on Environment.NewLine with RemoveEmptyEntries drops the empty piece
                // after the final line break.
                Assert.Equal(new[]
                {
                    "[Info] a",
                    "  [Warning] b",
                    "    [Error] c",
                    "[Info] d",
                    "  [Info] [Serialization] w",
                    "  [Info] [Serialization] p - Position: 4",
                    "[Info] [Serialization] n - Bytes: 8",
                    "[Info] [Serialization] job - Position: 5",
                }, Encoding.UTF8.GetString(memory.ToArray()).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));

                // Called after Close, this still writes a separate file under Logs~/Mismatches
                // with exactly the given text.
                Tracer.WriteChecksumMismatch("expected 1, got 2");
                string file = Assert.Single(Directory.GetFiles(Path.Combine(temp, "Logs~", "Mismatches")));
                Assert.StartsWith("ChecksumMismatch-", Path.GetFileName(file));
                Assert.Equal("expected 1, got 2", File.ReadAllText(file));
            }
            finally
            {
                Tracer.Close();
                Tracer.SetIndentLevel(0);
                RestoreDefaultIO();
                Directory.Delete(temp, true);
            }
        }

        // A game times a section with a sampler and reads the total.
        [Fact]
        public void ProfilerAccumulatorCountsSamplerBlocks()
        {
            // Creates the sampler and registers its label in one call, so GetResult can find it.
            var sampler = ProfilerAccumulator.GetSamplerAndRecord("cftp.Frame");
            var watch = Stopwatch.StartNew();
            for (int i = 0; i < 2; i++)
            {
                sampler.Begin();
                Thread.Sleep(10);
                sampler.End();
            }
            watch.Stop();

            var result = ProfilerAccumulator.GetResult(sampler);
            Assert.Equal(2, result.count);
            // The lower bound of 10 ms leaves room for timer resolution against the two 10 ms
            // sleeps. The stopwatch encloses every block, so it bounds the total from above.
            Assert.InRange(result.result, 10.0, watch.Elapsed.TotalMilliseconds);
        }

        [Fact]
        public void ProfilerAccumulatorResultsLongestFirstAndUnknownLabel()
        {
            // The same label is recorded twice; the test expects it once in the results.
            ProfilerAccumulator.Record("cftp.Short");
            ProfilerAccumulator.Record("cftp.Short");
            var slow = CustomSampler.Create("cftp.Long");
            ProfilerAccumulator.Record(slow);
            // This sampler shares its label with the recorded "cftp.Short", and its block is
            // counted under that label.
            var fast = CustomSampler.Create("cftp.Short");
            fast.Begin();
            fast.End();
            slow.Begin();
            Thread.Sleep(5);
            slow.End();

            // Pre-filled with a caller entry whose time is 1e9. GetResults leaves it first, and
            // the recorded labels are expected in the order Long, then Short.
            var results = new List<ProfilerAccumulator.RecordedResult> { new ProfilerAccumulator.RecordedResult("caller's", 0, 1e9) };
            ProfilerAccumulator.GetResults(results);
            Assert.Equal("caller's", results[0].label);
            var mine = results.Where(r => r.label.StartsWith("cftp.S") || r.label.StartsWith("cftp.L")).Select(r => r.label);
            Assert.Equal(new[] { "cftp.Long", "cftp.Short" }, mine);
            // An unregistered label throws rather than returning an empty result.
            Assert.Throws<KeyNotFoundException>(() => ProfilerAccumulator.GetResult("cftp.Unknown"));

            // A release build records nothing, and says so.
            UnityEngine.Debug.isDebugBuild = false;
            try
            {
                // With isDebugBuild false, the sampler's result is expected to have a count of
                // zero.
                Assert.Equal(0, ProfilerAccumulator.GetResult(ProfilerAccumulator.GetSamplerAndRecord("cftp.Release")).count);
            }
            finally
            {
                // isDebugBuild is static, so it is restored even if the assertion fails.
                UnityEngine.Debug.isDebugBuild = true;
            }
        }
    }
}
