// Stand-in for the uniSWF renderer (namespace pumpkin.utils). SwfLibrary reads the placeholder SWF
// files under Resources (Flash/X.swf is the text asset Flash/X.swf.xml) and builds movie clips from
// their symbols; ScreenPrint writes the stage as text, in place of drawing it, and finds objects on
// screen for the example's taps.
//
// A placeholder file: <swf><symbol name="S" w="148" h="107" centre="true" labels="up,down">...</symbol></swf>
// where a symbol or clip may have a blank rectangle (w, h, centred or from its origin), frames and
// labels (label i names frame i + 1), and children: <clip name="" symbol=""/> (an instance of another
// symbol, or an anonymous clip with its own attributes and children) and <text name="" size=""
// text=""/>, each with x, y and, for a child shown on one frame only, frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.text;
using UnityEngine;

namespace pumpkin.utils
{
	internal static class SwfLibrary
	{
		static readonly Dictionary<string, XmlElement> _files = new Dictionary<string, XmlElement>();

		internal static XmlElement Load(string swf)
		{
			XmlElement root;
			if (!_files.TryGetValue(swf, out root))
			{
				TextAsset asset = Resources.Load(swf) as TextAsset;
				if (asset == null) throw new ArgumentException("No placeholder file for " + swf);
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(asset.text);
				_files[swf] = root = doc.DocumentElement;
			}
			return root;
		}

		internal static void Unload(string swf)
		{
			_files.Remove(swf);
		}

		internal static void Build(MovieClip mc, string swf, string symbol)
		{
			XmlElement file = Load(swf);
			_Build(mc, file, _Symbol(file, swf, symbol));
			mc.symbolName = symbol;
		}

		static XmlElement _Symbol(XmlElement file, string swf, string symbol)
		{
			XmlElement def = file.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.GetAttribute("name") == symbol);
			if (def == null) throw new ArgumentException(string.Format("{0} has no symbol {1}", swf, symbol));
			return def;
		}

		static void _Build(MovieClip mc, XmlElement file, XmlElement def)
		{
			if (def.HasAttribute("w"))
			{
				float w = _Float(def, "w"), h = _Float(def, "h");
				mc.content = def.GetAttribute("centre") == "true" ? new Rect(-w / 2, -h / 2, w, h) : new Rect(0, 0, w, h);
			}
			string[] labels = def.HasAttribute("labels") ? def.GetAttribute("labels").Split(',') : new string[0];
			for (int i = 0; i < labels.Length; i++)
				if (labels[i].Length > 0) mc.labels[labels[i]] = i + 1;
			mc.frames = Math.Max(1, Math.Max(labels.Length, (int)_Float(def, "frames")));
			_BuildChildren(mc, file, def);
		}

		/// <summary>The children of a symbol, or those added to an instance of another symbol.</summary>
		static void _BuildChildren(MovieClip mc, XmlElement file, XmlElement def)
		{
			foreach (XmlElement e in def.ChildNodes.OfType<XmlElement>())
			{
				DisplayObject child;
				if (e.Name == "text")
				{
					TextField t = new TextField { text = e.GetAttribute("text") };
					t.textFormat.size = _Float(e, "size");
					child = t;
				}
				else
				{
					MovieClip c = new MovieClip();
					if (e.HasAttribute("symbol"))
					{
						_Build(c, file, _Symbol(file, "this file", e.GetAttribute("symbol")));
						_BuildChildren(c, file, e);
						c.symbolName = e.GetAttribute("symbol");
					}
					else _Build(c, file, e);
					child = c;
				}
				child.name = e.GetAttribute("name");
				child.x = _Float(e, "x");
				child.y = _Float(e, "y");
				if (e.HasAttribute("frame"))
				{
					mc.frameChildren.Add((child, (int)_Float(e, "frame"), mc.numChildren));
					if (_Float(e, "frame") == 1) mc.addChild(child);
				}
				else mc.addChild(child);
			}
		}

