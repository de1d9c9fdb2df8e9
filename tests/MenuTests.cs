/*
 * Drives the menus through host commands (tap, wait, key, press/move/release) and checks four
 * kinds of result: scenes loaded from the "[scene] " log lines, counted "async send" message
 * lines, PlayerPrefs values and the draws of the last GUI frame. Menu launches a host, writes the
 * prefs and waits past the splash. A later h.Launch() on the same harness reuses its prefs file,
 * so stored values carry across relaunches. The last two tests call the data helpers directly with
 * PlayerPrefs.FilePath set to null and no host.
 */
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

namespace Tests
{
	/// <summary>The menus through the host; taps are screen pixels from the bottom-left of the 480x320 screen.</summary>
	public class MenuTests
	{
		const string Story = "tap 74 28", Stats = "tap 179 28", Credits = "tap 284 28", Play = "tap 397 30", Facebook = "tap 242 72", Spiders = "tap 397 231";
		const string NorthAmerica = "tap 93 246", SouthAmerica = "tap 106 103", Africa = "tap 263 153", Australia = "tap 386 93", WorldTour = "tap 345 31", Back = "tap 21 299";
		/// <summary>
		/// Next at x 400 lies in the right part of the 480-pixel screen, while x 60 in the story
		/// test lies in the left quarter (below 120).
		/// </summary>
		const string Unlock = "tap 316 71", PreviewBack = "tap 106 280", Achievements = "tap 240 29", Next = "tap 400 160";

		/// <summary>Launches past the splash onto the main menu with these prefs.</summary>
		static Harness Menu(params (string key, int value)[] prefs)
		{
			var h = new Harness().Launch();
			// Prefs are written after Launch, into this host's fresh prefs file, and before the
			// one-second wait that carries the game past the splash.
			PlayerPrefs.SetInt("HoldSplashScreen", 0);
			foreach (var p in prefs) PlayerPrefs.SetInt(p.key, p.value);
			return h.Run("wait 1");
		}

		/// <summary>
		/// Counts exact log lines only, so the payload must match in full, e.g. 17:"" with its
		/// quotes.
		/// </summary>
		static int Sent(Harness h, string message) { return h.Lines.Count(l => l == "Attempting async send of message " + message); }
		static int Drawn(string texture) { return GUI.LastFrame.Count(d => d.texture == texture); }
		/// <summary>Glyphs of text (small draws) with their top-left inside the area, in GUI pixels from the top-left.</summary>
		static int Glyphs(float x0, float y0, float x1, float y1)
		{
			// The ranges are half-open, [x0, x1) by [y0, y1), and the under-30-pixel limit keeps
			// icons and backgrounds out of the count.
			return GUI.LastFrame.Count(d => d.rect.width < 30 && d.rect.height < 30 && d.rect.x >= x0 && d.rect.x < x1 && d.rect.y >= y0 && d.rect.y < y1);
		}
		static string Last(Harness h) { return h.Scenes.Last(); }
		/// <summary>The scenes loaded after the last launch's splash.</summary>
		static string[] SinceLaunch(Harness h) { return h.Scenes.Reverse().TakeWhile(s => s != "Splash").Reverse().ToArray(); }

		[Fact]
		public void MainMenuButtonsFadeToTheirScenesWithTheirEventsAndCreditsReturn()
		{
			using (var h = Menu())
			{
				Assert.True(Game.CurrentMenuLoop.loopSound.isPlaying);
				h.Run(Stats, "wait 0.3");
				Assert.Equal("MainMenu", Last(h));
				// Three tenths of a second after the tap the scene is still MainMenu, and the last
				// draw is partly transparent, so the fade is mid-way.
				Assert.InRange(GUI.LastFrame.Last().color.a, 0.3f, 0.9f);
				// The first Credits visit is left with a key; the second is given 30 seconds and
				// stays on ScrollingCredits.
				h.Run("wait 1", Back, "wait 1", Credits, "wait 1", "key", "wait 1", Credits, "wait 30");
				Assert.Equal("ScrollingCredits", Last(h));
				h.Run("wait 3", Story, "wait 1", Next, Next, Next, Next, "wait 3", Next, Next, Next, "wait 3", Play, "wait 1");
				Assert.Equal(new[] { "MainMenu", "Stats", "MainMenu", "ScrollingCredits", "MainMenu", "ScrollingCredits", "MainMenu",
					"Story", "Intro", "MainMenu", "LevelSelect" }, SinceLaunch(h));
				// The four message ids are expected once, twice, once and once over the whole run.
				Assert.Equal(new[] { 1, 2, 1, 1 }, new[] { "19:\"\"", "20:\"\"", "18:\"\"", "21:\"\"" }.Select(m => Sent(h, m)));
			}
		}

