using System;
using System.IO;
using System.Linq;
using pumpkin.display;
using UnityEngine;

/// <summary>Runs the example's scenes for the tests, as the program does, without real-time pacing.</summary>
static class Play
{
	static Play()
	{
		Scenes.Register();
	}

	public static void Start(string scene, int width = 768, int height = 1024)
	{
		EngineDriver.screenWidth = width;
		EngineDriver.screenHeight = height;
		EngineDriver.language = SystemLanguage.English;
		EngineDriver.platform = RuntimePlatform.Android;
		EngineDriver.Start(scene);
		EngineDriver.Frames(2);
	}

	/// <summary>Main in landscape, where both keypads share the first page.</summary>
	public static MainScreen Landscape()
	{
		Start("Main", 1024, 768);
		return main;
	}

	public static void Do(params string[] commands)
	{
		Commands.Play(commands);
	}

	public static void Keys(params int[] keys)
	{
		Do(keys.Select(k => "tap Button_" + k).ToArray());
		Do("wait 0.5");
	}

	public static string Screen()
	{
		return Commands.Show(null);
	}

	public static MainScreen main
	{
		get { return (MainScreen)UnityEngine.Object.FindObjectOfType(typeof(MainScreen)); }
	}

	public static T Element<T>(string name) where T : ElementGUI
	{
		return (T)main.root.GetElement(name);
	}

	/// <summary>What the action writes to standard output and standard error.</summary>
	public static string Log(Action action)
	{
		TextWriter output = Console.Out, error = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		Console.SetError(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(output);
			Console.SetError(error);
		}
		return log.ToString();
	}
}
