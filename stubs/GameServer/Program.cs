// Stand-in for the game's own server (the prices and metrics PHP scripts that Game and ServerLog
// call). It listens on this machine's loopback only and answers from its own files:
//   .../FetchContinentPricesPro.php, .../FetchContinentPrices.php  five prices, one per line, no trailing newline
//   .../UserId.php?version=&edition=&platform=                    a new numeric user id, plain text
//   .../AddEntry.php?userid=&typeid=&params=&version=&edition=&platform=  appends one line to the log
// Paths are matched by file name, whatever folder precedes it.
// Usage: GameServer [--port 8765] [--prices prices.txt] [--log gameserver-log.txt]; runs until killed.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

public class GameServer : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly string pricesFile, logFile, lastIdFile;
	readonly object fileLock = new object();
	Thread thread;

	public int Port { get; }
	public string BaseUrl => "http://127.0.0.1:" + Port + "/";
	public string LogFile => logFile;

	public GameServer(int port, string pricesFile, string logFile) {
		Port = port;
		this.pricesFile = Path.GetFullPath(pricesFile);
		this.logFile = Path.GetFullPath(logFile);
		// The last issued user id is kept beside the log, so ids stay unique across restarts.
		lastIdFile = this.logFile + ".lastuserid";
		listener.Prefixes.Add(BaseUrl);
	}

	public void Start() {
		listener.Start();
		thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
		thread.Start();
	}

	public void Stop() {
		if (listener.IsListening) listener.Stop();
		thread?.Join(2000);
	}

	public void Dispose() { Stop(); listener.Close(); }

	void Serve() {
		while (listener.IsListening) {
			HttpListenerContext ctx;
			try { ctx = listener.GetContext(); } catch (Exception) { return; }
			int status = 200;
			string body = "";
			try { status = Handle(ctx.Request, out body); }
			catch (Exception e) { status = 500; body = e.Message; }
			try {
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				ctx.Response.StatusCode = status;
				ctx.Response.ContentType = "text/plain; charset=utf-8";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			} catch (Exception) { }
		}
	}

	int Handle(HttpListenerRequest req, out string body) {
		body = "";
		if (req.HttpMethod != "GET") { body = "GET only"; return 405; }
		var q = req.QueryString;
		switch (req.Url.Segments.Last()) {
		case "FetchContinentPricesPro.php": return Prices("Pro", out body);
		case "FetchContinentPrices.php": return Prices("Lite", out body);
		case "UserId.php":
			lock (fileLock) {
				long id = File.Exists(lastIdFile) ? long.Parse(File.ReadAllText(lastIdFile).Trim()) + 1 : 1;
				File.WriteAllText(lastIdFile, id.ToString());
				body = id.ToString();
			}
			return 200;
		case "AddEntry.php":
			if (string.IsNullOrEmpty(q["userid"]) || string.IsNullOrEmpty(q["typeid"])) {
				body = "userid and typeid are required";
				return 400;
			}
			string line = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + string.Concat(
				new[] { "userid", "typeid", "params", "version", "edition", "platform" }
				.Select(k => "\t" + k + "=" + OneLine(q[k])));
			lock (fileLock) File.AppendAllText(logFile, line + "\n");
			return 200;
		default:
			body = "no such script";
			return 404;
		}
	}

	int Prices(string edition, out string body) {
		string[] fields = File.ReadAllLines(pricesFile).Select(l => l.Trim())
			.Where(l => l.Length > 0 && !l.StartsWith("#"))
			.Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
			.FirstOrDefault(f => f[0].Equals(edition, StringComparison.OrdinalIgnoreCase));
		if (fields == null || fields.Length != 6) {
			body = "no five " + edition + " prices in " + pricesFile;
			return 500;
		}
		body = string.Join("\n", fields.Skip(1));
		return 200;
	}

	// Keeps one entry on one line: control characters in a value are written as \n, \t, \xNN.
	static string OneLine(string v) {
		var sb = new StringBuilder();
		foreach (char c in v ?? "") {
			if (c == '\\') sb.Append("\\\\");
			else if (c == '\n') sb.Append("\\n");
			else if (c == '\t') sb.Append("\\t");
			else if (char.IsControl(c)) sb.Append("\\x").Append(((int)c).ToString("x2"));
			else sb.Append(c);
		}
		return sb.ToString();
	}
}

static class Program
{
	static int Main(string[] args) {
		int port = 8765;
		string prices = Path.Combine(AppContext.BaseDirectory, "prices.txt");
		string log = "gameserver-log.txt";
		for (int i = 0; i + 1 < args.Length; i += 2) {
			switch (args[i]) {
			case "--port": port = int.Parse(args[i + 1]); break;
			case "--prices": prices = args[i + 1]; break;
			case "--log": log = args[i + 1]; break;
			default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		if (args.Length % 2 != 0) { Console.Error.WriteLine("option " + args[^1] + " needs a value"); return 2; }
		var stop = new ManualResetEventSlim();
		using var server = new GameServer(port, prices, log);
		try { server.Start(); }
		catch (HttpListenerException e) { Console.Error.WriteLine("cannot listen on " + server.BaseUrl + ": " + e.Message); return 1; }
		// SIGTERM / SIGINT end the wait, so the listener closes before the process leaves.
		using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
		using var intr = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
		Console.WriteLine("GameServer stand-in listening on " + server.BaseUrl + " (prices " + Path.GetFullPath(prices) + ", log " + server.LogFile + ")");
		stop.Wait();
		return 0;
	}
}
