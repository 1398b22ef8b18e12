// Stand-in for the Unity player loop. EngineDriver is not a Unity type: it is what the example and the
// tests use to drive this engine stand-in (register scenes, run frames, set touches, keys and the
// screen size, register resources, read what OnGUI drew).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineDriver
	{
		public const float FRAME_TIME = 1f / 60f;

		class Scene
		{
			public string name;
			public int index;
			public Action build;
		}

		class Invoked
		{
			public MonoBehaviour target;
			public string method;
			public float time;
		}

		static readonly List<Scene> _scenes = new List<Scene>();
		static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<Component> _components = new List<Component>();
		static readonly HashSet<Component> _started = new HashSet<Component>();
		static readonly List<Component> _toAwake = new List<Component>();
		static readonly List<Object> _toDestroy = new List<Object>();
		static readonly List<Invoked> _invokes = new List<Invoked>();
		static readonly Dictionary<string, MethodInfo> _messages = new Dictionary<string, MethodInfo>();
		static readonly Dictionary<string, Object> _resources = new Dictionary<string, Object>();
		static readonly List<Touch> _nextTouches = new List<Touch>();
		static readonly Dictionary<int, Vector2> _lastTouch = new Dictionary<int, Vector2>();
		static HashSet<KeyCode> _held = new HashSet<KeyCode>();
		static HashSet<KeyCode> _heldLast = new HashSet<KeyCode>();
		static HashSet<KeyCode> _heldNow = new HashSet<KeyCode>();
		static bool _loading;
		static Scene _pendingScene;
		static Scene _scene;

		internal static Touch[] touches = new Touch[0];
		internal static List<string> guiNow = new List<string>();
		internal static float time;

		public static int screenWidth = 768;
		public static int screenHeight = 1024;
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static SystemLanguage language = SystemLanguage.English;
		public static bool quit;
		public static int frameCount;
		public static List<string> guiLastFrame = new List<string>();

		public static string loadedSceneName { get { return _scene == null ? string.Empty : _scene.name; } }
		public static int loadedSceneIndex { get { return _scene == null ? -1 : _scene.index; } }

		public static void RegisterScene(string name, int index, Action build)
		{
			_scenes.RemoveAll(s => s.name == name || s.index == index);
			_scenes.Add(new Scene { name = name, index = index, build = build });
		}

		/// <summary>Ends whatever runs, resets time and input, and loads the scene.</summary>
		public static void Start(string sceneName)
		{
			time = 0;
			frameCount = 0;
			quit = false;
			touches = new Touch[0];
			_nextTouches.Clear();
			_lastTouch.Clear();
			_held.Clear();
			_heldLast.Clear();
			_heldNow.Clear();
			_Load(_FindScene(sceneName));
		}

		/// <summary>Puts an object under a Resources path as a prefab: out of the scene, loaded by Resources.Load.</summary>
		public static void RegisterResource(string path, Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null) _objects.RemoveAll(o => _IsUnder(o.transform, go.transform));
			_resources[path] = obj;
		}

		static bool _IsUnder(Transform t, Transform root)
		{
			for (; t != null; t = t.parent)
				if (t == root) return true;
			return false;
		}

		internal static Object FindResource(string path)
		{
			Object obj;
			return _resources.TryGetValue(path, out obj) ? obj : null;
		}

		/// <summary>A touch for the next frame, in Unity's screen coordinates (origin bottom-left).</summary>
		public static void SetTouch(int fingerId, Vector2 position, TouchPhase phase)
		{
			// Every touch gets a tap count of 1 and a deltaTime of one frame, whereas Unity counts
			// quick repeated taps and reports the real time since the last change; the position
			// delta is filled in later by _ReadInput.
			_nextTouches.Add(new Touch(fingerId, position, Vector2.zero, FRAME_TIME, 1, phase));
		}

		public static void SetKey(KeyCode key, bool held)
		{
			if (held) _held.Add(key);
			else _held.Remove(key);
		}

		internal static bool IsKey(KeyCode key) { return _heldNow.Contains(key); }

		internal static bool IsKeyDown(KeyCode key) { return _heldNow.Contains(key) && !_heldLast.Contains(key); }

		public static void Frames(int count)
		{
			for (int i = 0; i < count && !quit; i++)
				Frame();
		}

		public static void Frame()
		{
			_ReadInput();
			foreach (Component c in _Live().Where(c => !_started.Contains(c)).ToList())
			{
				_started.Add(c);
				_Message(c, "Start");
			}
			foreach (Component c in _Live().Where(_started.Contains).ToList())
				_Message(c, "Update");
			foreach (Invoked inv in _invokes.Where(i => i.time <= time + FRAME_TIME / 2).ToList())
			{
				_invokes.Remove(inv);
				if (inv.target == null) continue;
				MethodInfo m = FindMessage(inv.target.GetType(), inv.method, 0);
				if (m != null) Call(inv.target, m, null);
			}
			foreach (Component c in _Live().Where(_started.Contains).ToList())
				_Message(c, "LateUpdate");
			guiNow = new List<string>();
			foreach (Component c in _Live().Where(_started.Contains).ToList())
				_Message(c, "OnGUI");
			guiLastFrame = guiNow;
			_DestroyPending();
			if (_pendingScene != null)
			{
				Scene s = _pendingScene;
				_pendingScene = null;
				_Load(s);
			}
			// Time advances by exactly 1/60 s each frame whatever the wall clock does, so 60
			// frames always make one second, whereas Unity's time follows the real elapsed time.
			time += FRAME_TIME;
			frameCount++;
		}

		/// <summary>Sends OnApplicationPause to every live component.</summary>
		public static void Pause(bool pause)
		{
			foreach (Component c in _Live().ToList())
			{
				MethodInfo m = FindMessage(c.GetType(), "OnApplicationPause", 1);
				if (m != null) Call(c, m, new object[] { pause });
			}
		}

		internal static void LoadLevel(string name) { _pendingScene = _FindScene(name); }

		internal static void LoadLevel(int index)
		{
			_pendingScene = _scenes.FirstOrDefault(s => s.index == index);
			if (_pendingScene == null) throw new ArgumentException("No scene with index " + index);
		}

		internal static IEnumerable<GameObject> Objects()
		{
			return _objects.Where(o => !o._destroyed).ToList();
		}

		internal static void Register(GameObject go) { _objects.Add(go); }

		internal static void Added(Component c)
		{
			_components.Add(c);
			if (_loading) _toAwake.Add(c);
			else _Message(c, "Awake");
		}

		internal static Component FindComponent(Type type)
		{
			return _Live().FirstOrDefault(type.IsInstanceOfType);
		}

		internal static void Destroy(Object obj)
		{
			if (!ReferenceEquals(obj, null)) _toDestroy.Add(obj);
		}

		internal static void Invoke(MonoBehaviour target, string method, float delay)
		{
			_invokes.Add(new Invoked { target = target, method = method, time = time + delay });
		}

		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return _invokes.Any(i => ReferenceEquals(i.target, target) && i.method == method);
		}

		/// <summary>The method a message calls: the first one of that name along the type chain, private ones included.</summary>
		internal static MethodInfo FindMessage(Type type, string name, int parameters)
		{
			string key = type.FullName + "." + name + "/" + parameters;
			MethodInfo found;
			if (_messages.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
			_messages[key] = found;
			return found;
		}

		internal static void Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException.ToString());
			}
		}

		static void _Message(Component c, string name)
		{
			MethodInfo m = FindMessage(c.GetType(), name, 0);
			if (m != null) Call(c, m, null);
		}

		static IEnumerable<Component> _Live()
		{
			return _components.Where(c => !c._destroyed && c.gameObject.activeInHierarchy && _objects.Contains(c.gameObject));
		}

		static Scene _FindScene(string name)
		{
			Scene s = _scenes.FirstOrDefault(x => x.name == name);
			if (s == null) throw new ArgumentException("No scene named " + name);
			return s;
		}

		static void _Load(Scene scene)
		{
			_toDestroy.AddRange(_objects);
			_DestroyPending();
			_objects.Clear();
			_components.Clear();
			_started.Clear();
			_invokes.Clear();
			_scene = scene;
			Console.WriteLine("Scene " + scene.name);
			_loading = true;
			try
			{
				scene.build();
			}
			finally
			{
				_loading = false;
			}
			List<Component> awake = _toAwake.ToList();
			_toAwake.Clear();
			foreach (Component c in awake)
				_Message(c, "Awake");
		}

		static void _DestroyPending()
		{
			while (_toDestroy.Count > 0)
			{
				Object obj = _toDestroy[0];
				_toDestroy.RemoveAt(0);
				if (obj._destroyed) continue;
				GameObject go = obj as GameObject;
				Component comp = obj as Component;
				if (go != null)
				{
					foreach (Transform child in go.transform)
						_toDestroy.Insert(0, child.gameObject);
					foreach (Component c in go._components.ToList())
						_DestroyComponent(c);
					go._destroyed = true;
					_objects.Remove(go);
				}
				else if (comp != null)
				{
					_DestroyComponent(comp);
				}
				else
				{
					obj._destroyed = true;
				}
			}
		}

		static void _DestroyComponent(Component c)
		{
			if (c._destroyed) return;
			_Message(c, "OnDestroy");
			c._destroyed = true;
			c.gameObject._components.Remove(c);
			_components.Remove(c);
		}

		static void _ReadInput()
		{
			List<Touch> list = new List<Touch>();
			foreach (Touch t in _nextTouches)
			{
				Vector2 last;
				Vector2 delta = t.phase != TouchPhase.Began && _lastTouch.TryGetValue(t.fingerId, out last) ? t.position - last : Vector2.zero;
				list.Add(new Touch(t.fingerId, t.position, delta, FRAME_TIME, 1, t.phase));
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) _lastTouch.Remove(t.fingerId);
				else _lastTouch[t.fingerId] = t.position;
			}
			_nextTouches.Clear();
			touches = list.ToArray();
			_heldLast = _heldNow;
			_heldNow = new HashSet<KeyCode>(_held);
		}
	}
}
