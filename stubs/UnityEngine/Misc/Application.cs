// Stand-in for UnityEngine's Application: a desktop player build whose folders and identity the host or a test sets.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }

	public enum SystemLanguage
	{
		Belarusian = 3, Chinese = 6, Dutch = 9, English = 10, French = 14, German = 15, Italian = 21,
		Russian = 30, Ukrainian = 38, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		// Raised by Quit(); the host stops the player on it.
		public static event Action quitting;

		static readonly string root = Path.Combine(Path.GetTempPath(), "unity-player");
		public static string dataPath { get; set; } = Path.Combine(root, "Data");
		public static string persistentDataPath { get; set; } = Path.Combine(root, "persistent");
		// The streaming assets ship with the main code, beside its Resources.
		public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static string absoluteURL { get; set; } = "";

		public static bool isPlaying => true;
		public static bool isEditor => false;
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static string identifier { get; set; } = "com.MadOut.BIG";
		public static string productName { get; set; } = "MadOut2 BigCityOnline";
		public static string version { get; set; } = "1.0";
		public static int targetFrameRate { get; set; } = -1;

		// Scenes are laid by the host, so any scene can be loaded.
		public static bool CanStreamedLevelBeLoaded(string levelName) => true;

		public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			quitting?.Invoke();
		}

		internal static void RaiseLog(string text, string trace, LogType type)
		{
			logMessageReceivedThreaded?.Invoke(text, trace, type);
			logMessageReceived?.Invoke(text, trace, type);
		}
	}
}
