/*
 * Drives the ExampleAudio scene's audio system through its public calls and checks the tracks and
 * streams it reports. Each test starts the scene through _Sound, builds clips of exact lengths
 * with _Clip and lets time pass with _Wait, which advances the engine by whole frames at 60 per
 * second. Waits are set a little past clip ends to leave a margin. The last test works the scene's
 * buttons through Play.Do taps and reads the results off the printed screen.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The audio system, on the ExampleAudio scene's AudioStreamSystem (limit 3).</summary>
public class AudioTests
{
	static AudioStreamSystem _Sound()
	{
		// Starts the scene first so that FindObjectOfType has the scene's AudioStreamSystem to
		// return.
		Play.Start("ExampleAudio");
		return (AudioStreamSystem)UnityEngine.Object.FindObjectOfType(typeof(AudioStreamSystem));
	}

	static AudioClip _Clip(string name, float seconds)
	{
		// One channel at 1000 samples per second, so 1000 * seconds samples give exactly that
		// length: 0.5 makes 500 samples, half a second.
		return AudioClip.Create(name, (int)(1000 * seconds), 1, 1000, false);
	}

	static void _Wait(float seconds)
	{
		// Converts seconds to frames at 60 per second, truncating: 0.5 gives 30 frames.
		EngineDriver.Frames((int)(seconds * 60));
	}

	[Fact]
	public void Play_TrackLastsItsClipAndIsRemovedAfter()
	{
		AudioStreamSystem sound = _Sound();
		// A track plays as soon as Play returns; after 0.6 s, past the 0.5 s clip, it has stopped
		// and the system lists no tracks.
		Track track = sound.Play(_Clip("a", 0.5f));
		Assert.True(track.isPlay);
		_Wait(0.6f);
		Assert.False(track.isPlay);
		Assert.Empty(sound.GetTracks());
		// A null clip throws unless IGNORE_NULL is given, in which case Play returns a track that
		// is not playing; naming two groups at once also throws.
		Assert.Throws<ArgumentException>(() => sound.Play((AudioClip)null));
		Assert.False(sound.Play((AudioClip)null, AudioOption.IGNORE_NULL).isPlay);
		Assert.Throws<ArgumentException>(() => sound.Play(_Clip("a", 1), AudioOption.SFX | AudioOption.MUSIC));
	}

	[Fact]
	public void OnlyOne_KeepsTheFirstOrOverridesIt()
	{
		AudioStreamSystem sound = _Sound();
		// With ONLY_ONE the second play is refused while the first still plays, and adding
		// OVERRIDE stops the first in favour of the new one.
		Track first = sound.Play(_Clip("a", 1), AudioOption.SFX | AudioOption.ONLY_ONE);
		Track second = sound.Play(_Clip("b", 1), AudioOption.SFX | AudioOption.ONLY_ONE);
		Assert.True(first.isPlay);
		Assert.False(second.isPlay);
		Track third = sound.Play(_Clip("c", 1), AudioOption.SFX | AudioOption.ONLY_ONE | AudioOption.OVERRIDE);
		Assert.False(first.isPlay);
		Assert.True(third.isPlay);
	}

	[Fact]
	public void Limit_StopsPastTheLimitUnlessPriorityTakesAPlace()
	{
		AudioStreamSystem sound = _Sound();
		Track[] tracks = new Track[3];
		for (int i = 0; i < 3; i++)
			tracks[i] = sound.Play(_Clip("a", 1), AudioOption.SFX | AudioOption.LIMIT);
		// Three LIMIT tracks fill the limit of 3, so a fourth is not played; one with PRIORITY
		// still plays, and the test expects it to stop the first of the three.
		Assert.Equal(3, sound.limitCount);
		Assert.False(sound.Play(_Clip("b", 1), AudioOption.SFX | AudioOption.LIMIT).isPlay);
		Track priority = sound.Play(_Clip("c", 1), AudioOption.SFX | AudioOption.LIMIT | AudioOption.PRIORITY);
		Assert.True(priority.isPlay);
		Assert.False(tracks[0].isPlay);
		// After 1.1 s every 1 s clip has ended and the count is back to 0.
		_Wait(1.1f);
		Assert.Equal(0, sound.limitCount);
	}

	[Fact]
	public void Follow_MovesWithTheTargetAndFollowStopEndsWithIt()
	{
		AudioStreamSystem sound = _Sound();
		GameObject target = new GameObject("target");
		target.transform.position = new Vector3(5, 0, 0);
		// FOLLOW keeps the track at the target's position; FOLLOW_STOP ends its track once the
		// target is deactivated, while the FOLLOW track plays on.
		Track follow = sound.Play(_Clip("a", 1), target.transform, AudioOption.SFX | AudioOption.FOLLOW);
		Track stop = sound.Play(_Clip("b", 1), target.transform, AudioOption.SFX | AudioOption.FOLLOW_STOP);
		EngineDriver.Frame();
		Assert.Equal(new Vector3(5, 0, 0), follow.transform.position);
		target.SetActive(false);
		EngineDriver.Frame();
		Assert.False(stop.isPlay);
		Assert.True(follow.isPlay);
	}

	[Fact]
	public void Replay_RestartsAPlayingTrackAndLoopOutlastsTheClip()
	{
		AudioStreamSystem sound = _Sound();
		Track plain = sound.Play(_Clip("plain", 1), AudioOption.SFX);
		Track replay = sound.Play(_Clip("replay", 1), AudioOption.SFX | AudioOption.REPLAY);
		// Calling Play on a track that is already playing restarts it only with REPLAY, and only
		// then is the restart logged.
		string log = Play.Log(() => { plain.Play(); replay.Play(); });
		Assert.DoesNotContain("plays plain", log);
		Assert.Contains("plays replay", log);
		// A 0.2 s LOOP track is still playing after 0.5 s, more than twice its length.
		Track loop = sound.Play(_Clip("loop", 0.2f), AudioOption.SFX | AudioOption.LOOP);
		_Wait(0.5f);
		Assert.True(loop.isPlay);
	}

	[Fact]
	public void Groups_VolumeMultipliesWithGlobalAndInactivePausesOrStops()
	{
		AudioStreamSystem sound = _Sound();
		Track sfx = sound.Play(_Clip("a", 5), AudioOption.SFX);
		Track kept = sound.Play(_Clip("b", 5), AudioOption.MUSIC | AudioOption.PREVENT_STOP);
		// A track's volume is its group's volume times the GLOBAL volume: SFX gives 0.4 * 0.5 =
		// 0.2, and the music track gets 0.5, its own group being at 1.
		sound[AudioOption.GLOBAL].volume = 0.5f;
		sound[AudioOption.SFX].volume = 0.4f;
		Assert.Equal(0.2f, sfx.volume, 5);
		Assert.Equal(0.5f, kept.volume, 5);
		// Turning GLOBAL off stops the SFX track outright but only pauses the PREVENT_STOP one and
		// refuses new plays; turning it on again resumes the paused track.
		sound[AudioOption.GLOBAL].active = false;
		Assert.False(sfx.isPlay);
		Assert.False(sfx.isPause);
		Assert.True(kept.isPause);
		Assert.False(sound.Play(_Clip("c", 1), AudioOption.MUSIC).isPlay);
		sound[AudioOption.GLOBAL].active = true;
		Assert.True(kept.isPlay);
		// The group indexer takes a single group; two flags together throw.
		Assert.Throws<ArgumentException>(() => sound[AudioOption.SFX | AudioOption.MUSIC]);
	}

	[Fact]
	public void Streams_PlayTheirTracksInTurnAndLoop()
	{
		AudioStreamSystem sound = _Sound();
		// A stream plays its clips one after another: at 0.4 s the second of two 0.3 s clips is
		// playing, so nTrack is 1. After 0.8 s the stream has ended and raised completeStream
		// once.
		TrackStream stream = sound.CreateTrackStream();
		stream.globalOption = AudioOption.SFX;
		stream.Add(_Clip("one", 0.3f));
		stream.Add(_Clip("two", 0.3f));
		int completed = 0;
		stream.completeStream += s => completed++;
		string log = Play.Log(() => { stream.Play(); _Wait(0.4f); });
		Assert.Contains("plays one", log);
		Assert.Contains("plays two", log);
		Assert.Equal(1, stream.nTrack);
		_Wait(0.4f);
		Assert.Equal(1, completed);
		Assert.True(stream.isStop);

		TrackStream loop = sound.CreateTrackStream();
		loop.globalOption = AudioOption.SFX;
		// With LOOP the stream wraps: after 0.5 s of two 0.2 s clips it is back on the first,
		// index 0, and still playing.
		loop.option = AudioStreamOption.LOOP;
		loop.Add(_Clip("x", 0.2f));
		loop.Add(_Clip("y", 0.2f));
		loop.Play();
		_Wait(0.5f);
		Assert.Equal(0, loop.nTrack);
		Assert.True(loop.isPlay);
		// The second StopAll runs on streams that are already stopped and must not throw; LIMIT
		// tracks played afterwards must still free their places, leaving limitCount 0 and no
		// tracks once they end.
		sound.StopAll();
		sound.StopAll();
		Assert.True(loop.isStop);
		sound.Play(_Clip("a", 1), AudioOption.SFX | AudioOption.LIMIT);
		sound.Play(_Clip("b", 1), AudioOption.SFX | AudioOption.LIMIT);
		_Wait(2);
		Assert.Equal(0, sound.limitCount);
		Assert.Empty(sound.GetTracks());
	}

	[Fact]
	public void Pause_TheAppHoldsTheTracksUntilItResumes()
	{
		AudioStreamSystem sound = _Sound();
		sound.Play(_Clip("a", 0.1f));
		// While the app is paused, 0.3 s passes but the 0.1 s track stays listed; one frame after
		// resuming it is gone.
		EngineDriver.Pause(true);
		_Wait(0.3f);
		Assert.Single(sound.GetTracks());
		EngineDriver.Pause(false);
		EngineDriver.Frame();
		Assert.Empty(sound.GetTracks());
	}

	[Fact]
	public void AudioManager_PlaysByLocalizedNameAndSavesGroups()
	{
		_Sound();
		AudioManager manager = new GameObject("manager").AddComponent<AudioManager>();
		manager.resourcesPath = "Sounds/";
		// The clip is registered at the manager's resourcesPath plus click; with French active
		// from TestLocalization, playing the key sound_click must reach that clip.
		EngineDriver.RegisterResource("Sounds/click", _Clip("click", 1));
		Localization.UnloadAll();
		Localization.LoadAll("TestLocalization");
		Localization.SetActiveLanguage("French");
		string log = Play.Log(() => manager.Play("sound_click"));
		Assert.Contains("plays click", log);

		manager[AudioOption.MUSIC].volume = 0.25f;
		manager[AudioOption.SFX].active = false;
		// Save stores the groups' volume and active flags, and Load puts them back over the
		// changes made in between; a combined option set cannot be saved and throws.
		manager.Save();
		manager[AudioOption.MUSIC].volume = 1f;
		manager[AudioOption.SFX].active = true;
		manager.Load();
		Assert.Equal(0.25f, manager[AudioOption.MUSIC].volume);
		Assert.False(manager[AudioOption.SFX].active);
		Assert.Throws<ArgumentException>(() => manager.Save(AudioOption.SFX | AudioOption.LOOP));
		// Unloads the languages again so later tests do not start with French active.
		Localization.UnloadAll();
	}

	[Fact]
	public void ExampleAudio_ButtonsPlayShowTheLimitAndQueueAndMoveTheSliders()
	{
		_Sound();
		// One tap at 20,30 plays a sound and four taps at 20,190 play with LIMIT, of which three
		// fit the limit of 3, so the log holds 4 plays and the button shows 3/3.
		string log = Play.Log(() => Play.Do("tap 20 30", "tap 20 190", "tap 20 190", "tap 20 190", "tap 20 190", "wait 0.1"));
		Assert.Equal(4, Regex.Matches(log, @"plays sound[12]").Count);
		Assert.Contains("[Button Play with limit max, 3/3 / AudioOption.LIMIT] at 10,190 size 350x50", Play.Screen());
		// The taps at 440,500 and 380,500 must change the shown count to 4 and then to 3; the
		// later taps at 180,555 and 300,585 set the two scrollbars to 0.25 and 0.75.
		Play.Do("tap 440 500", "tap 440 500", "wait 0.1");
		Assert.Contains("count: 4", Play.Screen());
		Play.Do("tap 380 500", "wait 0.1");
		Assert.Contains("count: 3", Play.Screen());
		Play.Do("tap 180 555", "tap 300 585", "wait 0.1");
		Assert.Contains("[Scrollbar 0.25] at 120,550", Play.Screen());
		Assert.Contains("[Scrollbar 0.75] at 120,580", Play.Screen());
		Transform cube = GameObject.Find("Cube").transform;
		float x = cube.position.x;
		// Resizing the screen to 768x512 must move the cube and give it scale 2.
		Play.Do("size 768 512", "wait 0.5");
		Assert.NotEqual(x, cube.position.x);
		Assert.Equal(2f, cube.localScale.x);
		// The tap at 20,495 reloads the scene, which is logged and leaves a new Cube transform.
		log = Play.Log(() => Play.Do("tap 20 495"));
		Assert.Contains("Scene ExampleAudio", log);
		Assert.NotSame(cube, GameObject.Find("Cube").transform);
	}
}
