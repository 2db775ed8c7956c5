// The start: the host's part of a Unity player, and no more. It opens the first scene (a GameObject
// carrying FirstScene), runs the player loop of the stand-in engine, lays each scene that the game
// loads (Scenes.cs) and reads simple input lines from standard input (see README).
using System;
using System.IO;
using System.Linq;
using UnityEngine;

static class Program
{
	static bool quit;

	static int Main(string[] args)
	{
		int boot = 300;
		for (int i = 0; i < args.Length - 1; i++)
			if (args[i] == "--frames")
				boot = int.Parse(args[i + 1]);
			else if (args[i] == "--identifier")	// the build's bundle id: com.MadOut.CarParking builds the Car Parking game
				Application.identifier = args[i + 1];
		EngineLoop.DevelopmentBuild = args.Contains("--development");
		Application.persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
		Directory.CreateDirectory(Application.persistentDataPath);
		Application.quitting += () => quit = true;
		HostScenes.Open();
		Run(boot);
		string line;
		while (!quit && (line = Console.ReadLine()) != null)
			Do(line.Trim());
		EngineLoop.SendMessageToAll("OnApplicationQuit");
		Console.WriteLine("host: stopped after " + Time.frameCount + " frames, scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Console.Out.Flush();
		Environment.Exit(0);
		return 0;
	}

	// Frames at the player's pace, 50 a second: the game's timers in milliseconds (nTime.Ms) read the real clock.
	static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
	static double nextFrameMs;

	static void Run(int frames)
	{
		for (int i = 0; i < frames && !quit; i++)
		{
			double wait = nextFrameMs - clock.Elapsed.TotalMilliseconds;
			if (wait > 0)
				System.Threading.Thread.Sleep((int)wait);
			nextFrameMs = Math.Max(nextFrameMs, clock.Elapsed.TotalMilliseconds - 100) + Time.fixedDeltaTime * 1000;
			EngineLoop.Frame();
		}
	}

	static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

	// One input line, then one frame (or the frames asked for).
	static void Do(string line)
	{
		var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#"))
			return;
		string arg = w.Length > 1 ? w[1] : "";
		bool on = w.Length < 3 || w[2] != "up";
		switch (w[0])
		{
			case "quit": quit = true; return;
			case "wait": Run(int.Parse(arg)); return;
			case "key":
				if (!Enum.TryParse(arg, true, out KeyCode key) || !Enum.IsDefined(key)) { Console.WriteLine("host: no key " + arg); return; }
				Input.SetKey(key, on); break;
			case "pad": Input.SetJoysticks(w.Skip(1).ToArray()); break;
			case "axis": Input.SetAxis(string.Join(" ", w.Skip(1).Take(w.Length - 2)), F(w[w.Length - 1])); break;
			case "touch": Input.SetTouches(w.Length < 3 ? null : new[] { new Touch { fingerId = 1, position = new Vector2(F(w[1]), F(w[2])),
				phase = w.Length > 3 ? (TouchPhase)Enum.Parse(typeof(TouchPhase), w[3], true) : TouchPhase.Began, tapCount = w.Length > 4 ? int.Parse(w[4]) : 1 } }); break;
			case "mouse": Input.SetMouse(new Vector2(F(w[1]), F(w[2])), w.Length > 4 ? new Vector2(F(w[3]), F(w[4])) : Vector2.zero); break;
			case "gui": GUI.Press(string.Join(" ", w.Skip(1))); break;
			case "click": HostScenes.Click(string.Join(" ", w.Skip(1))); break;
			case "scene": HostScenes.Print(); return;
			case "join": Online.Join(arg, true); break;
			case "say": Online.Say(int.Parse(arg), string.Join(" ", w.Skip(2))); break;
			case "accept": case "cancel": case "team": case "finish": case "car": case "bomb": case "blow": case "rejoin":
				Online.Act(w[0], int.Parse(arg), w.Length > 2 ? w[2] : ""); break;
			case "players": Online.Print(); return;
			case "set": Inspector.Set(arg, w.Length > 2 ? w[2] : "", w.Length > 3 ? w[3] : ""); break;
			case "near": People.Near(arg == "" ? 30 : float.Parse(arg)); return;
			default: Console.WriteLine("host: unknown input line: " + line); return;
		}
		Run(1);
	}
}
