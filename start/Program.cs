// The start: does what the Unity player does for this app and no more. It loads the first scene, which it registers
// with the other scenes' contents (Scenes.cs), and steps frames until stopped (Ctrl+C, or --seconds N).
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			float seconds = -1;
			for (int i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--seconds") seconds = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);

			bool stop = false;
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop = true; };

			EngineLoop.Attach();
			Scenes.Register();
			SceneManager.LoadScene(Scenes.First);

			var clock = Stopwatch.StartNew();
			while (!stop && (seconds < 0 || clock.Elapsed.TotalSeconds < seconds))
			{
				EngineLoop.Step();
				Thread.Sleep(15);
			}
			Application.Quit();
			return 0;
		}
	}
}
