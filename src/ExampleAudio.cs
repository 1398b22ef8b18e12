/*
 * Demonstrates the audio API with immediate-mode buttons, drawn on each OnGUI pass, that act on an
 * AudioStreamSystem on the same GameObject. Each button plays a randomly chosen test clip with a
 * different set of options, a hand-built Track, or a TrackStream queue. Two scrollbars edit the
 * global and SFX volumes.
 */
using System;
using UnityEngine;

public class ExampleAudio : MonoBehaviour
{
	public AudioClip testSound1;
	public AudioClip testSound2;

	private Track _track;
	private AudioStreamSystem _sound;
	
	private int _nPlayStream = 2;
	
	private void OnGUI ()
	{
		if(GUI.Button(new Rect(10, 10, 350, 50), "Simple Play Sound\nNO OPTION"))
		{
			sound.Play(testSoundRandom);
		}
		
		if(GUI.Button(new Rect(10, 70, 350, 50), "Play only one sound on transform\nAudioOption.ONLY_ONE"))
		{
			sound.Play(testSoundRandom, transform, AudioOption.SFX | AudioOption.ONLY_ONE);
		}
		
		if(GUI.Button(new Rect(10, 130, 350, 50), "Play only one sound on transform.\nAudioOption.ONLY_ONE | AudioOption.OVERRIDE "))
		{
			sound.Play(testSoundRandom, transform, AudioOption.SFX | AudioOption.ONLY_ONE | AudioOption.OVERRIDE);
		}
		
		if(GUI.Button(new Rect(10, 190, 350, 50), string.Format("Play with limit max, {0}/{1}\nAudioOption.LIMIT", sound.limitCount, sound.limitMax)))
		{
			sound.Play(testSoundRandom, AudioOption.SFX | AudioOption.LIMIT);
		}
		
		if(GUI.Button(new Rect(10, 250, 350, 50), string.Format("Play with limit max, {0}/{1}\nAudioOption.LIMIT | AudioOption.PRIORITY", sound.limitCount, sound.limitMax)))
		{
			sound.Play(testSoundRandom, AudioOption.SFX | AudioOption.LIMIT | AudioOption.PRIORITY);
		}
		
		if(GUI.Button(new Rect(10, 310, 350, 50), "Play and follow to transform\nAudioOption.FOLLOW"))
		{
			sound.Play(testSoundRandom, GameObject.Find("Cube").transform, AudioOption.SFX | AudioOption.FOLLOW);
		}

		if(GUI.Button(new Rect(10, 370, 350, 50), "Simple Replay\nAudioOption.REPLAY"))
		{
			// The first press creates and keeps the track; later presses replay that same track.
			if(_track == null)
			{
				_track = sound.Play(testSoundRandom, AudioOption.SFX | AudioOption.REPLAY);
			}
			else
			{
				_track.Play();
			}
		}
		
		if(GUI.Button(new Rect(10, 430, 350, 50), "Use Track (see code)"))
		{
			Track track = sound.CreateTrack();
			track.option |= AudioOption.SFX;
			track.clip = testSoundRandom;
			track.Play();
		}
		
		if(GUI.Button(new Rect(10, 490, 350, 50), "Use TrackStream (Play queue), count: " + _nPlayStream))
		{
			// The queue holds _nPlayStream random clips, between 2 and 10, which the system's
			// Update plays in turn.
			TrackStream stream = sound.CreateTrackStream();
			stream.globalOption |= AudioOption.SFX;
			stream.option = AudioStreamOption.NONE;
			for(int i = 0; i < _nPlayStream; ++i)
			{
				stream.Add(testSoundRandom);
			}
			stream.Play();
		}

		if(GUI.Button(new Rect(370, 490, 50, 50), "<"))
		{
			// The arrow buttons step the queue length and clamp it to the range 2 to 10.
			_nPlayStream = Mathf.Clamp(_nPlayStream -= 1, 2, 10);
		}
		
		if(GUI.Button(new Rect(430, 490, 50, 50), ">"))
		{
			_nPlayStream = Mathf.Clamp(_nPlayStream += 1, 2, 10);
		}

		//--------VOLUME SETTING SOUND-----------
		GUI.Label(new Rect(10, 550, 100, 20), "Global volume");
		// The scrollbar value is written back every frame through the volume setter, which only
		// acts when the value has changed.
		sound[AudioOption.GLOBAL].volume = GUI.HorizontalScrollbar(new Rect(120, 550, 240, 20), sound[AudioOption.GLOBAL].volume, 0.0f, 0f, 1.0f);
		GUI.Label(new Rect(10, 580, 100, 20), "Sfx volume");
		sound[AudioOption.SFX].volume = GUI.HorizontalScrollbar(new Rect(120, 580, 240, 20), sound[AudioOption.SFX].volume, 0.0f, 0f, 1.0f);
	}
	
	public AudioStreamSystem sound
	{
		get
		{
			// The component is looked up once and cached, so it must sit on this GameObject.
			if(_sound == null)
			{
				_sound = GetComponent<AudioStreamSystem>();
			}

			return _sound;
		}
	}

	public AudioClip testSoundRandom
	{
		get
		{
			// Each read picks one of the two clips with roughly even odds.
			return UnityEngine.Random.value > 0.5f ?  testSound1 : testSound2;
		}
	}
}
