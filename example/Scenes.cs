// The start's scenes: the Unity scene files are not part of the project, so the objects of each
// scene ("Config", "Main", "ExampleAudio") are made here, with the values the scenes would hold.
using UnityEngine;

public static class Scenes
{
	public static void Register()
	{
		EngineDriver.RegisterScene("Config", 0, () => new GameObject("Config", typeof(ConfigScene)));
		EngineDriver.RegisterScene("Main", 1, _Main);
		EngineDriver.RegisterScene("ExampleAudio", 2, _ExampleAudio);
	}

	static AudioClip _Silence(string name, float seconds)
	{
		return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
	}

	static void _Main()
	{
		GameObject sys = new GameObject("___Sys");
		sys.AddComponent<App>().soundButton = _Silence("button", 0.1f);
		sys.AddComponent<AudioManager>();
		sys.AddComponent<MessageManager>();
		GUIManager gui = sys.AddComponent<GUIManager>();
		gui.pages = new[] { "MainScreen" };
		gui.timeScrollPage = 0.1f;
		AdsManager ads = sys.AddComponent<AdsManager>();
		ads.android_ID = "placeholder-android-id";
		ads.ios_ID = "placeholder-ios-id";
		new GameObject("Main Camera", typeof(Camera));
	}

	static void _ExampleAudio()
	{
		GameObject audio = new GameObject("Audio");
		audio.AddComponent<AudioStreamSystem>().limitMax = 3;
		ExampleAudio example = audio.AddComponent<ExampleAudio>();
		example.testSound1 = _Silence("sound1", 0.5f);
		example.testSound2 = _Silence("sound2", 1f);
		GameObject cube = new GameObject("Cube", typeof(CubeCotroller));
		cube.AddComponent<AutoScaling>().factor = 1024f;
		new GameObject("FpsCounter", typeof(FpsCounter));
	}
}
