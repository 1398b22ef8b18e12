// Stand-in for the uniSWF renderer's display list (namespace pumpkin.display): display objects with
// position, scale, alpha and bounds through the tree, containers, movie clips built from a symbol of
// a placeholder SWF file (see pumpkin.utils.SwfLibrary) with their frames and labels, and the stage.
// Nothing is drawn.
using System;
using System.Collections.Generic;
using pumpkin.events;
using pumpkin.utils;
using UnityEngine;

namespace pumpkin.display
{
	public class DisplayObject : EventDispatcher
	{
		public float x, y;
		public float scaleX = 1f, scaleY = 1f;
		public float alpha = 1f;
		public bool visible = true;
		public string name;
		public object userData;
		public Color colorTransform = Color.white;

		/// <summary>The blank rectangle a placeholder symbol gives this object, in its own coordinates.</summary>
		internal Rect? content;
		/// <summary>The placeholder symbol this object was built from, or null.</summary>
		internal string symbolName;

		public DisplayObjectContainer parent { get; internal set; }

		public Stage stage
		{
			get
			{
				DisplayObject d = this;
				while (d.parent != null) d = d.parent;
				return d as Stage;
			}
		}

		public virtual DisplayObject getChildByName(string name)
		{
			return null;
		}

		/// <summary>Own bounds in own coordinates, visible children included, or null when empty.</summary>
		internal virtual Rect? LocalBounds()
		{
			return content;
		}

		internal Vector2 ToParent(Vector2 p)
		{
			return new Vector2(x + p.x * scaleX, y + p.y * scaleY);
		}

		internal Vector2 ToGlobal(Vector2 p)
		{
			for (DisplayObject d = this; d != null; d = d.parent)
				p = d.ToParent(p);
			return p;
		}

		internal Vector2 ToLocal(Vector2 global)
		{
			List<DisplayObject> chain = new List<DisplayObject>();
			for (DisplayObject d = this; d != null; d = d.parent)
				chain.Insert(0, d);
			foreach (DisplayObject d in chain)
				global = new Vector2((global.x - d.x) / d.scaleX, (global.y - d.y) / d.scaleY);
			return global;
		}

		public Rect getBounds(DisplayObject target)
		{
			Rect? local = LocalBounds();
			if (local == null) return new Rect(0, 0, 0, 0);
			Rect r = local.Value;
			if (target == this) return r;
			Vector2 a = ToGlobal(new Vector2(r.xMin, r.yMin));
			Vector2 b = ToGlobal(new Vector2(r.xMax, r.yMax));
			if (target != null)
			{
				a = target.ToLocal(a);
				b = target.ToLocal(b);
			}
			return Union(new Rect(a.x, a.y, 0, 0), new Vector2(b.x, b.y));
		}

		internal static Rect Union(Rect r, Vector2 p)
		{
			float x0 = Math.Min(r.xMin, p.x), y0 = Math.Min(r.yMin, p.y);
			float x1 = Math.Max(r.xMax, p.x), y1 = Math.Max(r.yMax, p.y);
			return new Rect(x0, y0, x1 - x0, y1 - y0);
		}

		public virtual float width
		{
			get { Rect? r = LocalBounds(); return r == null ? 0f : r.Value.width * scaleX; }
			set { Rect? r = LocalBounds(); if (r != null && r.Value.width != 0) scaleX = value / r.Value.width; }
		}

		public virtual float height
		{
			get { Rect? r = LocalBounds(); return r == null ? 0f : r.Value.height * scaleY; }
			set { Rect? r = LocalBounds(); if (r != null && r.Value.height != 0) scaleY = value / r.Value.height; }
		}

		/// <summary>Sends the event to this object and, when it bubbles, to each parent in turn.</summary>
		public void dispatchEvent(CEvent e)
		{
			e.target = this;
			for (DisplayObject d = this; d != null; d = e.bubbles ? d.parent : null)
			{
				e.currentTarget = d;
				d._Notify(e);
			}
		}
	}

	public class DisplayObjectContainer : DisplayObject
	{
		readonly List<DisplayObject> _children = new List<DisplayObject>();

		public int numChildren { get { return _children.Count; } }

		public DisplayObject addChild(DisplayObject child)
		{
			return addChildAt(child, _children.Count);
		}

