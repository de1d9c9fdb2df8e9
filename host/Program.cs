// The start: plays the engine's part for the scripts in src/ (see README).
using System;
using System.Globalization;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Both the default and the current culture are invariant, so parsing and printing
			// without an explicit culture read and write numbers the same way on any machine's
			// locale.
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			var options = new Options();
			for (int i = 0; i < args.Length; i++)
			{
				// Each flag takes the next argument as its value, and i++ then skips past it.
				string value = i + 1 < args.Length ? args[i + 1] : null;
				switch (args[i])
				{
					case "--prefs": options.PrefsFile = value; i++; break;
					case "--screen": options.SetScreen(value); i++; break;
					case "--server": options.Server = value; i++; break;
					case "--data": options.DataPath = value; i++; break;
					default:
						// Any other argument ends the run with exit code 2 before the engine
						// starts.
						Console.Error.WriteLine("usage: host [--prefs FILE] [--screen WxH] [--server URL] [--data DIR] < commands");
						return 2;
				}
			}
			var player = new Player(options, Console.Out);
			player.Launch();
			string line;
			while ((line = Console.In.ReadLine()) != null) player.Execute(line);
			return 0;
		}
	}
}
