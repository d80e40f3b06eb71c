using System;
using System.Diagnostics;
using System.IO;
using PriviTia.FileIO;
using Unity.Burst;
using Unity.Mathematics;
using Debug = UnityEngine.Debug;

namespace PriviTia {
	public static class Tracer {
		private static readonly StreamContainer _stream = new StreamContainer(GetPath);

		private static int _indentLevel;

		private static string _cachedTabs = "";
		private static int _lastIndentLevel;
		const string INDENT_STR = "  ";

		public static void SetStream(Stream stream) {
			lock (_stream) {
				_stream.SetStream(stream);
			}
		}

		public static string GetPath() {
			return $"Logs~{Path.DirectorySeparatorChar}Traces{Path.DirectorySeparatorChar}trace-{DateTime.Now.ToString("yyyyMMddHHmmssfff")}.txt";
		}

		[BurstDiscard]
		public static void Trace(string msg) {
			#if UNITY_EDITOR
			UnityEngine.Debug.Log(msg);
			#endif
			lock (_stream) {
				_stream.Write(GetTabs() + "[Info] " + msg);
			}
		}

		public static void WriteChecksumMismatch(string msg) {
			string path = $"Logs~{Path.DirectorySeparatorChar}Mismatches{Path.DirectorySeparatorChar}ChecksumMismatch-{DateTime.Now.ToString("yyyyMMddHHmmssfff")}.txt";
			var handle = GGFileIO.GetHandle(FileIOLocation.GameData, path);
			GGFileIO.WriteFile(handle, msg);
		}

		[BurstDiscard]
		public static void TraceWarning(string msg) {
			#if UNITY_EDITOR
			UnityEngine.Debug.LogWarning(msg);
			#endif
			lock (_stream) {
				_stream.Write(GetTabs() + "[Warning] " + msg);
			}
		}

		[BurstDiscard]
		public static void TraceError(string msg) {
			#if UNITY_EDITOR
			UnityEngine.Debug.LogError(msg);
			#endif
			lock (_stream) {
				_stream.Write(GetTabs() + "[Error] " + msg);
			}
		}

		[BurstDiscard]
		public static void IncrementIndent() {
			lock (_stream) {
				_indentLevel++;
			}
		}

		[BurstDiscard]
		public static void DecrementIndent() {
			lock (_stream) {
				_indentLevel = math.max(_indentLevel - 1, 0);
			}
		}

		[BurstDiscard]
		public static void SetIndentLevel(int level) {
			lock (_stream) {
				_indentLevel = math.max(level, 0);
			}
		}

		public static void Close() {
			lock (_stream) {
				_stream.Close();
			}
		}

		public static bool IsOpened() {
			lock (_stream) {
				return _stream.stream != null;
			}
		}

		private static string GetTabs() {
			if (_lastIndentLevel != _indentLevel) {
				_lastIndentLevel = _indentLevel;
				_cachedTabs = "";
				for (int i = 0; i < _indentLevel; ++i) {
					_cachedTabs += INDENT_STR;
				}
			}

			return _cachedTabs;
		}
	}

	public class StreamContainer {
		public Stream stream;
		public StreamWriter writer;
		private Func<string> _getPath;

		~StreamContainer() {
			if (writer != null) {
				writer.Dispose();
				writer = null;
			}

			if (stream != null) {
				stream.Dispose();
				stream = null;
			}
		}

		public StreamContainer(Func<string> getPath) {
			_getPath = getPath;
		}

		public void SetStream(Stream newStream) {
			if (stream != null) {
				writer.Dispose();
				stream.Dispose();
			}

			stream = newStream;
			writer = new StreamWriter(newStream);
		}

		public void Write(string msg) {
			if (stream == null) {
				string path = _getPath();
				var fileStream = GGFileIO.OpenStream(GGFileIO.GetHandle(FileIOLocation.GameData, path), FileAccessType.Write);
				SetStream(fileStream);
			}
			writer.WriteLine(msg);
			writer.Flush();
		}

		public void Close() {
			if (stream != null) {
				writer.Flush();
				stream.Flush();
				writer.Dispose();
				stream.Dispose();
				writer = null;
				stream = null;
			}
		}
	}
}
