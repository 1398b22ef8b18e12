/*
 * Adds tracks to a stream by clip name. Each name is resolved through the AudioManager passed to
 * the constructor, and the matching clip overload of Add is then called.
 */
using UnityEngine;

public class TrackStreamAM : TrackStream
{
	public TrackStreamAM(AudioManager audioManager) : base(audioManager)
	{
	}

	public void Add(string nameClip, Transform followTarget, AudioOption option)
	{
		Add(_GetAC(nameClip), followTarget, option);
	}

	public void Add(string nameClip, AudioOption option)
	{
		Add(_GetAC(nameClip), option);
	}

	public void Add(string nameClip)
	{
		Add(_GetAC(nameClip));
	}

	protected AudioClip _GetAC(string nameClip)
	{
		return ((AudioManager)_audioSystem).GetAudioClip(nameClip);
	}
}
