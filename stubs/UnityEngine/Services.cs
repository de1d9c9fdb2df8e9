// Stand-in for the Unity engine: application, time, input, screen, log, PlayerPrefs and Resources.
// host/ sets what the player would: the data folder, the prefs file, the screen size and the input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public enum RuntimePlatform { OSXEditor, WindowsEditor, LinuxEditor, IPhonePlayer, Android }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get; internal set; }
		/// <summary>
		/// Always true here, even when platform is set to a device. In Unity, isEditor and platform
		/// agree.
		/// </summary>
		public static bool isEditor { get { return true; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxEditor;
		/// <summary>The folder that holds Resources/; set by the host.</summary>
		public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
		public static void LoadLevel(string name) { Engine.pendingLevel = name; }
		public static void LoadLevel(int index) { LoadLevel(Engine.SceneNames[index]); }
		/// <summary>Writes a blank placeholder image of the screen's size (nothing is rendered).</summary>
		public static void CaptureScreenshot(string filename, int superSize = 0)
		{
			int scale = Math.Max(1, superSize);
			File.WriteAllBytes(filename, Png.Blank(Screen.width * scale, Screen.height * scale));
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static int frameCount { get; private set; }
		/// <summary>
		/// This is simulated game time here. Unity's value is real wall-clock time since startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return time; } }
		internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
		internal static void Reset() { time = 0; deltaTime = 0; frameCount = 0; }
	}

	public enum KeyCode { None = 0, Escape = 27, Space = 32, Return = 13, F12 = 293 }

	/// <summary>Input as the host scripts it: one pointer (mouse or touch) and keys.</summary>
	public static class Input
	{
		static bool pointerDown, pointerPressedThisFrame;
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), downThisFrame = new HashSet<KeyCode>();
		public static Vector3 mousePosition { get; set; }
		public static bool anyKey { get { return pointerDown || held.Count > 0 || downThisFrame.Count > 0; } }
		public static bool anyKeyDown { get { return pointerPressedThisFrame || downThisFrame.Count > 0; } }
		/// <summary>
		/// Only button 0 is ever down in this stub. Unity also reports the right (1) and middle (2)
		/// buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && pointerDown; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && pointerPressedThisFrame; }
		public static bool GetKeyDown(KeyCode key) { return downThisFrame.Contains(key); }
		/// <summary>
		/// PressKey fills only downThisFrame, so a pressed key gives GetKeyDown but not GetKey. In
		/// Unity a key is held on the frame it goes down.
		/// </summary>
		public static bool GetKey(KeyCode key) { return held.Contains(key); }

		/// <summary>Host: presses or releases the pointer at a screen pixel (origin bottom-left).</summary>
		public static void SetPointer(Vector2 position, bool down)
		{
			mousePosition = position;
			if (down && !pointerDown) pointerPressedThisFrame = true;
			pointerDown = down;
		}
		/// <summary>Host: a key pressed for this frame.</summary>
		public static void PressKey(KeyCode key) { downThisFrame.Add(key); }
		internal static void EndFrame() { pointerPressedThisFrame = false; downThisFrame.Clear(); }
		internal static void Reset() { pointerDown = false; EndFrame(); held.Clear(); mousePosition = Vector3.zero; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 480;
		public static int height { get; set; } = 320;
		public static float dpi { get; set; } = 163;
	}

	public static class Debug
	{
		/// <summary>Where the log goes; the console unless the host or a test redirects it.</summary>
		public static Action<string> Sink = Console.WriteLine;
		public static void Log(object message) { Sink(Format(message)); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Sink("Warning: " + Format(message)); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Sink("Error: " + Format(message)); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Sink("Exception: " + exception); }
		static string Format(object message) { return message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture); }
	}

	/// <summary>PlayerPrefs kept in a file (one "type key value" line each), so data lasts across launches.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string file;
		/// <summary>The prefs file; set by the host before the first scene.</summary>
		public static string FilePath
		{
			get { return file; }
			set { file = value; values = null; }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (file != null && File.Exists(file))
					foreach (string line in File.ReadAllLines(file))
					{
						string[] p = line.Split('\t');
						if (p.Length < 3) continue;
						string v = Uri.UnescapeDataString(p[2]);
						values[Uri.UnescapeDataString(p[1])] = p[0] == "int" ? int.Parse(v, CultureInfo.InvariantCulture)
							: p[0] == "float" ? (object)float.Parse(v, CultureInfo.InvariantCulture) : v;
					}
				return values;
			}
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			// Every set writes the whole file at once. Unity keeps changes in memory until Save or
			// quit.
			Save();
		}
		public static void Save()
		{
			// With no file set, prefs live only in memory, whereas Unity always persists them.
			if (file == null) return;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
			File.WriteAllLines(file, Values.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv =>
				(kv.Value is int ? "int" : kv.Value is float ? "float" : "string") + "\t" + Uri.EscapeDataString(kv.Key) + "\t"
				+ Uri.EscapeDataString(kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
		}
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		/// <summary>All keys and values, for the host's "prefs" command.</summary>
		public static IEnumerable<KeyValuePair<string, object>> All { get { return Values.OrderBy(kv => kv.Key, StringComparer.Ordinal); } }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
		public byte[] bytes { get; internal set; }
	}

	/// <summary>Resources.Load from Application.dataPath/Resources: .png as Texture2D, other files as TextAsset.</summary>
	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
			string name = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
			{
				string fileName = Path.GetFileName(file);
				if (fileName.EndsWith(".meta") || !(fileName.StartsWith(name + ".") && fileName.IndexOf('.', name.Length + 1) < 0)) continue;
				Object asset = fileName.EndsWith(".png") ? Texture2D.FromPng(File.ReadAllBytes(file))
					: (Object)new TextAsset { text = File.ReadAllText(file), bytes = File.ReadAllBytes(file) };
				asset.name = name;
				if (type.IsInstanceOfType(asset)) return asset;
			}
			return null;
		}
		/// <summary>
		/// Frees nothing here. Unity unloads the assets that nothing references.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public static class QualitySettings
	{
		static int level;
		public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, names.Length - 1); }
	}
}
