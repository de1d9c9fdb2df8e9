/*
 * Runs the game in a Harness with and without a local GameServer to check two network jobs:
 * fetching continent prices and fetching a user id. With the server, prices from a file reach
 * PlayerPrefs, and the id is stored, logged with a play and reused on relaunch. Without it, both
 * jobs log failures and the game still reaches Story.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ServerTests
	{
		/// <summary>
		/// Port 0 makes the system pick an unused port. The listener is stopped so GameServer can
		/// bind that port.
		/// </summary>
		static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		[Fact]
		public void PricesAndUserIdArriveAndPlayIsLoggedThenTheIdIsReused()
		{
			using (var h = new Harness())
			{
				string prices = Path.Combine(h.Dir, "prices.txt"), log = Path.Combine(h.Dir, "log.txt");
				File.WriteAllText(prices, "Pro 0 11 22 33 44\nLite 0 1 2 3 4\n");
				using (var server = new GameServer(FreePort(), prices, log))
				{
					server.Start();
					h.Launch(server.BaseUrl + "app").Run("wait 6", "tap 397 30", "wait 1");
					// The expected prices are the five numbers on the file's Pro line.
					Assert.Equal(new[] { 0, 11, 22, 33, 44 }, Enumerable.Range(0, 5).Select(i => PlayerPrefs.GetInt("ContinentPrice[" + i + "]")));
					string id = PlayerPrefs.GetString("ServerLog2UserIdKey");
					Assert.False(string.IsNullOrEmpty(id));
					Assert.Contains(File.ReadAllLines(log), l => l.Contains("userid=" + id + "\ttypeid=21\t"));

					h.Launch(server.BaseUrl + "app").Run("wait 1");
					// A single fetch line means the relaunch took the id from PlayerPrefs instead
					// of fetching it again.
					Assert.Equal(1, h.Lines.Count(l => l.StartsWith("Fetching server logging userid")));
					Assert.Equal(id, PlayerPrefs.GetString("ServerLog2UserIdKey"));
				}
			}
		}

		[Fact]
		public void WithoutTheServerBothJobsLogTheirFailureAndTheGameGoesOn()
		{
			using (var h = new Harness())
			{
				h.Launch().Run("wait 6", "tap 397 30", "wait 1");
				Assert.Contains(h.Lines, l => l.StartsWith("Error: Fetching userid from"));
				Assert.Contains(h.Lines, l => l.StartsWith("Warning: Fetch updated prices from"));
				Assert.Contains("Warning: Dropping log messge: No userid obtained!", h.Lines);
				Assert.Equal("Story", h.Scenes.Last());
				Assert.False(PlayerPrefs.HasKey("ServerLog2UserIdKey"));
			}
		}
	}
}
