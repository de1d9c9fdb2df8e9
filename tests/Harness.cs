using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>Starts the host as a player would, on a fresh prefs file, and keeps what it prints.</summary>
	public sealed class Harness : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
		readonly StringWriter log = new StringWriter();
		public Player Player;

		public Harness() { Directory.CreateDirectory(Dir); }
		public string PrefsFile => Path.Combine(Dir, "prefs.txt");
		public string Log => log.ToString();
		public IEnumerable<string> Lines => Log.Split('\n').Select(l => l.TrimEnd('\r'));

		/// <summary>Launches the program; server null leaves the game's server unreachable (a closed port).</summary>
		public Harness Launch(string server = "http://127.0.0.1:9")
		{
			Player = new Player(new Options { PrefsFile = PrefsFile, Server = server, DataPath = Options.FindDataPath() }, log);
			Player.Launch();
			return this;
		}

		public Harness Run(params string[] commands)
		{
			foreach (string c in commands) Player.Execute(c);
			return this;
		}

		public string[] Scenes => Lines.Where(l => l.StartsWith("[scene] ")).Select(l => l.Substring(8)).ToArray();

		public void Dispose()
		{
			UnityEngine.Engine.Reset();
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}
	}
}