		public DisplayObject addChildAt(DisplayObject child, int index)
		{
			if (child.parent != null) child.parent.removeChild(child);
			_children.Insert(Math.Min(index, _children.Count), child);
			child.parent = this;
			return child;
		}

		public DisplayObject removeChild(DisplayObject child)
		{
			if (_children.Remove(child)) child.parent = null;
			return child;
		}

		public void removeAllChildren()
		{
			foreach (DisplayObject child in _children) child.parent = null;
			_children.Clear();
		}

		public void setChildIndex(DisplayObject child, int index)
		{
			if (_children.Remove(child)) _children.Insert(Math.Min(index, _children.Count), child);
		}

		public DisplayObject getChildAt(int index)
		{
			return _children[index];
		}

		public T getChildAt<T>(int index) where T : DisplayObject
		{
			return _children[index] as T;
		}

		public override DisplayObject getChildByName(string name)
		{
			return _children.Find(c => c.name == name);
		}

		public T getChildByName<T>(string name) where T : DisplayObject
		{
			return getChildByName(name) as T;
		}

		internal override Rect? LocalBounds()
		{
			Rect? bounds = content;
			foreach (DisplayObject child in _children)
			{
				Rect? r = child.visible ? child.LocalBounds() : null;
				if (r == null) continue;
				Vector2 a = child.ToParent(new Vector2(r.Value.xMin, r.Value.yMin));
				Vector2 b = child.ToParent(new Vector2(r.Value.xMax, r.Value.yMax));
				Rect cr = Union(new Rect(a.x, a.y, 0, 0), b);
				bounds = bounds == null ? cr : Union(Union(bounds.Value, new Vector2(cr.xMin, cr.yMin)), new Vector2(cr.xMax, cr.yMax));
			}
			return bounds;
		}
	}

	public class Stage : DisplayObjectContainer
	{
	}

	public class MovieClip : DisplayObjectContainer
	{
		internal int frames = 1;
		internal readonly Dictionary<string, int> labels = new Dictionary<string, int>();
		/// <summary>Children the symbol shows on one frame only, with that frame and their place among the symbol's children.</summary>
		internal readonly List<(DisplayObject child, int frame, int index)> frameChildren = new List<(DisplayObject, int, int)>();
		int _frame = 1;
		bool _playing;

		public bool looping = true;
		public bool buttonMode;
		public bool hasClipRect;
		public Rect clipRect;

		public MovieClip()
		{
		}

		public MovieClip(string swf, string symbolName)
		{
			SwfLibrary.Build(this, swf, symbolName);
		}

		public int currentFrame { get { return _frame; } }
		public int totalFrames { get { return frames; } }

		public int getTotalFrames()
		{
			return frames;
		}

		public int getFrameLabel(string label)
		{
			int frame;
			if (!labels.TryGetValue(label, out frame))
				throw new ArgumentException(string.Format("Symbol {0} has no frame label {1}", symbolName, label));
			return frame;
		}

		public void gotoAndStop(int frame) { setFrame(frame); _playing = false; }
		public void gotoAndStop(string label) { gotoAndStop(getFrameLabel(label)); }
		public void gotoAndPlay(int frame) { setFrame(frame); _playing = true; }
		public void gotoAndPlay(string label) { gotoAndPlay(getFrameLabel(label)); }
		public void play() { _playing = true; }
		public void stop() { _playing = false; }

		public void stopAll()
		{
			stop();
			for (int i = 0; i < numChildren; i++)
			{
				MovieClip mc = getChildAt(i) as MovieClip;
				if (mc != null) mc.stopAll();
			}
		}

		public void setFrame(int frame)
		{
			_frame = Mathf.Clamp(frame, 1, frames);
			foreach (var fc in frameChildren)
			{
				bool shown = fc.frame == _frame;
				if (shown && fc.child.parent != this) addChildAt(fc.child, fc.index);
				else if (!shown && fc.child.parent == this) removeChild(fc.child);
			}
		}

		/// <summary>One frame of the timeline: a playing clip moves on a frame, and loops or stops at its end.</summary>
		internal void Advance()
		{
			if (!_playing) return;
			if (_frame < frames) setFrame(_frame + 1);
			else if (looping) setFrame(1);
			else _playing = false;
		}
	}
}