		[Fact]
		public void StaticCreditsScreenReturnsToMainMenuOnAKey()
		{
			using (var h = Menu())
			{
				var credits = new GameObject("CreditsScreen").AddComponent<CreditsScreen>();
				// The screen is built by hand, so Art.Fill supplies its textures before it draws;
				// the key then loads MainMenu a second time.
				Art.Fill(credits);
				h.Run("wait 1");
				Assert.Equal(1, Drawn("creditsTexture"));
				h.Run("key", "wait 1");
				Assert.Equal(new[] { "MainMenu", "MainMenu" }, SinceLaunch(h));
			}
		}

		[Fact]
		public void FacebookLikeAddsHundredCoinsOnceThenHides()
		{
			using (var h = Menu())
			{
				// The second tap must change nothing: the coins, the flag and message 17 are
				// counted once, and the button is no longer drawn.
				h.Run(Facebook, "wait 1", Facebook, "wait 1");
				Assert.Equal(100, PlayerPrefs.GetInt("Money"));
				Assert.Equal(1, PlayerPrefs.GetInt("FacebookLiked"));
				Assert.Equal(1, Sent(h, "17:\"\""));
				Assert.Equal(0, Drawn("facebookTex"));
			}
		}

		[Fact]
		public void LockedContinentUnlocksWithEnoughCoinsElseTheShopAsksForThePriceAndWorldTourForAllLocked()
		{
			using (var h = Menu(("HasShownStoryFlag", 1), ("Money", 100)))
			{
				// With 100 coins the South America unlock spends all of them; Africa, tapped next
				// with 0 coins, opens the shop and stays locked.
				h.Run(Play, "wait 1.5", SouthAmerica, "wait 1");
				Assert.Equal(1, Drawn("preview2"));
				h.Run(Unlock, "wait 0.2");
				Assert.Equal(1, PlayerPrefs.GetInt("SouthAmericaUnlocked"));
				Assert.Equal(0, PlayerPrefs.GetInt("Money"));
				h.Run(PreviewBack, "wait 1", Africa, "wait 1", Unlock, "wait 1");
				Assert.True(Object.FindObjectOfType<ShopOverlay>().enabled);
				Assert.Equal(0, PlayerPrefs.GetInt("AfricaUnlocked"));

				// The relaunch keeps the prefs, so South America stays unlocked and money stays 0;
				// World Tour with locked continents then asks the shop for 450.
				h.Launch().Run("wait 1", Play, "wait 1.5", WorldTour, "wait 1", Unlock, "wait 0.2");
				// Preview shown (11: level, money), level unlocked (13: level, money), shop asking for coins (23: coins, money).
				Assert.Equal(new[] { "11:\"2,100\"", "13:\"2,0\"", "11:\"3,0\"", "23:\"125,0\"", "11:\"0,0\"", "23:\"450,0\"" },
					h.Lines.Where(l => l.StartsWith("Attempting async send of message ")).Select(l => l.Substring(33)).Where(m => m.StartsWith("11:") || m.StartsWith("13:") || m.StartsWith("23:")));
			}
		}

