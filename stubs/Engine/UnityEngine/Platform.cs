// Stand-in for the Unity engine: the log, the application and device values the host sets, input
// and PlayerPrefs kept in a file, written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public enum RuntimePlatform { WindowsEditor, Android, IPhonePlayer, WebGLPlayer, WindowsWebPlayer, WSAPlayerARM, WSAPlayerX86 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum ScreenOrientation { Portrait, LandscapeLeft, LandscapeRight, AutoRotation }
	public enum KeyCode { None, Escape }

	public static class SleepTimeout {
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Debug {
		/// <summary>Every line logged, for the host to print.</summary>
		public static event Action<string> Logged;

		static void Write(string line) {
			if (Logged != null) Logged(line);
			else Console.WriteLine(line);
		}

		public static void Log(object message) { Write(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { Write("Warning: " + message); }
		public static void LogError(object message) { Write("Error: " + message); }
		public static void LogException(Exception e) { Write("Exception: " + e); }
	}

	public static class Application {
		/// <summary>
		/// A settable field that defaults to Android, where Unity reports the running platform
		/// read-only; isMobilePlatform follows whatever the host sets.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool isWebPlayer;
		public static string srcValue = string.Empty;
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static int targetFrameRate;
		public static string loadedLevelName = string.Empty;

		/// <summary>Addresses opened and quit requests, recorded for the host.</summary>
		public static List<string> OpenedURLs = new List<string>();
		public static int QuitCount;

		/// <summary>
		/// Records and logs the address instead of opening it as Unity does.
		/// </summary>
		public static void OpenURL(string url) {
			OpenedURLs.Add(url);
			Debug.Log("[OpenURL] " + url);
		}

		/// <summary>
		/// Counts and logs the request; unlike a Unity player, the process keeps running.
		/// </summary>
		public static void Quit() {
			QuitCount++;
			Debug.Log("[Quit]");
		}

		public static void LoadLevel(string name) {
			Engine.PendingLevel = name;
		}

		public static AsyncOperation LoadLevelAsync(string name) {
			Engine.PendingLevel = name;
			Engine.PendingLoad = new AsyncOperation();
			return Engine.PendingLoad;
		}
	}

	public static class Input {
		static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static Vector3 mousePosition;
		public static Vector3 acceleration;
		public static Touch[] touches = new Touch[0];
		public static int touchCount { get { return touches.Length; } }

		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		/// <summary>Host only: the key is down during the next frame.</summary>
		public static void PressKey(KeyCode key) { keysDown.Add(key); }

		internal static void EndFrame() { keysDown.Clear(); }
	}

	public static class Screen {
		public static Resolution currentResolution = new Resolution { width = 1024, height = 768 };
		public static bool autorotateToLandscapeLeft;
		public static bool autorotateToLandscapeRight;
		public static bool autorotateToPortrait;
		public static bool autorotateToPortraitUpsideDown;
		public static ScreenOrientation orientation;
		public static int sleepTimeout;
	}

	/// <summary>
	/// Fixed values that the host may set, where Unity reports the real device.
	/// </summary>
	public static class SystemInfo {
		public static string deviceModel = "StandIn Device";
		public static int systemMemorySize = 2048;
	}

	public static class PlayerPrefs {
		/// <summary>The file the host names; prefs are read from it and written on Save.</summary>
		public static string FilePath;
		/// <summary>
		/// Kept as strings in a JSON file rather than in Unity's per-platform store; with FilePath
		/// null, nothing is read or saved.
		/// </summary>
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values {
			get {
				if (values == null) {
					values = FilePath != null && File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				}
				return values;
			}
		}

		/// <summary>Host only: forgets what was read, so the file is read again.</summary>
		public static void Reload() { values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
		public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { Values[key] = value; }

		public static int GetInt(string key, int defaultValue = 0) {
			int result;
			return Values.ContainsKey(key) && int.TryParse(Values[key], out result) ? result : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0) {
			float result;
			return Values.ContainsKey(key) && float.TryParse(Values[key], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "") {
			return Values.ContainsKey(key) ? Values[key] : defaultValue;
		}

		public static void Save() {
			if (FilePath != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}
}
