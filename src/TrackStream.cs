/*
 * Keeps an ordered list of tracks played one after another through an AudioStreamSystem, with
 * nTrack as the current index. Play, Stop and Pause hand the whole stream to that system. Next
 * advances the index, wrapping to 0 when the LOOP stream option is set. It then starts the new
 * current track and raises the completion events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TrackStream
{
	public event Action<TrackStream> completeTrack;
	public event Action<TrackStream> completeStream;

	protected AudioStreamSystem _audioSystem;
	int _nTrack;
	/// <summary>
	/// OR-ed into the option of each track that the clip overloads of Add create.
	/// </summary>
	AudioOption _globalOption;
	AudioStreamOption _option;
	List<Track> _tracks = new List<Track>();

	public TrackStream(AudioStreamSystem audioSystem)
	{
		_audioSystem = audioSystem;
	}

	/** Play.
	 */	
	public void Play()
	{
		_audioSystem.Play(this);
	}

	/** Stop.
	 */	
	public void Stop()
	{
		_audioSystem.Stop(this);
	}

	/** Pause.
	 */	
	public void Pause()
	{
		_audioSystem.Pause(this);
	}

	public void Add(AudioClip clip, Transform followTarget, AudioOption option)
	{
		Add(new Track(_audioSystem, null, option | _globalOption, followTarget, clip));
	}

	public void Add(AudioClip clip, AudioOption option)
	{
		Add(clip, _audioSystem.transform, option);
	}

	public void Add(AudioClip clip)
	{
		Add(clip, _audioSystem.transform, AudioOption.NONE);
	}

	public void Add(Track track)
	{
		_tracks.Add(track);
	}

	public void Remove(int index)
	{
		_tracks.RemoveAt(index);
	}

	public int Count
	{
		get { return _tracks.Count; }
	}

	public Track Get(int index)
	{
		return this[index];
	}

	public Track this[int index]
	{
		get { return _tracks[index]; }
	}

	public bool IsRange(int index)
	{
		return index >= 0 && index < _tracks.Count;
	}

	public bool isPlay
	{
		get { return IsRange(nTrack) && this[nTrack].isPlay; }
	}

	public bool isPause
	{
		get { return IsRange(nTrack) && this[nTrack].isPause; }
	}

	public bool isStop
	{
		// An index out of range counts as stopped.
		get { return !IsRange(nTrack) || this[nTrack].isStop; }
	}

	public bool isNext
	{
		// With LOOP there is always a next track. Without LOOP, at index 2 of 3 tracks, isNext is
		// false.
		get { return _option.Is(AudioStreamOption.LOOP) || IsRange(nTrack + 1); }
	}

	public AudioStreamOption option
	{
		get { return _option; }
		set { _option = value; }
	}

	public AudioOption globalOption
	{
		get { return _globalOption; }
		set { _globalOption = value; }
	}

	/** Set/Get index of the selected track. A playing track hands playback over to the new one.
	 */
	public int nTrack
	{
		get { return _nTrack; }
		set
		{
			if(_nTrack != value)
			{
				if(IsRange(_nTrack))
				{
					// The new track starts before the old one stops, and only when the old one was
					// playing and the new index is valid.
					if(this[_nTrack].isPlay && IsRange(value))
						this[value].Play();
					this[_nTrack].Stop();
				}
				_nTrack = value;
			}
		}
	}

	public Track selectTrack
	{
		get
		{
			if(IsRange(nTrack))
				return this[nTrack];
			return null;
		}
	}

	public void Next()
	{
		// Going through the property hands playback over when the current track was playing. For
		// example, with 3 tracks and LOOP, index 2 becomes 3 and then 0.
		nTrack++;
		if(_option.Is(AudioStreamOption.LOOP) && !IsRange(nTrack))
			nTrack = 0;

		if(IsRange(nTrack))
			this[nTrack].Play();

		if(completeTrack != null)
			completeTrack(this);

		// completeStream fires only when the index has run past the end, which LOOP prevents for a
		// non-empty list.
		if(completeStream != null && nTrack >= Count)
			completeStream(this);
	}

	public AudioStreamSystem GetBindAudioStreamSystem()
	{
		return _audioSystem;
	}
}
