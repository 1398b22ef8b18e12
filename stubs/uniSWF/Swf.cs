// Stand-in for the uniSWF renderer's player (namespace pumpkin.swf): MovieClipPlayer loads and
// unloads placeholder SWF files, and MovieClipOverlayCameraBehaviour holds the stage, plays the
// clips on it a frame a frame and turns touches into mouse events on the topmost visible object.
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.utils;
using UnityEngine;

namespace pumpkin.swf
{
	public static class MovieClipPlayer
	{
		public static void preloadSWF(string swf)
		{
			SwfLibrary.Load(swf);
		}

		public static void unloadSwf(string swf)
		{
			SwfLibrary.Unload(swf);
		}
	}

	public class MovieClipOverlayCameraBehaviour : MonoBehaviour
	{
		public static string overlayCameraName = "CameraUniSWF";
		static MovieClipOverlayCameraBehaviour _instance;

		readonly Stage _stage = new Stage();
		readonly Dictionary<int, DisplayObject> _pressed = new Dictionary<int, DisplayObject>();
		public Vector2 stageScale = new Vector2(1f, 1f);

		/// <summary>The behaviour on the object named overlayCameraName, made there when missing.</summary>
		public static MovieClipOverlayCameraBehaviour instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject go = GameObject.Find(overlayCameraName);
					if (go == null)
					{
						int slash = overlayCameraName.LastIndexOf('/');
						go = new GameObject(overlayCameraName.Substring(slash + 1));
						GameObject parent = slash < 0 ? null : GameObject.Find(overlayCameraName.Substring(0, slash));
						if (parent != null) go.transform.parent = parent.transform;
					}
					_instance = go.GetComponent<MovieClipOverlayCameraBehaviour>() ?? go.AddComponent<MovieClipOverlayCameraBehaviour>();
				}
				return _instance;
			}
		}

		public Stage stage { get { return _stage; } }

		void Update()
		{
			_Advance(_stage);
			foreach (Touch t in Input.touches)
			{
				Vector2 onStage = new Vector2(t.position.x / stageScale.x, (Screen.height - t.position.y) / stageScale.y);
				DisplayObject hit = _HitTest(_stage, onStage);
				DisplayObject pressed;
				_pressed.TryGetValue(t.fingerId, out pressed);
				switch (t.phase)
				{
					case TouchPhase.Began:
						_pressed[t.fingerId] = hit;
						if (hit != null) hit.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_DOWN));
						break;
					case TouchPhase.Moved:
					case TouchPhase.Stationary:
						if (pressed != null && hit != pressed)
						{
							_pressed[t.fingerId] = null;
							pressed.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_LEAVE));
						}
						break;
					case TouchPhase.Ended:
					case TouchPhase.Canceled:
						_pressed.Remove(t.fingerId);
						if (hit != null) hit.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_UP));
						if (hit != null && hit == pressed) hit.dispatchEvent(new MouseEvent(MouseEvent.CLICK));
						break;
				}
			}
		}

		static void _Advance(DisplayObjectContainer container)
		{
			for (int i = 0; i < container.numChildren; i++)
			{
				DisplayObject child = container.getChildAt(i);
				MovieClip mc = child as MovieClip;
				if (mc != null) mc.Advance();
				DisplayObjectContainer c = child as DisplayObjectContainer;
				if (c != null) _Advance(c);
			}
		}

		/// <summary>The topmost visible object under a point given in the object's parent coordinates.</summary>
		static DisplayObject _HitTest(DisplayObject d, Vector2 p)
		{
			if (!d.visible) return null;
			p = new Vector2((p.x - d.x) / d.scaleX, (p.y - d.y) / d.scaleY);
			MovieClip mc = d as MovieClip;
			if (mc != null && mc.hasClipRect && !mc.clipRect.Contains(p)) return null;
			DisplayObjectContainer c = d as DisplayObjectContainer;
			if (c != null)
			{
				for (int i = c.numChildren - 1; i >= 0; i--)
				{
					DisplayObject hit = _HitTest(c.getChildAt(i), p);
					if (hit != null) return hit;
				}
				return d.content != null && d.content.Value.Contains(p) ? d : null;
			}
			Rect? r = d.LocalBounds();
			return r != null && r.Value.Contains(p) ? d : null;
		}
	}
}
