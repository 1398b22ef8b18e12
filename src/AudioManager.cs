/*
 * Extends the streaming audio system with clips looked up by localized name, plus saving and
 * loading of group settings. A clip name goes through Localization.Get, the result is used as a
 * path under resourcesPath, and loaded clips are cached by that path. Save and Load write and read
 * each group's active flag and volume in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : AudioStreamSystem 
{
	public string resourcesPath;
	public string saveSettingPath = "Setting/Sound/Groups/";

	private Dictionary<string, AudioClip> _cache = new Dictionary<string, AudioClip>();

	public Track Play(string nameClip)
	{
		return Play(GetAudioClip(nameClip));
	}

	public Track Play(string nameClip, AudioOption option)
	{
		return Play(GetAudioClip(nameClip), option);
	}

	public Track Play(string nameClip, Transform target, AudioOption option)
	{
		return Play(GetAudioClip(nameClip), target, option);
	}

	public TrackStreamAM CreateTrackStreamAM()
	{
		return new TrackStreamAM(this);
	}

	public AudioClip GetAudioClip(string nameClip)
	{
		AudioClip sound = null;
		string localization = Localization.Get(nameClip);
		// If the localization result is empty, loading is skipped and the method falls through to
		// the error log, returning null.
		if(!string.IsNullOrEmpty(localization) && !_cache.TryGetValue(localization, out sound))
		{
			sound = (AudioClip)Resources.Load(resourcesPath + localization, typeof(AudioClip));
			_cache.Add(localization, sound);
		}
		if(sound == null)
		{
			Debug.LogError("[AudioManager] Don't find sound by name in localization");
		}
		return sound;
	}

	public void Save()
	{
		Save(_GetAllGroup());
	}

	public void Load()
	{
		Load(_GetAllGroup());
	}

	public void Save(AudioOption groups)
	{
		if(!_IsGroupsOnly(groups))
			throw new System.ArgumentException("[AudioManager] AudioOption must be groups sound: " + groups.ToString());

		AudioOption[] ops = _GetArrayFlag(groups);
		foreach(AudioOption op in ops)
		{
			PlayerPrefs.SetInt(_GetPath(op, "/active"), this[op].active ? 1 : 0);
			PlayerPrefs.SetFloat(_GetPath(op, "/volume"), this[op].volume);
		}
	}

	public void Load(AudioOption groups)
	{
		if(!_IsGroupsOnly(groups))
			throw new System.ArgumentException("[AudioManager] AudioOption must be groups sound: " + groups.ToString());

		AudioOption[] ops = _GetArrayFlag(groups);
		foreach(AudioOption op in ops)
		{
			// Missing keys default to active and full volume.
			this[op].active = PlayerPrefs.GetInt(_GetPath(op, "/active"), 1) == 1;
			this[op].volume = PlayerPrefs.GetFloat(_GetPath(op, "/volume"), 1.0f);
		}
	}

	private AudioOption _GetAllGroup()
	{
		return AudioOption.MUSIC | AudioOption.SFX | AudioOption.VOICE | AudioOption.GLOBAL;
	}

	private string _GetPath(AudioOption gr, string nameParam)
	{
		// For a group named MUSIC and "/volume" this gives "Setting/Sound/Groups/MUSIC/volume".
		return saveSettingPath + gr.ToString() + nameParam;
	}

	private AudioOption[] _GetArrayFlag(AudioOption audioOption)
	{
		System.Array vals = System.Enum.GetValues(typeof(AudioOption));
		var lst = new List<AudioOption>();

		foreach (object o in vals)
		{
			AudioOption ao = (AudioOption)o;
			// A value is kept when all its bits lie inside the mask, so combined enum members
			// fully covered by the mask are returned as well.
			if((ao & audioOption) == ao)
				lst.Add(ao);
		}

		return lst.ToArray();
	}
}
