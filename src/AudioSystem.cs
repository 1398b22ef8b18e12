/*
 * Plays AudioClips through tracks. Each track is bound to an AudioSource that is either taken from
 * a pool of reusable GameObjects or created and destroyed for each use. Play registers a track in
 * the shared track list and gives it a source. It sets the volume from the group settings combined
 * with the GLOBAL settings, then lets the option flags decide whether to play, stop, pause or
 * ignore it. While the app isn't paused, Update runs every frame: it drops stopped tracks,
 * releases their sources, and moves or stops tracks that follow a Transform. The low 16 bits of an
 * AudioOption select the sound group and the higher bits carry behaviour flags.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;


public class AudioSystem : MonoBehaviour
{
	/// <summary>
	/// When true, sources stay in _pool and are deactivated for reuse; when false, each source
	/// GameObject is destroyed once its track is released.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	bool _isSpawnMode = true;
	/// <summary>
	/// Settings per sound group. _GetGroupDetail creates an entry the first time a group is asked
	/// for, with volume 1 and active set to true.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	List<AudioGroupDetail> _groupDetail = new List<AudioGroupDetail>();

	/// <summary>
	/// Largest number of LIMIT tracks that may hold a slot in _limitTracks at once. A LIMIT track
	/// that starts while the list is full is stopped, unless PRIORITY lets it displace another
	/// track.
	/// </summary>
	[SerializeField]
	public int limitMax;
	/// <summary>
	/// Prefab instantiated for each new source instead of a bare GameObject. When it is set,
	/// sources get an OnSpawn message when created and an OnDespawn message when returned to the
	/// pool.
	/// </summary>
	[SerializeField]
	public GameObject customSoundObject;

	/// <summary>
	/// Cleared while the application is paused, so Update skips all track upkeep.
	/// </summary>
	bool _isAppActive = true;
	/// <summary>
	/// Every track registered by Play. Update removes a track once it is neither playing nor
	/// paused.
	/// </summary>
	List<Track> _tracks = new List<Track>();
	/// <summary>
	/// GameObjects owned in spawn mode; an inactive entry is free for reuse.
	/// </summary>
	List<GameObject> _pool = new List<GameObject>();
	/// <summary>
	/// _transform is this object's Transform and the default follow target; _transformContainer
	/// below is the "Sounds" child that parents every created source.
	/// </summary>
	protected Transform _transform;
	protected Transform _transformContainer;

	/// <summary>
	/// Result of _ApplyOption, which Play turns into _Play, Stop, Pause or nothing.
	/// </summary>
	protected enum StartVariant
	{
		PLAY,
		STOP,
		PAUSE,
		IGNORE
	};

	/// <summary>
	/// Tracks currently holding a LIMIT slot; Stop frees a slot by removing the track from this
	/// list.
	/// </summary>
	List<Track> _limitTracks = new List<Track>();

	/** Create a new track and free control it.
	 * @return Return new track.
	 */	
	public Track CreateTrack()
	{
		// Returns an unregistered track with no source or clip; it joins the system only when it
		// is passed to Play.
		return _NewTrack(null, AudioOption.NONE, null, null);
	}
	
	/** Play the sound clip.
	 * @param clip Sound clip.
	 * @return Return new track.
	 */	
	public Track Play(AudioClip clip)
	{
		return Play(clip, _transform, AudioOption.NONE);
	}
	
	/** Play the sound clip.
	 * @param clip Sound clip.
	 * @param option Presets.
	 * @return Return new track.
	 */	
	public Track Play(AudioClip clip, AudioOption option)
	{
		return Play(clip, _transform, option);
	}
	
	/** Play the sound clip.
	 * @param clip Sound clip.
	 * @param target <see cref="Track.followTarget"/>
	 * @param option Presets.
	 * @return Return new track.
	 */	
	public Track Play(AudioClip clip, Transform target, AudioOption option)
	{
		// With IGNORE_NULL the track is returned unplayed and unregistered, even when a clip is
		// given.
		if(option.Is(AudioOption.IGNORE_NULL))
			return _NewTrack(null, option, target, null);
		if(clip == null) throw new ArgumentException("The clip is null");
		
		return Play(_NewTrack(null, option, target, clip));
	}
	
	/** Play the track;
	 * @param track
	 * @param option Presets.
	 * @return Return track.
	 */	
	public Track Play(Track track, AudioOption option)
	{
		// Track's option setter throws if more than one group is set and updates looping on an
		// attached source.
		track.option = option;
		return Play(track);
	}
	
	/** Play the track;
	 * @param track
	 * @return Return track.
	 */	
	public Track Play(Track track)
	{
		// The group part of the option, its low 16 bits, must pass IsSingle; otherwise the call
		// throws.
		if(!_GetGroupsOnly(track.option).IsSingle())
			throw new ArgumentException("AudioOption must be only one group sound: " + track.option);
		
		// A track that is already registered is reused rather than added twice. Registration
		// happens before _ApplyOption, so the ONLY_ONE lookup also sees this track.
		track = _AddOrGetList(track);
		// Effective settings: the track's group detail combined with the GLOBAL detail.
		AudioGroupDetail gSetting = _GetGlobal(track.option);
		// A source is attached only when the track has none, which is the case on first play and
		// after StopAll or Update released it.
		if(track.audioSource == null)
		{
			track.audioSource = _GetOrNewAudioSource(this.isSpawnMode);
			// Goes through Track's setters, which also copy the clip and the loop flag onto the
			// new AudioSource.
			_SetTrackOption(track, track.option, track.clip, gSetting.volume);
			// Leaves the source stopped, so _ApplyOption sees the track as stopped when it checks
			// REPLAY and LIMIT.
			track.audioSource.Stop();
		}
		
		switch(_ApplyOption(track, gSetting))
		{
			case StartVariant.PLAY:
			{
				_Play(track);
				break;
			}
			case StartVariant.STOP:
			{
				Stop(track);
				break;
			}
			case StartVariant.PAUSE:
			{
				Pause(track);
				break;
			}
			case StartVariant.IGNORE:
			{
				break;
			}
		}
		return track;
	}

	/** Stop.
	 * @param track Target track.
	 */	
	public void Stop(Track track)
	{
		// Frees the track's LIMIT slot, if it held one.
		if(_limitTracks.Contains(track)) _limitTracks.Remove(track);
		if(track.audioSource != null)
			track.audioSource.Stop();
		// With isPause cleared and the source silent, isStop becomes true, so the next Update
		// removes the track and releases its source.
		track.isPause = false;
	}

	/** Pause.
	 * @param track Target track.
	 */	
	public void Pause(Track track)
	{
		if(track.audioSource != null)
			track.audioSource.Pause();
		// A paused track reports isStop as false, so Update keeps both the track and its source.
		track.isPause = true;
	}
	
	/** Check playing.
	 * @param track Target track.
	 * @return Return true if the track is playing.
	 */
	public bool IsPlay(Track track)
	{
		// Only registered tracks can count as playing.
		Track t = _GetExistsTrack(track);
		if(t != null)
			return t.isPlay;
		return false;
	}

	/** Get default AudioGroupDetail type local.
	 * @param option Target identifier
	 */
	public AudioGroupDetail this[AudioOption option]
	{
		get { return GetLocal(option); }
	}

	/** Get traces of all sound.
	 * @return Return traces.
	 */
	public List<Track> GetTracks()
	{
		// Returns the live list itself, so callers see the removals Update makes.
		return _tracks;
	}

	/** Get default AudioGroupDetail type local.
	 * @param auidoOption Target identifier.
	 * @return Return AudioGroupDetail.
	 */	
	public AudioGroupDetail GetLocal(AudioOption auidoOption)
	{
		// Unlike GetGlobal, the whole option must be a single group with no flag bits at or above
		// 0x10000.
		if(!_IsSingleGroupOnly(auidoOption))
			throw new ArgumentException("AudioOption must be only one group sound: " + auidoOption);
		return _GetGroupDetail(auidoOption);
	}

	/** Get default AudioGroupDetail type global.
	 * @param auidoOption Target identifier.
	 * @return Return AudioGroupDetail.
	 */	
	public AudioGroupDetail GetGlobal(AudioOption auidoOption)
	{
		// Flag bits are masked away first, so a group combined with behaviour flags is accepted.
		AudioOption audioOption = _GetGroupsOnly(auidoOption);
		if(!audioOption.IsSingle())
			throw new ArgumentException("AudioOption must be only one group sound: " + auidoOption);
		
		return _GetGlobal(audioOption);
	}

	/** Stop all sound.
	 */	
	public virtual void StopAll()
	{
		// Releases every source but keeps the tracks in _tracks; a later Play on one of them
		// attaches a new source.
		for(int i=0;i<_tracks.Count;i++)
		{
			Stop(_tracks[i]);
			if(_tracks[i].audioSource != null)
				_FreeOrDestroyAudioSource(_tracks[i].audioSource, isSpawnMode);
			_tracks[i].audioSource = null;
		}
	}
	
	/** Limit count
	 */	
	public int limitCount
	{
		get {
			return _limitTracks.Count;
		}
	}

	/** Pool count
	 */	
	public int poolCapacity
	{
		get {
			return _pool.Count;
		}
	}

	/** Set/Get spawn mode to system. Changing the mode drops destroyed objects from the pool.
	 */	
	public bool isSpawnMode
	{
		get {return _isSpawnMode;}
		set {
			if(_isSpawnMode != value)
			{
				// Destroyed GameObjects compare equal to null in Unity. A source taken from the
				// pool in spawn mode but released after spawn mode was switched off is destroyed,
				// and this filter drops such entries.
				_pool = _pool.FindAll(x=> x != null);
				
				_isSpawnMode = value;
			}
		}
	}

	/// <summary>
	/// GLOBAL on its own returns its own detail. Any other option has its flag bits masked off, and
	/// its group detail is combined with the GLOBAL detail through AudioGroupDetail's * operator.
	/// </summary>
	protected AudioGroupDetail


	_GetGlobal(AudioOption auidoOption)
	{
		if(auidoOption == AudioOption.GLOBAL) return _GetGroupDetail(AudioOption.GLOBAL);
		return _GetGroupDetail(_GetGroupsOnly(auidoOption))
			* _GetGroupDetail(AudioOption.GLOBAL);
	}

	protected void _Play(Track track)
	{
		track.audioSource.Play();
		track.isPause = false;
	}

	/// <summary>
	/// Checks run in order: inactive group, already playing without REPLAY, LIMIT slot, then
	/// ONLY_ONE. The first check that blocks decides the result.
	/// </summary>
	protected StartVariant _ApplyOption(Track track, AudioGroupDetail setting)
	{
		// An inactive group pauses PREVENT_STOP tracks so they can resume later, and stops all
		// others.
		if(!setting.active)
			return track.option.Is(AudioOption.PREVENT_STOP) ? StartVariant.PAUSE : StartVariant.STOP;
		if(!track.option.Is(AudioOption.REPLAY) && track.isPlay)
			return StartVariant.IGNORE;
		
		// Only a stopped track claims a slot, so replaying a LIMIT track that is playing or paused
		// doesn't take a second slot.
		if(track.isStop && track.option.Is(AudioOption.LIMIT))
		{
			if(_limitTracks.Count < limitMax)
			{
				_limitTracks.Add(track);
			}
			else if(track.option.Is(AudioOption.PRIORITY))
			{
				// Candidates are playing LIMIT tracks without PRIORITY, in _tracks order. Stopping
				// the first one frees its slot through Stop. For example, with limitMax 2 and both
				// slots held by PRIORITY tracks, a new PRIORITY track is stopped.
				Track[] ts = _GetExistsPlayTracks(AudioOption.LIMIT, AudioOption.PRIORITY);
				if(ts.Length > 0)
				{
					ts[0].Stop();
					_limitTracks.Add(track);
				}
				else
				{
					return StartVariant.STOP;
				}
			}
			else
			{
				return StartVariant.STOP;
			}
		}
		
		if(track.option.Is(AudioOption.ONLY_ONE))
		{
			// Finds the ONLY_ONE tracks on the same follow target. The result includes this track,
			// so more than one match means another track exists. A null target finds none and
			// never blocks.
			Track[] ts = _GetExistsTracks(track.followTarget, AudioOption.ONLY_ONE);
			if(ts.Length > 1)
			{
				// OVERRIDE stops every match, this track included, then returns PLAY so that this
				// track starts again.
				if(track.option.Is(AudioOption.OVERRIDE))
				{
					foreach (var t in ts)
						Stop(t);
				}
				else
				{
					return StartVariant.STOP;
				}
			}
		}
		return StartVariant.PLAY;
	}

	/// <summary>
	/// Volume comes from the combined group and global setting.
	/// </summary>
	protected void _SetTrackOption(Track track, AudioOption option)
	{
		_SetTrackOption(track, option, track.clip, _GetGlobal(option).volume);
	}

	protected void _SetTrackOption(Track track, AudioOption option, AudioClip clip, float volume)
	{
		track.option = option;
		track.clip = clip;
		track.volume = volume;
	}

	protected Track _AddOrGetList(Track track)
	{
		Track exT = _GetExistsTrack(track);
		if(exT != null)
			return exT;

		_tracks.Add(track);
		return track;
	}

	/** Get exists track.
	 * @param <paramref name="track"/> Necessary comparing track.
	 * @return Return exists track.
	 */	
	protected Track _GetExistsTrack(Track track)
	{
		if(track == null) return null;
		// SingleOrDefault compares references and throws if a track appears twice, which
		// _AddOrGetList avoids.
		return _tracks.SingleOrDefault(x=>x == track);
	}

	/** Get tracks following a transform.
	 * @param <paramref name="tr"/> It'll find tracks included it.
	 * @param <paramref name="audioOption"/> Option.
	 * @return Array track matched <paramref name="tr"/>.
	 */	
	protected Track[] _GetExistsTracks(Transform tr, AudioOption audioOption)
	{
		if(tr == null)
			return new Track[0];
		
		return _tracks.FindAll(x=>x.followTarget == tr && x.option.Is(audioOption)).ToArray();
	}
	
	/// <summary>
	/// Playing tracks that carry audioOption but not withoutAudioOption, in _tracks order.
	/// </summary>
	protected Track[] _GetExistsPlayTracks(AudioOption audioOption, AudioOption withoutAudioOption)
	{
		return _tracks.FindAll(x=>x.isPlay && x.option.Is(audioOption)
			&& !x.option.Is(withoutAudioOption)).ToArray();
	}

	/// <summary>
	/// Creates the "Sounds" container that _NewAudioSource uses as the parent of each new source,
	/// so it must run before the first Play.
	/// </summary>
	protected void Awake ()
	{
		_transform = GetComponent<Transform>();
		GameObject go = new GameObject("Sounds");
		_transformContainer = go.transform;
		_transformContainer.parent = _transform;
	}

	protected virtual void Update ()
	{
		// While the app is paused, no track is removed or moved.
		if(!_isAppActive) return;

		for(int i=0; i<_tracks.Count; i++)
		{
			Track track = _tracks[i];
			// IsDestroyAndUpdate raises the track's complete event and returns true once the track
			// has stopped.
			if(track.IsDestroyAndUpdate())
			{
				if(track.audioSource != null)
					_FreeOrDestroyAudioSource(track.audioSource, isSpawnMode);
				// The i-- keeps the loop on the element that shifts into this slot.
				_tracks.RemoveAt(i--);
				track.audioSource = null;
				// With the source already cleared, Stop here only frees a LIMIT slot and resets
				// isPause.
				Stop(track);
			}
			else
			{
				_UpdateTrack(_tracks[i]);
			}
		}
		
		_RedrawInspectorGUI();
	}

	protected virtual void OnApplicationPause(bool pause)
	{
		this._isAppActive = (pause == false);
	}

	void _UpdateTrack(Track track)
	{
		// While the target exists and is active, FOLLOW tracks copy its position onto their source
		// each frame; otherwise FOLLOW_STOP tracks stop.
		if(track.followTarget != null && track.followTarget.gameObject.activeSelf)
		{
			if(track.option.Is(AudioOption.FOLLOW))
			track.transform.position = track.followTarget.position;
		}
		else
		{
			if(track.option.Is(AudioOption.FOLLOW_STOP))
				track.Stop();
		}
	}

	protected Track _NewTrack(AudioSource audioSource, AudioOption option, Transform target, AudioClip clip)
	{
		return new Track(this, audioSource, option, target, clip);
	}

	private void _FreeOrDestroyAudioSource(AudioSource audioSource, bool isSpawn)
	{
		// In spawn mode the object is only deactivated, which marks it as free in _pool.
		if(isSpawn)
		{
			GameObject go = audioSource.gameObject;
			go.SetActive(false);
			if(customSoundObject != null)
				go.SendMessage("OnDespawn", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Destroy(audioSource.gameObject);
		}
	}

	private AudioSource _GetOrNewAudioSource(bool isSpawn)
	{
		if(isSpawn)
		{
			// Reuses the first inactive pooled object. A new one joins the pool only when none is
			// free, so the pool grows to the peak number of sources in use at once.
			GameObject go =_pool.Find(x=>!x.activeSelf);
			if(go == null)
			{
				go = _NewAudioSource().gameObject;
				_pool.Add(go);
			}
			go.SetActive(true);
			return go.GetComponent<AudioSource>();
		}
		else
		{
			return _NewAudioSource();
		}
	}
	
	private AudioSource _NewAudioSource()
	{
		if(customSoundObject == null)
		{
			GameObject go = new GameObject("SoundObject");
			go.transform.parent = _transformContainer;
			return go.AddComponent<AudioSource>();
		}
		else
		{
			// The prefab is expected to carry an AudioSource, since GetComponent returns null when
			// it doesn't.
			GameObject go = Instantiate(customSoundObject) as GameObject;
			go.transform.parent = _transformContainer;
			go.SendMessage("OnSpawn", SendMessageOptions.DontRequireReceiver);
			return go.GetComponent<AudioSource>();
		}
	}

	private AudioGroupDetail _GetGroupDetail(AudioOption audioOption)
	{
		// Looks up the exact option value, so a group combined with flags gets its own entry.
		// SingleOrDefault throws if two entries share an option.
		AudioGroupDetail dt = _groupDetail.SingleOrDefault(x=>x.option == audioOption);

		if(dt != null)
			return dt;

		dt = new AudioGroupDetail(this, audioOption, 1f, true);
		_groupDetail.Add(dt);

		return dt;
	}
	
	protected bool _IsGroupsOnly(AudioOption audioOption)
	{
		// For non-negative values, true when no bit at or above 0x10000 is set, meaning only group
		// bits are present.
		return (int)audioOption < 0x10000;
	}
	
	protected AudioOption _GetGroupsOnly(AudioOption audioOption)
	{
		return audioOption & (AudioOption)0xFFFF;
	}
	
	protected bool _IsSingleGroupOnly(AudioOption audioOption)
	{
		return _IsGroupsOnly(audioOption) && audioOption.IsSingle();
	}
	
	protected void _RedrawInspectorGUI()
	{
	}
}
