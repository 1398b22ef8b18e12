// The start's typed commands (tap, hold, swipe, pinch, key, size, wait, show, quit): each sets the touches
// and keys of the frames it needs, as a person at the device would, and show writes the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.utils;
using UnityEngine;

public static class Commands
{
	static readonly CultureInfo _inv = CultureInfo.InvariantCulture;

	/// <summary>Runs the commands one after another, a frame for each step, as fast as the frames run.</summary>
	public static void Play(IEnumerable<string> lines)
	{
		foreach (string line in lines)
		{
			foreach (object step in Run(line))
			{
				EngineDriver.Frame();
				if (EngineDriver.quit) return;
			}
		}
	}

	/// <summary>One command: it yields once for each frame that must run.</summary>
	public static IEnumerable<object> Run(string line)
	{
		string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) yield break;
		switch (w[0])
		{
			case "tap":
			case "hold":
				Vector2? p = w.Length == 3 && w[0] == "tap" ? new Vector2(_F(w[1]), _F(w[2])) : _Find(w[1]);
				if (p == null) break;
				int frames = w[0] == "hold" ? (int)(_F(w[2]) * 60) : 0;
				EngineDriver.SetTouch(0, _Unity(p.Value), TouchPhase.Began);
				yield return null;
				for (int i = 0; i < frames; i++)
				{
					EngineDriver.SetTouch(0, _Unity(p.Value), TouchPhase.Stationary);
					yield return null;
				}
				EngineDriver.SetTouch(0, _Unity(p.Value), TouchPhase.Ended);
				yield return null;
				break;
			case "swipe":
				Vector2 from = new Vector2(Screen.width / 2, Screen.height / 2);
				foreach (object step in _Drag(new[] { from }, new[] { new Vector2(_F(w[1]), _F(w[2])) }))
					yield return step;
				break;
			case "pinch":
				Vector2 centre = new Vector2(Screen.width / 2, Screen.height / 2), half = new Vector2(_F(w[1]) / 2, 0);
				Vector2[] fingers = { centre - new Vector2(50, 0), centre + new Vector2(50, 0) };
				foreach (object step in _Drag(fingers, new[] { half * -1f, half }))
					yield return step;
				break;
			case "key":
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1]);
				EngineDriver.SetKey(key, true);
				yield return null;
				EngineDriver.SetKey(key, false);
				yield return null;
				break;
			case "size":
				EngineDriver.screenWidth = int.Parse(w[1]);
				EngineDriver.screenHeight = int.Parse(w[2]);
				yield return null;
				break;
			case "wait":
				for (int i = 0; i < (int)(_F(w[1]) * 60); i++)
					yield return null;
				break;
			case "show":
				Console.Write(Show(w.Length > 1 ? w[1] : null));
				break;
			case "quit":
				EngineDriver.quit = true;
				break;
			default:
				Console.WriteLine("Unknown command: " + line);
				break;
		}
	}

	/// <summary>One finger for each start point (ids 0, 1, ...) drags by its delta over 10 frames, then lifts.</summary>
	static IEnumerable<object> _Drag(Vector2[] from, Vector2[] delta)
	{
		for (int i = 0; i <= 11; i++)
		{
			TouchPhase phase = i == 0 ? TouchPhase.Began : i == 11 ? TouchPhase.Ended : TouchPhase.Moved;
			for (int f = 0; f < from.Length; f++)
				EngineDriver.SetTouch(f, _Unity(from[f] + delta[f] * (Mathf.Min(i, 10) / 10f)), phase);
			yield return null;
		}
	}

	/// <summary>The screen print: the stage, or the subtree of one object, then the IMGUI controls of the last frame.</summary>
	public static string Show(string name)
	{
		string text = string.Empty;
		if (UnityEngine.Object.FindObjectOfType(typeof(MovieClipOverlayCameraBehaviour)) != null)
		{
			DisplayObject root = name == null ? MovieClipOverlayCameraBehaviour.instance.stage : ScreenPrint.Named(name);
			text = root == null ? "No object " + name + "\n" : ScreenPrint.Print(root);
		}
		foreach (string control in EngineDriver.guiLastFrame)
			text += control + "\n";
		return text;
	}

	static Vector2? _Find(string name)
	{
		Vector2? p = UnityEngine.Object.FindObjectOfType(typeof(MovieClipOverlayCameraBehaviour)) != null ? ScreenPrint.Find(name) : null;
		if (p == null) Console.WriteLine("No object " + name + " on screen");
		return p;
	}

	static Vector2 _Unity(Vector2 screen)
	{
		return new Vector2(screen.x, Screen.height - screen.y);
	}

	static float _F(string s)
	{
		return float.Parse(s, _inv);
	}
}