		[Fact]
		public void UnlockedContinentFadesTheMusicThenPlaysIntroOnceThenItsLoadingSceneAndBackReturns()
		{
			using (var h = Menu(("HasShownStoryFlag", 1), ("AustraliaUnlocked", 1)))
			{
				h.Run(Play, "wait 1.5", NorthAmerica, "wait 0.1");
				// A tenth of a second after the tap the loop's volume is already down to 0.2, to
				// two decimals.
				Assert.Equal(0.2f, Game.CurrentMenuLoop.loopSound.volume, 2);
				h.Run("wait 1", Next, Next, Next, "wait 3");
				// Take(5) checks only the first five scenes after the splash, whatever loads
				// later.
				Assert.Equal(new[] { "MainMenu", "LevelSelect", "Intro", "LoadingScene1", "NorthAmerica" }, SinceLaunch(h).Take(5));
				Assert.Null(Game.CurrentMenuLoop);
				Assert.Empty(Object.FindObjectsOfType(typeof(MenuBackLoop)));
				// A continent's end goes back through BlackScene, and the menu music plays again.
				Game.GetInstance().GoToLevelSelect(true);
				h.Run("wait 1");
				Assert.Equal(new[] { "BlackScene", "LevelSelect" }, h.Scenes.TakeLast(2));
				Assert.True(Game.CurrentMenuLoop.loopSound.isPlaying);

				h.Launch().Run("wait 1", Play, "wait 1.5", Back, "wait 1", Play, "wait 1.5", Australia, "wait 1.5");
				// On the second launch Australia goes straight to LoadingScene5 with no Intro,
				// since the prefs file still holds the first run.
				Assert.Equal(new[] { "MainMenu", "LevelSelect", "MainMenu", "LevelSelect", "LoadingScene5", "Australia" }, SinceLaunch(h).Take(6));
			}
		}

		[Fact]
		public void FriendsBestScoreAndTreasureMapShowBesideTheirContinents()
		{
			var social = new GameCenterStandIn();
			Social.Active = social;
			try
			{
				social.AddFriend("ann", "Ann");
				social.AddScore("grp.NorthAmerica", "ann", 900);
				using (var h = Menu(("HasShownStoryFlag", 1), ("TreasureQuestState", 0), ("TreasureQuestLevelId", 3)))
				{
					h.Run(Play, "wait 1.5");
					// Ann's 900 shows as three glyphs in this area.
					Assert.Equal(3, Glyphs(45.5f, 90.5f, 80, 110));
					Assert.Equal(3, Glyphs(140, 90.5f, 180, 100));
					Assert.Equal(new Rect(199.5f, 166.5f, 24, 24), GUI.LastFrame.Single(d => d.texture == "treasureMapIcon").rect);
				}
			}
			finally { Social.Active = new GameCenterStandIn(); }
		}

		[Fact]
		public void BetterHighscoreAnimatesNewStarsThenStoresDisplayedRating()
		{
			using (var h = Menu(("HasShownStoryFlag", 1), ("NorthAmericaHighScore", 660)))
			{
				h.Run(Play, "wait 4.5");
				Assert.Equal(3, Drawn("starRevealedTex"));
				// At 4.5 seconds the new stars are being revealed, but the stored rating is still
				// 0; it is written only once the animation has ended.
				Assert.Equal(0, PlayerPrefs.GetInt("DisplayedRating[1]"));
				h.Run("wait 3");
				Assert.Equal(3, PlayerPrefs.GetInt("DisplayedRating[1]"));
				Assert.Equal(0, Drawn("starRevealedTex"));
				// Once stored, the reveal draws are gone and the continent shows the stars2
				// texture.
				Assert.Equal(1, Drawn("stars2"));
			}
		}

		[Fact]
		public void LiteEditionOffersSpidersFromTheMenuAndTheInfoOverlayAtFiveThenFifteenEncounters()
		{
			// Lite mode is a static flag, so the finally sets it back for the tests that follow.
			Game.proVersion = false;
			try
			{
				using (var h = Menu(("HasShownStoryFlag", 1), ("SnakeEncounters", 5)))
				{
					h.Run(Spiders, "wait 1");
					Assert.True(Object.FindObjectOfType<ShopOverlay>().enabled);
					Assert.Equal(1, Sent(h, "24:\"" + InAppPurchases.spidersId + ",0\""));

					// Each call relaunches on the same prefs and reports whether the spider info
					// overlay came up on the level select.
					bool InfoOffered() { h.Launch().Run("wait 1", Play, "wait 1.5"); return Object.FindObjectOfType<SpiderInfoOverlay>().enabled; }
					Assert.True(InfoOffered());
					Assert.False(InfoOffered());
					PlayerPrefs.SetInt("SnakeEncounters", 15);
					Assert.True(InfoOffered());
					// The overlay was offered once at 5 encounters and once at 15, so the stored
					// count is 2.
					Assert.Equal(2, PlayerPrefs.GetInt("SpiderInfoShown"));
				}
			}
			finally { Game.proVersion = true; }
		}