		static float _Float(XmlElement e, string attribute)
		{
			string v = e.GetAttribute(attribute);
			return v.Length == 0 ? 0f : float.Parse(v, CultureInfo.InvariantCulture);
		}
	}

	public static class ScreenPrint
	{
		struct Item
		{
			public float x, y;
			public string text;
		}

		/// <summary>
		/// The stage (or one object's subtree) as text: rows top to bottom, each led by its y on screen,
		/// and in a row each visible object on screen as its text or as [SymbolName], left to right.
		/// </summary>
		public static string Print(DisplayObject root)
		{
			MovieClipOverlayCameraBehaviour cam = MovieClipOverlayCameraBehaviour.instance;
			List<Item> items = new List<Item>();
			if (_Shown(root))
				_Collect(root, new Rect(0, 0, Screen.width / cam.stageScale.x, Screen.height / cam.stageScale.y), items);
			StringBuilder sb = new StringBuilder();
			List<Item> row = new List<Item>();
			foreach (Item item in items.OrderBy(i => i.y).ThenBy(i => i.x))
			{
				if (row.Count > 0 && item.y - row[0].y > 8f)
				{
					_Row(sb, row, cam);
					row.Clear();
				}
				row.Add(item);
			}
			if (row.Count > 0) _Row(sb, row, cam);
			return sb.ToString();
		}

		/// <summary>The centre on screen (origin top-left) of the first visible object on screen whose
		/// instance or symbol name is the last part of the path, under parents named by the others.</summary>
		public static Vector2? Find(string path)
		{
			MovieClipOverlayCameraBehaviour cam = MovieClipOverlayCameraBehaviour.instance;
			string[] names = path.Split('/');
			Rect screen = new Rect(0, 0, Screen.width / cam.stageScale.x, Screen.height / cam.stageScale.y);
			foreach (DisplayObject d in _All(cam.stage))
			{
				if (!_Named(d, names[names.Length - 1]) || !_Shown(d)) continue;
				DisplayObject p = d.parent;
				int i = names.Length - 2;
				for (; i >= 0 && p != null; p = p.parent)
					if (_Named(p, names[i])) i--;
				if (i >= 0) continue;
				Rect? r = _OnScreen(d, screen);
				if (r != null)
					return new Vector2((r.Value.x + r.Value.width / 2) * cam.stageScale.x, (r.Value.y + r.Value.height / 2) * cam.stageScale.y);
			}
			return null;
		}

		/// <summary>The first object of the stage, shown or not, with that instance or symbol name.</summary>
		public static DisplayObject Named(string name)
		{
			foreach (DisplayObject d in _All(MovieClipOverlayCameraBehaviour.instance.stage))
				if (_Named(d, name)) return d;
			return null;
		}

		static bool _Named(DisplayObject d, string name)
		{
			return d.name == name || d.symbolName == name;
		}

		static IEnumerable<DisplayObject> _All(DisplayObject d)
		{
			yield return d;
			DisplayObjectContainer c = d as DisplayObjectContainer;
			if (c == null) yield break;
			for (int i = c.numChildren - 1; i >= 0; i--)
				foreach (DisplayObject x in _All(c.getChildAt(i)))
					yield return x;
		}

		static bool _Shown(DisplayObject d)
		{
			for (; d != null; d = d.parent)
				if (!d.visible || d.alpha <= 0f) return false;
			return true;
		}

		/// <summary>The object's bounds on the stage cut by the screen and its parents' clip rects, or null.</summary>
		static Rect? _OnScreen(DisplayObject d, Rect screen)
		{
			Rect r = d.getBounds(null);
			Rect clip = screen;
			for (DisplayObject p = d.parent; p != null; p = p.parent)
			{
				MovieClip mc = p as MovieClip;
				if (mc != null && mc.hasClipRect)
				{
					Vector2 a = mc.ToGlobal(new Vector2(mc.clipRect.xMin, mc.clipRect.yMin));
					Vector2 b = mc.ToGlobal(new Vector2(mc.clipRect.xMax, mc.clipRect.yMax));
					clip = _Cut(clip, new Rect(a.x, a.y, b.x - a.x, b.y - a.y));
				}
			}
			clip = _Cut(clip, r);
			return clip.width > 0 && clip.height > 0 ? clip : (Rect?)null;
		}

		static Rect _Cut(Rect a, Rect b)
		{
			float x0 = Math.Max(a.xMin, b.xMin), y0 = Math.Max(a.yMin, b.yMin);
			float x1 = Math.Min(a.xMax, b.xMax), y1 = Math.Min(a.yMax, b.yMax);
			return new Rect(x0, y0, x1 - x0, y1 - y0);
		}

		static void _Collect(DisplayObject d, Rect screen, List<Item> items)
		{
			DisplayObjectContainer c = d as DisplayObjectContainer;
			bool shownChildren = false;
			if (c != null)
			{
				for (int i = 0; i < c.numChildren; i++)
				{
					DisplayObject child = c.getChildAt(i);
					if (!child.visible || child.alpha <= 0f) continue;
					shownChildren |= !(child is TextField) || ((TextField)child).text.Length > 0;
					_Collect(child, screen, items);
				}
			}
			TextField t = d as TextField;
			string text = t != null ? t.text : (!shownChildren && d.symbolName != null ? "[" + d.symbolName + "]" : null);
			if (string.IsNullOrEmpty(text)) return;
			Rect? r = _OnScreen(d, screen);
			if (r != null) items.Add(new Item { x = r.Value.x, y = r.Value.y, text = text });
		}

		static void _Row(StringBuilder sb, List<Item> row, MovieClipOverlayCameraBehaviour cam)
		{
			sb.Append(Math.Round(row[0].y * cam.stageScale.y).ToString(CultureInfo.InvariantCulture).PadLeft(5)).Append(":");
			foreach (Item i in row.OrderBy(i => i.x))
				sb.Append(' ').Append(i.text);
			sb.AppendLine();
		}
	}
}
