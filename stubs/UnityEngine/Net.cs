// Stand-in for the Unity engine: WWW (a real HTTP GET), Social with a plain sign-in stand-in for Game Center,
// and AndroidJavaClass (a device call that is only logged).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		/// <summary>
		/// The request starts in the constructor. isDone here blocks until an answer arrives or the
		/// ten-second timeout passes, where Unity's WWW returns at once.
		/// </summary>
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task<(string text, string error)> request;
		public string url { get; }

		public WWW(string url)
		{
			this.url = url;
			request = Get(url);
		}
		static async Task<(string, string)> Get(string url)
		{
			try
			{
				using (HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false))
				{
					string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					return response.IsSuccessStatusCode ? (body, null) : (body, (int)response.StatusCode + " " + response.ReasonPhrase);
				}
			}
			catch (Exception e) { return ("", e.InnerException?.Message ?? e.Message); }
		}
		/// <summary>The request is answered within the frame that asks (loopback only), so runs are the same each time.</summary>
		public bool isDone { get { return request.Wait(client.Timeout); } }
		public string error { get { return isDone ? request.Result.error : null; } }
		public string text { get { return isDone ? request.Result.text : ""; } }
		/// <summary>
		/// Does nothing here. Unity's Dispose aborts a download that is still running.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
	}

	public static class Social
	{
		public static ISocialPlatform Active { get; set; } = new GameCenterStandIn();
		public static ILocalUser localUser { get { return Active.localUser; } }
		public static ILeaderboard CreateLeaderboard() { return Active.CreateLeaderboard(); }
		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
	}

	public class AndroidJavaClass
	{
		readonly string className;
		public AndroidJavaClass(string className) { this.className = className; }
		public void CallStatic(string methodName, params object[] args)
		{
			// Only logs the call. Unity's CallStatic invokes the static Java method on the device.
			Debug.Log("AndroidJavaClass " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum TimeScope { Today, Week, AllTime }
	public enum UserScope { Global, FriendsOnly }

	public interface IUserProfile { string userName { get; } string id { get; } }
	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
		IUserProfile[] friends { get; }
		bool authenticated { get; }
	}
	public interface IScore { string leaderboardID { get; } long value { get; } string userID { get; } }
	public interface ILeaderboard
	{
		string id { get; set; }
		UserScope userScope { get; set; }
		TimeScope timeScope { get; set; }
		IScore[] scores { get; }
		void LoadScores(Action<bool> callback);
	}
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		ILeaderboard CreateLeaderboard();
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	/// <summary>Unity's local (offline) platform; only its type is tested by the scripts.</summary>
	public class Local { }

	/// <summary>
	/// A plain sign-in stand-in for Game Center (not a real service): the player signs in, reported scores
	/// and progress are kept, and leaderboards and the friends list are answered from what it holds.
	/// Friends and their scores are added by a test's or the host's own call.
	/// </summary>
	public class GameCenterStandIn : ISocialPlatform
	{
		class Profile : IUserProfile
		{
			public string userName { get; set; }
			public string id { get; set; }
			public override string ToString() { return userName + " (" + id + ")"; }
		}
		class Score : IScore { public string leaderboardID { get; set; } public long value { get; set; } public string userID { get; set; } }
		class User : Profile, ILocalUser
		{
			public GameCenterStandIn platform;
			public bool authenticated { get; set; }
			public IUserProfile[] friends { get; set; } = new IUserProfile[0];
			public void Authenticate(Action<bool> callback) { authenticated = true; callback(true); }
			public void LoadFriends(Action<bool> callback)
			{
				if (authenticated) friends = platform.friends.ToArray();
				callback(authenticated);
			}
		}
		class Board : ILeaderboard
		{
			public GameCenterStandIn platform;
			public string id { get; set; }
			public UserScope userScope { get; set; }
			public TimeScope timeScope { get; set; }
			public IScore[] scores { get; private set; } = new IScore[0];
			public void LoadScores(Action<bool> callback)
			{
				if (!platform.user.authenticated) { callback(false); return; }
				scores = platform.scores.Where(s => s.leaderboardID == id && (userScope == UserScope.Global || s.userID == platform.user.id
					|| platform.friends.Any(f => f.id == s.userID))).Cast<IScore>().ToArray();
				callback(true);
			}
		}

		readonly User user;
		readonly List<Profile> friends = new List<Profile>();
		readonly List<Score> scores = new List<Score>();
		public readonly Dictionary<string, double> Progress = new Dictionary<string, double>();

		public GameCenterStandIn() { user = new User { platform = this, id = "player", userName = "Player" }; }
		public ILocalUser localUser { get { return user; } }
		public ILeaderboard CreateLeaderboard() { return new Board { platform = this }; }
		public IEnumerable<IScore> Scores { get { return scores; } }

		public void AddFriend(string id, string userName) { friends.Add(new Profile { id = id, userName = userName }); }
		public void AddScore(string board, string userId, long value)
		{
			scores.RemoveAll(s => s.leaderboardID == board && s.userID == userId);
			scores.Add(new Score { leaderboardID = board, userID = userId, value = value });
		}
		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (user.authenticated) AddScore(board, user.id, score);
			callback(user.authenticated);
		}
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (user.authenticated) Progress[achievementID] = progress;
			callback(user.authenticated);
		}
		public void ShowAchievementsUI() { Debug.Log("Game Center: achievements UI"); }
		public void ShowLeaderboardUI() { Debug.Log("Game Center: leaderboard UI"); }
	}
}