		[Fact]
		public void StoryStepsOnSwipesAndTapsGoesBackOnTheLeftQuarterAndSkipsPastTheLast()
		{
			using (var h = Menu())
			{
				// The story page on screen is the first draw at x 0 whose texture name starts with
				// "story".
				string Shown() { return GUI.LastFrame.First(d => d.rect.x == 0 && d.texture?.StartsWith("story") == true).texture; }
				h.Run(Story, "wait 1.5", Next, "wait 1");
				Assert.Equal("story1", Shown());
				// A drag from 400 to 300 is a leftward swipe and moves forward one page.
				h.Run("press 400 160", "move 300 160", "release", "wait 1");
				Assert.Equal("story2", Shown());
				h.Run("tap 60 160", "wait 1");
				Assert.Equal("story1", Shown());
				// A rightward drag from 100 to 388 held for half a second goes back one page, from
				// story1 to story0.
				h.Run("press 100 160", "move 388 160", "wait 0.5", "release", "wait 1");
				Assert.Equal("story0", Shown());
				// Three Nexts reach the last page while the scene is still Story; one more Next
				// leaves for Intro.
				h.Run(Next, Next, Next, "wait 2");
				Assert.Equal("Story", Last(h));
				h.Run(Next, "wait 2");
				Assert.Equal(new[] { "MainMenu", "Story", "Intro" }, SinceLaunch(h));
				Assert.Equal(1, h.Lines.Count(l => l.StartsWith("Attempting async send of message 10:")));
			}
		}

		[Fact]
		public void StatsShowsCatchesTreasuresAndRankAndOpensAchievements()
		{
			using (var h = Menu(("SnakeTypeCaught[0]", 12), ("SnakeTypeCaught[3]", 345), ("TreasureQuestsCompleted[2]", 7),
				("TreasureQuestsCompleted[4]", 4), ("DisplayedRating[0]", 12)))
			{
				h.Run(Stats, "wait 1.5");
				Assert.True(Game.CurrentMenuLoop.loopSound.isPlaying);
				// One count under each portrait slot: type 0 in the first slot, type 3 in the seventh.
				int[] counts = Enumerable.Range(0, 15).Select(i => Glyphs(64 + 72 * (i % 5), 46 + 72 * (i / 5), 128 + 72 * (i % 5), 80 + 72 * (i / 5))).ToArray();
				Assert.Equal(new[] { 2, 1, 1, 1, 1, 1, 3, 1, 1, 1, 1, 1, 1, 1, 1 }, counts);
				// The glyph count matches the full string length, spaces included, with 7 + 4 = 11
				// treasures.
				Assert.Equal("11 treasures found".Length, Glyphs(0, 225, 480, 240));
				Assert.Equal("World Tour Rank: 12. Master".Length, Glyphs(0, 250, 480, 265));
				h.Run(Achievements, "wait 1");
				Assert.Equal("Achievements", Last(h));
			}
		}

		// Player data the menus show: the best score per level and where the next treasure quest begins.
		[Fact]
		public void ALowerScoreLeavesTheStoredHighscore()
		{
			PlayerPrefs.FilePath = null;
			Persistent.ReportHighscore(900, Game.levelIdAfrica);
			// The second, lower report must not overwrite 900.
			Persistent.ReportHighscore(600, Game.levelIdAfrica);
			Assert.Equal(900, Persistent.GetHighscore(Game.levelIdAfrica));
		}

		[Fact]
		public void TheBasicAfricaQuestFinishedLastStartsTheNextQuestInAustralia()
		{
			PlayerPrefs.FilePath = null;
			// Australia's basic quest is already complete, so finishing Africa's basic quest
			// leaves Australia as the next origin, with its random quest on the map found there.
			PlayerPrefs.SetInt("TreasureQuestsCompleted[" + TreasureQuests.IdBasicAustralia + "]", 1);
			TreasureQuests.CompleteQuest(Game.levelIdAfrica, TreasureQuests.IdBasicAfrica);
			Assert.Equal(Game.levelIdAustralia, TreasureQuests.GetQuestOrigin());
			Assert.Equal(TreasureQuests.IdRandomAustralia, TreasureQuests.QuestMapFound(Game.levelIdAustralia));
		}
	}
}
