// Stand-in for UnityEngine's Debug: the game's log, one stdout line per message; drawing does nothing.
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		// Every message, for the host and tests.
		public static event Action<string, LogType> Logged;

		// A development build when the host starts as one (EngineLoop.DevelopmentBuild); a release build by default.
		public static bool isDebugBuild => EngineLoop.DevelopmentBuild;

		public static void Log(object message) => Write(message, LogType.Log);
		/// <summary>
		/// The context is dropped here; Unity passes it on with the message to tie the entry to
		/// that object.
		/// </summary>
		public static void Log(object message, Object context) => Write(message, LogType.Log);
		public static void LogWarning(object message) => Write(message, LogType.Warning);
		public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
		public static void LogError(object message) => Write(message, LogType.Error);
		public static void LogError(object message, Object context) => Write(message, LogType.Error);
		public static void LogException(Exception exception) => Write(exception, LogType.Exception);
		public static void LogFormat(string format, params object[] args) => Write(string.Format(format, args), LogType.Log);

		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }

		static void Write(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			string trace = type == LogType.Exception && message is Exception e ? e.StackTrace ?? "" : "";
			Console.Out.WriteLine("[" + type + "] " + text.Replace("\r", "").Replace("\n", "\\n"));
			Logged?.Invoke(text, type);
			Application.RaiseLog(text, trace, type);
		}
	}
}
