// Stand-in for the Unity engine's object model: Object, GameObject, components, Transform, Camera and
// MonoBehaviour. Messages (Awake, Start, Update, ...) are called by EngineDriver, as Unity's player does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool _destroyed;

		string _name;

		public virtual string name { get { return _name; } set { _name = value; } }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a._destroyed;
			bool bNull = ReferenceEquals(b, null) || b._destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object o)
		{
			if (o == null) return _destroyed;
			return ReferenceEquals(this, o);
		}

		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString() { return name; }

		public static void Destroy(Object obj)
		{
			EngineDriver.Destroy(obj);
		}

		public static Object Instantiate(Object original)
		{
			GameObject go = original as GameObject;
			// Only a GameObject can be cloned here, and anything else throws ArgumentException.
			// Unity's Instantiate also takes a component: it clones that component's whole
			// GameObject and returns the copy of the component.
			if (go == null) throw new ArgumentException("Instantiate takes a GameObject");
			return go._Clone(null);
		}

		public static Object FindObjectOfType(Type type)
		{
			return EngineDriver.FindComponent(type);
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	public class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		bool _active = true;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			EngineDriver.Register(this);
			AddComponent(typeof(Transform));
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get { return GetComponent<Transform>(); } }
		public bool activeSelf { get { return _active; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform p = transform.parent;
				return _active && (p == null || p.gameObject.activeInHierarchy);
			}
		}

		/// <summary>
		/// Only the flag changes here, whereas Unity also sends OnEnable or OnDisable to the
		/// object's behaviours.
		/// </summary>
		public void SetActive(bool value) { _active = value; }

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(string className)
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies()
				.Select(a => a.GetType(className, false))
				.FirstOrDefault(t => t != null && typeof(Component).IsAssignableFrom(t));
			if (type == null) throw new ArgumentException("No component class named " + className);
			return AddComponent(type);
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c._gameObject = this;
			_components.Add(c);
			EngineDriver.Added(c);
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return _components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in _components.ToArray())
			{
				MethodInfo m = EngineDriver.FindMessage(c.GetType(), methodName, value == null ? 0 : 1);
				if (m == null) continue;
				received = true;
				EngineDriver.Call(c, m, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in EngineDriver.Objects())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				Transform t = go.transform;
				int i = parts.Length - 1;
				while (i > 0 && t.parent != null && t.parent.name == parts[i - 1])
				{
					t = t.parent;
					i--;
				}
				if (i == 0 && (parts.Length == 1 || t.parent == null))
					return go;
			}
			return null;
		}

		internal GameObject _Clone(Transform parent)
		{
			GameObject copy = new GameObject(parent == null ? name + "(Clone)" : name);
			copy._active = _active;
			copy.transform._CopyFrom(transform);
			copy.transform.parent = parent;
			foreach (Component c in _components)
			{
				if (c is Transform) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType());
				for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
							f.SetValue(cc, f.GetValue(c));
				}
				cc._gameObject = copy;
				copy._components.Add(cc);
				EngineDriver.Added(cc);
			}
			foreach (Transform child in transform)
				child.gameObject._Clone(copy.transform);
			return copy;
		}
	}

	public class Component : Object
	{
		internal GameObject _gameObject;

		public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		public T GetComponent<T>() where T : Component
		{
			return _gameObject.GetComponent<T>();
		}
	}

	/// <summary>
	/// Unlike Unity's Behaviour, this one has no enabled property.
	/// </summary>
	public class Behaviour : Component
	{
	}

	public class Rigidbody : Component { }
	public class Collider : Component { }
	public class Renderer : Component { }
	public class Animation : Behaviour { }

	public class Transform : Component, IEnumerable
	{
		Transform _parent;
		readonly List<Transform> _children = new List<Transform>();

		/// <summary>
		/// Unlike Unity, moving a parent here does not move its children, because position is a
		/// plain field; in Unity a child's world position follows its parent. The localScale and
		/// rotation below are not passed down either.
		/// </summary>
		public Vector3 position;
		public Vector3 localScale = Vector3.one;
		public Quaternion rotation = Quaternion.Euler(Vector3.zero);

		public Transform parent
		{
			get { return _parent; }
			set
			{
				if (_parent != null) _parent._children.Remove(this);
				_parent = value;
				if (_parent != null) _parent._children.Add(this);
			}
		}

		public int childCount { get { return _children.Count; } }

		public IEnumerator GetEnumerator()
		{
			return _children.ToList().GetEnumerator();
		}

		internal void _CopyFrom(Transform t)
		{
			position = t.position;
			localScale = t.localScale;
			rotation = t.rotation;
		}
	}

	/// <summary>
	/// A camera at the origin that looks down z with one world unit a pixel.
	/// </summary>
	public class Camera : Behaviour
	{
		/// <summary>
		/// Returns the first Camera found. Unity instead picks the enabled camera tagged
		/// MainCamera.
		/// </summary>
		public static Camera mainCamera { get { return (Camera)FindObjectOfType(typeof(Camera)); } }

		public Matrix4x4 cameraToWorldMatrix { get { return Matrix4x4.identity; } }

		/// <summary>
		/// This is a plain offset, unlike Unity, which works from the camera's projection and
		/// rotation; this stub ignores field of view, rotation and depth.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position + transform.position; }

		public Vector3 WorldToScreenPoint(Vector3 position) { return position - transform.position; }
	}

	public class MonoBehaviour : Behaviour
	{
		public void Invoke(string methodName, float time)
		{
			EngineDriver.Invoke(this, methodName, time);
		}

		public bool IsInvoking(string methodName)
		{
			return EngineDriver.IsInvoking(this, methodName);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
