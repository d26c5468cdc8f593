// Stand-in for the Unity engine's Application, Debug and Screen.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, OSXWebPlayer, WindowsWebPlayer, IPhonePlayer, Android, NaCl, FlashPlayer, LinuxPlayer }
	public enum LogType { Error, Warning, Log, Exception }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		static LogCallback _logCallback;

		/// <summary>
		/// The platform is fixed to LinuxPlayer in this stub, while Unity reports the platform the
		/// player actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; }
		public static int loadedLevel { get; internal set; }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA");
				dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "data" : dir);
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static void LoadLevel(int index) { Engine.RequestLoad(index); }
		public static void LoadLevelAsync(string name) { Engine.RequestLoad(Engine.SceneIndex(name)); }
		public static void Quit() { Engine.QuitRequested = true; }
		public static void RegisterLogCallback(LogCallback handler) { _logCallback = handler; }

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			string at = type == LogType.Exception && stackTrace.Length > 0 ? " (" + stackTrace.Split('\n')[0].Trim() + ")" : "";
			Console.Out.WriteLine(type == LogType.Log ? condition : "[" + type + "] " + condition + at);
			_logCallback?.Invoke(condition, stackTrace, type);
		}
		internal static void Reset()
		{
			_logCallback = null;
			loadedLevel = 0;
		}
	}

	public static class Debug
	{
		/// <summary>
		/// Always false in this stub, unlike Unity, where development builds give true.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }
		public static void Log(object message) { Application.Log(Text(message), "", LogType.Log); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Application.Log(Text(message), "", LogType.Warning); }
		public static void LogError(object message) { Application.Log(Text(message), "", LogType.Error); }
		public static void LogException(Exception e) { Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		static string Text(object m) { return m == null ? "Null" : m.ToString(); }
	}

	public static class Screen
	{
		/// <summary>
		/// The screen size is fixed at 1024 by 768 here, while Unity gives the size of the current
		/// window or display.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}
}
