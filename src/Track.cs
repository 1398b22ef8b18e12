using UnityEngine;
using System;

public class Track
{
	public event Action<Track> complete;

	AudioClip _clip;
	AudioSource _audioSource;
	AudioOption _option;
	
	Transform _transform;
	public Transform followTarget;

	bool _isPause;
	AudioSystem _audioSystem;

	/** Track contructor.
	 * @param audioSource
	 * @param option track option.
	 */	
	public Track(AudioSystem audioSystem, AudioSource audioSource, AudioOption option, Transform followTarget, AudioClip clip)
	{
		this.audioSource = audioSource;
		this.option = option;
		this.followTarget = followTarget;
		this._isPause = false;
		this._audioSystem = audioSystem;
		this.clip = clip;
	}
	
	/** Play.
	 */	
	public void Play(AudioOption option)
	{
		_audioSystem.Play(this, option);
	}
	
	/** Play.
	 */	
	public void Play()
	{
		_audioSystem.Play(this);
	}
	
	/** Pause.
	 */	
	public void Pause()
	{
		_audioSystem.Pause(this);
	}
	
	/** Stop.
	 */	
	public void Stop()
	{
		_audioSystem.Stop(this);
	}

	/** Set/Get volume.
	 * @catch NullReferenceException audioSource is null.
	 */
	public float volume
	{
		get { return audioSource.volume; }
		set { audioSource.volume = value; }
	}

	/** Set/Get option.
	 * @catch ArgumentException Valuer has two more groups.
	 */	
	public AudioOption option
	{
		get { return _option; }
		set
		{
			_option = value & ~(AudioOption)0x8000;
			if(!_GetGroupsOnly(_option).IsSingle())
				throw new ArgumentException("Track must be only one group sound: " + _option);
			if(_audioSource != null)
				audioSource.loop = value.Is(AudioOption.LOOP);
		}
	}

	/** Set/Get AudioClip
	 */
	public AudioClip clip
	{
		get { return _clip; }
		set
		{
			_clip = value;
			if(_audioSource != null)
				_audioSource.clip = clip;
		}
	}
	
	/** Set/Get AudioSource
	 */
	public AudioSource audioSource
	{
		get { return _audioSource; }
		set
		{
			_audioSource = value;
			if(_audioSource != null)
				_transform = _audioSource.transform;
		}
	}
	
	/** Get Transform
	 */
	public Transform transform
	{
		get { return _transform; }
	}
	
	/** Check pause other operations.
	 */
	public bool isPause
	{
		get { return _isPause; }
		set { _isPause = value; }
	}

	/** Check stop other operations.
	 */
	public bool isStop
	{
		get { return !(_isPause || (audioSource != null && audioSource.isPlaying)); }
	}

	/** Check play other operations.
	 */
	public bool isPlay
	{
		get { return audioSource != null && audioSource.isPlaying; }
	}

	/** Check for null in AudioClip.
	 */
	public bool isNull
	{
		get { return clip == null; }
	}
	
	public AudioSystem GetBindAudioSystem()
	{
		return _audioSystem;
	}
	
	/** Raises complete when the track has stopped.
	 * @return Returns true if the track has stopped.
	 */
	public virtual bool IsDestroyAndUpdate()
	{
		if(isStop)
		{
			if(complete != null)
				complete(this);
			return true;
		}
		else
		{
			return false;
		}
	}
	
	AudioOption _GetGroupsOnly(AudioOption audioOption)
	{
		return audioOption & (AudioOption)0xFFFF;
	}
}
