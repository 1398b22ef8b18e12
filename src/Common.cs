/*
 * Holds the audio plumbing shared by the sound classes. AudioGroupDetail stores one group's volume
 * and active flag and, when either changes, pushes the new effective value to the owning
 * AudioSystem's tracks. AudioStreamSystem keeps a list of playing TrackStreams and advances each
 * one to its next clip when its current track stops. ClassExtension adds flag tests for the audio
 * enums, along with touch and vector helpers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

#region Audio
[Serializable]
public class AudioGroupDetail
{
	[SerializeField] private AudioOption _audioOption;
	/// <summary>
	/// A null system marks a read-only combined setting, as built by the * operator; both setters
	/// throw on it.
	/// </summary>
	[SerializeField] private AudioSystem _audioSystem;
	[SerializeField] private float _volume = 1f;
	[SerializeField] private bool _active = true;

	public AudioGroupDetail(AudioSystem audioSystem, AudioOption audioOption, float volume, bool active)
	{
		_audioSystem = audioSystem;
		_volume = volume;
		_active = active;
		_audioOption = audioOption;
	}

	public float volume
	{
		get
		{
			return _volume;
		}
		
		set
		{
			if(_audioSystem == null)
				throw new Exception ("AudioGroupDetail is locked for modificate");
			
			// The change test runs before clamping, so assigning the value already stored does no
			// work.
			if(_volume != value)
			{
				_volume = Mathf.Clamp01(value);
				
				if(_audioOption != AudioOption.NONE)
				{
					// A change to the global setting refreshes every track from its own combined
					// setting; a group change strips the GLOBAL bit and updates only the tracks
					// tagged with that group.
					if(_audioOption == AudioOption.GLOBAL)
					{
						_audioSystem.GetTracks().ForEach(delegate(Track x){
							x.volume = _audioSystem.GetGlobal(x.option).volume;
						});
					}
					else
					{
						AudioOption audioOpt = _audioOption & ~AudioOption.GLOBAL;
						AudioGroupDetail settingApply = _audioSystem.GetGlobal(audioOpt);
						_audioSystem.GetTracks().ForEach(delegate(Track x){
							if(x.option.Is(audioOpt))
							{
								x.volume = settingApply.volume;
							}
						});
					}
				}
			}
		}
	}
	
	public bool active
	{
		get
		{
			return _active;
		}
		
		set
		{
			if(_audioSystem == null)
				throw new Exception ("AudioGroupDetail is locked for modificate");
			
			if(_active != value)
			{
				_active = value;
				
				if(_audioOption != AudioOption.NONE)
				{
					if(_audioOption == AudioOption.GLOBAL)
					{
						_audioSystem.GetTracks().ForEach(delegate(Track x){
							_SetActive(x,  _audioSystem.GetGlobal(x.option).active);
						});
					}
					else
					{
						AudioOption audioOpt = _audioOption & ~AudioOption.GLOBAL;
						AudioGroupDetail settingApply = _audioSystem.GetGlobal(audioOpt);
						_audioSystem.GetTracks().ForEach(delegate(Track x){
							if(x.option.Is(audioOpt))
							{
								_SetActive(x, settingApply.active);
							}
						});
					}
				}
			}
		}
	}

	public AudioOption option
	{
		get
		{
			return _audioOption;
		}
	}

	private void _SetActive(Track x, bool val)
	{
		// Enabling resumes only paused tracks; disabling pauses tracks marked PREVENT_STOP and
		// stops the rest.
		if(val)
		{
			if(x.isPause)
				x.Play();
		}
		else if(x.isPlay)
		{
			if(x.option.Is(AudioOption.PREVENT_STOP))
				x.Pause();
			else x.Stop();
		}
	}

	public static AudioGroupDetail operator * (AudioGroupDetail c1, AudioGroupDetail c2)
	{  
		// Combining ORs the options, multiplies the volumes and ANDs the active flags, so 0.5 and
		// 0.6 give 0.3; the null system leaves the result read-only.
		return new AudioGroupDetail(null, c1._audioOption | c2._audioOption, c1.volume * c2.volume, c1.active && c2.active);
	}
}
#endregion

#region AudioSystem
public class AudioStreamSystem : AudioSystem
{
	private List<TrackStream> _streamTracks = new List<TrackStream>();

	public TrackStream CreateTrackStream()
	{
		return new TrackStream(this);
	}

	public void Play(TrackStream stream)
	{
		if(stream.selectTrack != null)
		{
			// Registration goes through _AddOrGetList, so playing the same stream twice keeps a
			// single list entry.
			stream = _AddOrGetList(stream);
			Play(stream.selectTrack);
		}
	}

	public void Stop(TrackStream stream)
	{
		// Stop and Pause remove the stream from the list first, so Update no longer advances it.
		if(_streamTracks.Contains(stream))
		{
			_streamTracks.Remove(stream);
			
			if(stream.selectTrack != null)
				stream.selectTrack.Stop();
		}
	}

	public void Pause(TrackStream stream)
	{
		if(_streamTracks.Contains(stream))
		{
			_streamTracks.Remove(stream);
			
			if(stream.selectTrack != null)
				stream.selectTrack.Pause();
		}
	}

	public override void StopAll ()
	{
		base.StopAll ();
		_streamTracks = new List<TrackStream>();
	}

	protected override void Update()
	{
		base.Update();
		for(int i = 0; i < _streamTracks.Count; ++i)
		{
			TrackStream tr = _streamTracks[i];
			if(tr.isStop)
			{
				// A stopped stream with no next clip leaves the list, and the index steps back so
				// the following entry is not skipped; Next is still called on it.
				if(!tr.isNext)
				{
					_streamTracks.RemoveAt(i--);
				}

				tr.Next();
			}
		}
	}

	protected TrackStream _AddOrGetList(TrackStream track)
	{
		TrackStream findStreamTrack = _GetExistsStreamTrack(track);
		if(findStreamTrack != null) return findStreamTrack;

		_streamTracks.Add(track);
		return track;
	}

	protected TrackStream _GetExistsStreamTrack(TrackStream track)
	{
		if(track == null) return null;
		
		return _streamTracks.SingleOrDefault(x => x == track);
	}
}
#endregion

public static class ClassExtension
{
	public static bool Is(this AudioStreamOption @this, AudioStreamOption audioOption)
	{
		// True when every bit of the argument is set: SFX|LIMIT is SFX, but it is not SFX|FOLLOW.
		return (@this & audioOption) == audioOption;
	}

	public static bool Is(this AudioOption @this, AudioOption audioOption)
	{
		return (@this & audioOption) == audioOption;
	}

	public static bool IsSingle(this AudioOption @this)
	{
		// Only values equal to a declared member pass, so an undeclared combination of flags does
		// not count as single.
		return Enum.IsDefined(typeof(AudioOption), @this);
	}

	public static Vector3 PositionWorld(this Touch @this)
	{
		return Camera.mainCamera.ScreenToWorldPoint(@this.position);
	}
	
	public static Vector3 DeltaPositionWorld(this Touch @this)
	{
		return (Vector3)(Camera.mainCamera.cameraToWorldMatrix * @this.deltaPosition);
	}
	
	public static Vector3 DeltaDpiPosition(this Touch @this)
	{
		// A dpi of zero means unknown, so the raw pixel delta is returned.
		return (Vector3)(Screen.dpi == 0 ? @this.deltaPosition : @this.deltaPosition / Screen.dpi);
	}

	public static Vector3 ZeroZ(this Vector3 @this)
	{
		return new Vector3(@this.x, @this.y, 0);
	}
}
