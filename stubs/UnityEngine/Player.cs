// Stand-in for Unity's engine: the player's services (prefs, screen, application, resources, log, time).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine {
	public enum RuntimePlatform { WindowsPlayer, OSXWebPlayer, WindowsWebPlayer, LinuxPlayer }

	/// <summary>
	/// Kept in a plain key=value text file, saved when the application quits. The file is
	/// $PLAYERPREFS_FILE, or ~/.config/playerprefs.txt.
	/// </summary>
	public static class PlayerPrefs {
		static Dictionary<string, string> values;

		internal static string FilePath {
			get {
				string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
				return string.IsNullOrEmpty(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config/playerprefs.txt") : path;
			}
		}

		static Dictionary<string, string> Values {
			get {
				if (values == null) {
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath)) {
						foreach (string line in File.ReadAllLines(FilePath)) {
							int eq = line.IndexOf('=');
							if (eq > 0) {
								values[line.Substring(0, eq)] = line.Substring(eq + 1);
							}
						}
					}
				}
				return values;
			}
		}

		internal static void Unload() { values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static int GetInt(string key) {
			int v;
			return HasKey(key) && int.TryParse(Values[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
		}

		public static float GetFloat(string key) {
			float v;
			return HasKey(key) && float.TryParse(Values[key], NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
		}

		public static string GetString(string key) { return HasKey(key) ? Values[key] : ""; }

		public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
		public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { Values[key] = value; }

		public static void Save() {
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in Values) {
				lines.Add(pair.Key + "=" + pair.Value);
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
			Directory.CreateDirectory(dir);
			File.WriteAllLines(FilePath, lines.ToArray());
		}
	}

	public struct Resolution {
		public int width;
		public int height;
	}

	public static class Screen {
		static readonly int[,] sizes = { { 640, 480 }, { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 1024 }, { 1920, 1080 } };
		static Resolution current = new Resolution { width = 1024, height = 768 };

		public static int width { get { return current.width; } }
		public static int height { get { return current.height; } }
		public static Resolution currentResolution { get { return current; } }
		public static bool lockCursor;

		/// <summary>
		/// This is a fixed list of six sizes, where Unity reports the modes the monitor supports.
		/// </summary>
		public static Resolution[] resolutions {
			get {
				Resolution[] list = new Resolution[sizes.GetLength(0)];
				for (int i = 0; i < list.Length; i++) {
					list[i] = new Resolution { width = sizes[i, 0], height = sizes[i, 1] };
				}
				return list;
			}
		}

		/// <summary>
		/// The fullscreen argument is ignored and only the size is stored, whereas Unity also
		/// switches between windowed and fullscreen.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) {
			current = new Resolution { width = width, height = height };
		}
	}

	public static class Application {
		/// <summary>
		/// This is a fixed value that any code may assign, unlike Unity's read-only report of the
		/// running platform.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		/// <summary>The web page's address, in the web player.</summary>
		public static string srcValue = "";
		public static void Quit() { Host.quitRequested = true; }
	}

	/// <summary>Returns what the host registered under a path, else null.</summary>
	public static class Resources {
		internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static Object Load(string path) {
			Object o;
			return assets.TryGetValue(path, out o) ? o : null;
		}

		public static Object Load(string path, Type systemTypeInstance) {
			Object o = Load(path);
			return systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}
	}

	public static class Debug {
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	public static class Time {
		/// <summary>
		/// This stays at 0.02 unless code assigns it, whereas Unity's deltaTime is read-only and
		/// measured each frame.
		/// </summary>
		public static float deltaTime = 0.02f;
		public static float time;
	}
}
