// Stand-in for the Unity engine's audio (AudioClip, AudioSource) and immediate-mode GUI (GUI). No
// sound is made: AudioSource.Play prints the clip's name to standard error, as the speaker's
// stand-in, and isPlaying lasts the clip's length in game time. GUI answers taps from Input.touches
// and records what it drew for EngineDriver.guiLastFrame.
using System;
using System.Linq;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		bool _playing;
		float _start;

		public AudioClip clip;
		public float volume = 1f;
		public bool loop;

		public bool isPlaying
		{
			get { return _playing && clip != null && (loop || Time.time - _start < clip.length); }
		}

		public void Play()
		{
			if (clip == null) return;
			_playing = true;
			_start = Time.time;
			Console.Error.WriteLine(string.Format("[AudioSource] plays {0}, volume {1:0.00}{2}", clip.name, volume, loop ? ", loop" : ""));
		}

		public void Pause() { _playing = false; }

		public void Stop() { _playing = false; }
	}

	public static class GUI
	{
		public static bool Button(Rect position, string text)
		{
			EngineDriver.guiNow.Add(string.Format("[Button {0}] {1}", _Text(text), _Place(position)));
			return Input.touches.Any(t => t.phase == TouchPhase.Ended && position.Contains(_GuiPoint(t)));
		}

		public static void Label(Rect position, string text)
		{
			EngineDriver.guiNow.Add(string.Format("[Label {0}] {1}", _Text(text), _Place(position)));
		}

		public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue)
		{
			foreach (Touch t in Input.touches.Where(t => t.phase == TouchPhase.Began))
			{
				Vector2 p = _GuiPoint(t);
				if (position.Contains(p))
					value = leftValue + (p.x - position.x) / position.width * (rightValue - leftValue);
			}
			EngineDriver.guiNow.Add(string.Format("[Scrollbar {0:0.00}] {1}", value, _Place(position)));
			return value;
		}

		static Vector2 _GuiPoint(Touch t)
		{
			return new Vector2(t.position.x, Screen.height - t.position.y);
		}

		static string _Text(string text)
		{
			return text.Replace("\n", " / ");
		}

		static string _Place(Rect r)
		{
			return string.Format("at {0},{1} size {2}x{3}", r.x, r.y, r.width, r.height);
		}
	}
}
