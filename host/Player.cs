// Runs the scripts as the engine would: sets up the data folder, prefs file and screen, loads the first
// scene, and steps frames at a fixed rate on scripted input, one command a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Host
{
	public class Options
	{
		public string PrefsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "snake-game", "prefs.txt");
		public int Width = 480, Height = 320;
		/// <summary>Base address of the game's server stand-in; GAME_SERVER in the environment sets it too.</summary>
		public string Server = Environment.GetEnvironmentVariable("GAME_SERVER") ?? "http://127.0.0.1:8765";
		public string DataPath;

		public void SetScreen(string size)
		{
			string[] p = size.Split('x');
			Width = int.Parse(p[0], CultureInfo.InvariantCulture);
			Height = int.Parse(p[1], CultureInfo.InvariantCulture);
		}

		/// <summary>src/, the folder that holds Resources/, found above the program's folder, or above the caller's source
		/// file for a build kept elsewhere (--artifacts-path).</summary>
		public static string FindDataPath([System.Runtime.CompilerServices.CallerFilePath] string caller = "")
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(caller) ?? "." })
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
					if (File.Exists(Path.Combine(dir.FullName, "src", "Assembly-CSharp.csproj"))) return Path.Combine(dir.FullName, "src");
			return Directory.GetCurrentDirectory();
		}
	}

	public class Player
	{
		public const float Step = 1f / 30f;
		readonly TextWriter output;
		public readonly Options Options;

		public Player(Options options, TextWriter output)
		{
			Options = options;
			this.output = output;
		}

		/// <summary>Sets the engine up and loads the first scene.</summary>
		public void Launch()
		{
			Engine.Reset();
			Application.dataPath = Options.DataPath ?? Options.FindDataPath();
			PlayerPrefs.FilePath = Options.PrefsFile;
			Screen.width = Options.Width;
			Screen.height = Options.Height;
			UnityEngine.Debug.Sink = line => output.WriteLine(line);
			Engine.SceneNames = Scenes.Names.ToList();
			Engine.SceneBuilder = name => Scenes.Build(name, Options);
			Engine.LevelLoaded += name => output.WriteLine("[scene] " + name);
			Engine.LoadFirstScene(Scenes.Names[0]);
		}

		public void Frames(int count) { for (int i = 0; i < count; i++) Engine.Step(Step); }

		/// <summary>The draws, with a run of glyphs of one line (same texture, row and colour) folded into one entry.</summary>
		public static IEnumerable<string> Summary(IReadOnlyList<GUIDraw> draws)
		{
			for (int i = 0; i < draws.Count; i++)
			{
				int n = 1;
				while (i + n < draws.Count && draws[i + n].texture == draws[i].texture && draws[i + n].rect.y == draws[i].rect.y
					&& draws[i + n].color == draws[i].color && draws[i + n].kind == draws[i].kind && draws[i].kind == "texture") n++;
				yield return n == 1 ? draws[i].ToString() : draws[i] + " x" + n;
				i += n - 1;
			}
		}

		/// <summary>Runs one command: wait S, tap X Y, press X Y, move X Y, release, key [NAME], screen, prefs, friend ID NAME BOARD SCORE, seed N.</summary>
		public void Execute(string line)
		{
			string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (p.Length == 0 || p[0].StartsWith("#")) return;
			float Arg(int i) { return float.Parse(p[i], CultureInfo.InvariantCulture); }
			switch (p[0])
			{
				case "wait":
					Frames(Mathf.Max(1, Mathf.RoundToInt(Arg(1) / Step)));
					break;
				case "tap":
					Input.SetPointer(new Vector2(Arg(1), Arg(2)), true);
					Frames(1);
					Input.SetPointer(new Vector2(Arg(1), Arg(2)), false);
					Frames(1);
					break;
				case "press":
				case "move":
					Input.SetPointer(new Vector2(Arg(1), Arg(2)), true);
					Frames(1);
					break;
				case "release":
					Input.SetPointer(Input.mousePosition, false);
					Frames(1);
					break;
				case "key":
					Input.PressKey(p.Length > 1 ? (KeyCode)Enum.Parse(typeof(KeyCode), p[1], true) : KeyCode.Space);
					Frames(1);
					break;
				case "screen":
					output.WriteLine("[screen] " + Application.loadedLevelName + " at " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s");
					foreach (string d in Summary(GUI.LastFrame)) output.WriteLine("  " + d);
					break;
				case "friend":
					// A Game Center friend and their best score on a leaderboard, read at the game's next leaderboard update.
					var social = (UnityEngine.SocialPlatforms.GameCenterStandIn)Social.Active;
					social.AddFriend(p[1], p[2]);
					social.AddScore(p[3], p[1], long.Parse(p[4], CultureInfo.InvariantCulture));
					break;
				case "seed":
					// Replays the game's random draws (creatures, their moves, quests) from here on.
					UnityEngine.Random.InitState((int)Arg(1));
					break;
				case "prefs":
					output.WriteLine("[prefs]");
					foreach (var kv in PlayerPrefs.All) output.WriteLine("  " + kv.Key + " = " + Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
					break;
				default:
					output.WriteLine("unknown command: " + line);
					break;
			}
		}
	}
}
