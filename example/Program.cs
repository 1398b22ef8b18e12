// The start: a console program that does the Unity player's part for this project. It registers
// the scenes, loads the first (argument 1, default Config) on a screen of the given size (argument 2,
// default 768x1024, portrait) for an Android device in the given language (argument 3, default
// English), runs 60 frames a second and carries out the commands typed on standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Scenes.Register();
		if (args.Length > 1)
		{
			string[] size = args[1].Split('x');
			EngineDriver.screenWidth = int.Parse(size[0]);
			EngineDriver.screenHeight = int.Parse(size[1]);
		}
		EngineDriver.language = args.Length > 2 ? (SystemLanguage)Enum.Parse(typeof(SystemLanguage), args[2]) : SystemLanguage.English;
		EngineDriver.platform = RuntimePlatform.Android;

		BlockingCollection<string> input = new BlockingCollection<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) input.Add(line);
			input.CompleteAdding();
		}) { IsBackground = true }.Start();

		EngineDriver.Start(args.Length > 0 ? args[0] : "Config");
		IEnumerator<object> command = null;
		Stopwatch clock = Stopwatch.StartNew();
		while (!EngineDriver.quit)
		{
			bool needFrame = false;
			while (!needFrame && !EngineDriver.quit)
			{
				string line = null;
				if (command == null && !input.TryTake(out line)) break;
				if (command == null) command = Commands.Run(line).GetEnumerator();
				if (command.MoveNext()) needFrame = true;
				else command = null;
			}
			if (!needFrame && input.IsCompleted) break;
			EngineDriver.Frame();
			long wait = (long)(EngineDriver.frameCount * 1000 / 60) - clock.ElapsedMilliseconds;
			if (wait > 0) Thread.Sleep((int)wait);
		}
	}
}
