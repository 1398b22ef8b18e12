// Stand-in for the Unity engine's runtime services: Time, Screen, Application, Input and Touch,
// Debug, PlayerPrefs, Resources and TextAsset. Their state is set by EngineDriver.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get { return EngineDriver.FRAME_TIME; } }
		public static float time { get { return EngineDriver.time; } }
		/// <summary>
		/// Returns game time, the same as Time.time, whereas Unity counts real seconds since
		/// start-up.
		/// </summary>
		public static float realtimeSinceStartup { get { return EngineDriver.time; } }
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public static class Screen
	{
		public static int width { get { return EngineDriver.screenWidth; } }
		public static int height { get { return EngineDriver.screenHeight; } }
		/// <summary>
		/// Fixed at 160 here, whereas Unity reports the device's own value.
		/// </summary>
		public static float dpi { get { return 160f; } }
		public static ScreenOrientation orientation { get; set; }
	}

	public enum RuntimePlatform { WindowsEditor, IPhonePlayer, Android }

	public enum SystemLanguage { Chinese, English, French, German, Italian, Japanese, Korean, Russian, Spanish, Unknown }

	public static class Application
	{
		public static RuntimePlatform platform { get { return EngineDriver.platform; } }
		public static SystemLanguage systemLanguage { get { return EngineDriver.language; } }
		public static string loadedLevelName { get { return EngineDriver.loadedSceneName; } }
		public static int loadedLevel { get { return EngineDriver.loadedSceneIndex; } }

		public static void LoadLevel(string name) { EngineDriver.LoadLevel(name); }

		public static void LoadLevel(int index) { EngineDriver.LoadLevel(index); }

		/// <summary>
		/// Only prints the address, whereas Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("[Application] OpenURL " + url); }

		public static void Quit()
		{
			Console.WriteLine("[Application] Quit");
			EngineDriver.quit = true;
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None, Escape, Q, W }

	public struct Touch
	{
		int m_FingerId;
		Vector2 m_Position;
		Vector2 m_PositionDelta;
		float m_TimeDelta;
		int m_TapCount;
		TouchPhase m_Phase;

		internal Touch(int fingerId, Vector2 position, Vector2 delta, float timeDelta, int tapCount, TouchPhase phase)
		{
			m_FingerId = fingerId;
			m_Position = position;
			m_PositionDelta = delta;
			m_TimeDelta = timeDelta;
			m_TapCount = tapCount;
			m_Phase = phase;
		}

		public int fingerId { get { return m_FingerId; } }
		public Vector2 position { get { return m_Position; } }
		public Vector2 deltaPosition { get { return m_PositionDelta; } }
		public float deltaTime { get { return m_TimeDelta; } }
		public int tapCount { get { return m_TapCount; } }
		public TouchPhase phase { get { return m_Phase; } }
	}

	public static class Input
	{
		public static Touch[] touches { get { return EngineDriver.touches; } }
		public static bool GetKey(KeyCode key) { return EngineDriver.IsKey(key); }
		public static bool GetKeyDown(KeyCode key) { return EngineDriver.IsKeyDown(key); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values are kept in memory only, so they are lost when the program ends; Unity writes
		/// them to disk.
		/// </summary>
		static readonly Dictionary<string, object> _prefs = new Dictionary<string, object>();

		public static void SetInt(string key, int value) { _prefs[key] = value; }
		public static void SetFloat(string key, float value) { _prefs[key] = value; }

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return _prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return _prefs.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	/// <summary>
	/// Loads from the folder Resources beside the program: .xml and .txt files are TextAssets, named
	/// by their path less the last extension; objects that EngineDriver registered come first.
	/// </summary>
	public static class Resources
	{
		static string _root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path)
		{
			Object registered = EngineDriver.FindResource(path);
			if (registered != null) return registered;
			return _Files().Where(f => _Key(f) == path).Select(_Asset).FirstOrDefault(a => a != null);
		}

		public static Object Load(string path, Type type)
		{
			Object obj = Load(path);
			return type.IsInstanceOfType(obj) ? obj : null;
		}

		public static Object[] LoadAll(string path)
		{
			string folder = path.Trim('/') + "/";
			return _Files().Where(f => _Key(f) == path || _Key(f).StartsWith(folder)).Select(_Asset).Where(a => a != null).ToArray();
		}

		/// <summary>
		/// Does nothing here, whereas Unity's frees unreferenced assets and returns an
		/// AsyncOperation.
		/// </summary>
		public static void UnloadUnusedAssets() { }

		static IEnumerable<string> _Files()
		{
			return Directory.Exists(_root) ? Directory.GetFiles(_root, "*", SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>();
		}

		static string _Key(string file)
		{
			string rel = Path.GetRelativePath(_root, file).Replace('\\', '/');
			int dot = rel.LastIndexOf('.');
			return dot > rel.LastIndexOf('/') ? rel.Substring(0, dot) : rel;
		}

		static Object _Asset(string file)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (ext != ".xml" && ext != ".txt") return null;
			return new TextAsset { name = Path.GetFileName(_Key(file)), text = File.ReadAllText(file) };
		}
	}
}
