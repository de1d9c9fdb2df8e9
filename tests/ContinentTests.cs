/*
 * Plays the continent levels through a Harness and checks the results in prefs, points, overlays,
 * logged messages and drawn GUI. Each test launches with seeded prefs and a GameCenterStandIn,
 * enters a level, and then scripts presses, releases and taps. Until advances frames until a
 * creature or overlay reaches a state, and private fields are read by reflection. Reach, Attack or
 * Flee, and Tap are called in that order for each encounter. Social.Active, the prefs file and
 * PlayerControl.EncountersLimit are static and shared, so each test that changes them puts them
 * back in Dispose or a finally block.
 */
using System;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>Playing the continents: the walk, the fights and their outcomes, the level's end, the tour and the quests.</summary>
	public class ContinentTests : IDisposable
	{
		// Screen pixels from the bottom-left: the snake's head where the events sit, the overlay box's buttons,
		// the back button and the exit dialog's buttons, the treasure quest's dig and map buttons.
		const string Aim = "press 240 96", Continue = "tap 327 26", Retry = "tap 227 26", Back = "tap 21 299",
			Exit = "tap 136 168", Restart = "tap 240 168", Stay = "tap 344 168", Dig = "tap 192 29", Map = "tap 288 29";

		/// <summary>
		/// These properties search the scene again on every read, so they follow objects that are
		/// replaced when scenes load. Creature is null while the player has no encounter.
		/// </summary>
		static PlayerControl Player => Object.FindObjectOfType<PlayerControl>();
		static OverlayScreen Overlays => Object.FindObjectOfType<OverlayScreen>();
		static Creature Creature => Player.GetEncounter()?.snake;
		static Game Game => Game.GetInstance();

		/// <summary>
		/// Walks up the base types because GetField with NonPublic does not return private fields
		/// declared on a base class. It throws MissingFieldException when no type in the chain has
		/// the field.
		/// </summary>
		static object Field(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null) return f.GetValue(o);
			}
			throw new MissingFieldException(name);
		}
		/// <summary>
		/// Uses ToString, so enum states are compared by name, such as "Begun" or "Caught".
		/// </summary>
		static string State(Creature c) { return Field(c, "curState").ToString(); }

		/// <summary>
		/// Checks done before every frame and counts 30 frames per second of budget, so the default
		/// 60 s allows up to 1800 frames. The final assert turns a timeout into a failure that
		/// states the budget.
		/// </summary>
		static void Until(Harness h, Func<bool> done, float seconds = 60)
		{
			for (int i = 0; i < seconds * 30 && !done(); i++) h.Player.Frames(1);
			Assert.True(done(), "not reached in " + seconds + " s");
		}

		/// <summary>Launches on the given prefs, signed in to a fresh Game Center.</summary>
		static Harness Launch(GameCenterStandIn gc, params (string key, int value)[] prefs)
		{
			var h = new Harness();
			Social.Active = gc;
			// Set before the prefs are seeded and before launch. The setter drops the cached
			// values, so the seeded ints and the game both use this file only.
			PlayerPrefs.FilePath = h.PrefsFile;
			foreach (var (key, value) in prefs) PlayerPrefs.SetInt(key, value);
			return h.Launch();
		}

		/// <summary>Enters the level as the level selector does; its scripts have woken but not started.</summary>
		static Harness Enter(Harness h, int levelId)
		{
			// InitSinglelane takes a zero-based continent index, hence levelId - 1.
			if (levelId == Game.levelIdMultilane) Game.InitMultilane();
			else Game.InitSinglelane(levelId - 1);
			Game.GoToContinent();
			// Math.Max keeps the index at 0 for a level id below 1, so such a level waits for the
			// first continent.
			Until(h, () => Application.loadedLevelName == Scenes.Continents[Math.Max(0, levelId - 1)]);
			return h;
		}

		static Harness Play(int levelId, params (string key, int value)[] prefs) { return Enter(Launch(new GameCenterStandIn(), prefs), levelId); }

		/// <summary>Holds the finger on the head: dismisses the loading screen, walks to the next creature and begins the fight.</summary>
		static Creature Reach(Harness h)
		{
			// Aim is a press that stays held, so the pointer remains down through the walk. The
			// wait ends only once the current encounter's creature has reached Begun.
			h.Run(Aim);
			Until(h, () => Creature != null && State(Creature) == "Begun");
			return Creature;
		}

		/// <summary>Fights the creature on to an attack and releases as it strikes (win) or holds through it (bite).</summary>
		static void Attack(Harness h, bool release)
		{
			Creature c = Creature;
			c.scareProbability = 0;
			Until(h, () => State(c) == "Attacked");
			if (!release) { Until(h, () => State(c) == "Bitten"); return; }
			// The release comes once the waiting animation is past its midpoint, for example 0.6 s
			// into a 1 s clip. The creature must then be Caught right after that single release.
			Until(h, () => ((AnimationState)Field(c, "waitingAnimation")).normalizedTime > 0.5f);
			h.Run("release");
			Assert.Equal("Caught", State(c));
		}

		/// <summary>Lets go early in the fight, then takes it up again: chickens, and the fifth time an escape.</summary>
		static void Flee(Harness h, int times)
		{
			for (int i = 0; i < times; i++)
			{
				// After an earlier release the creature has left Begun, so the finger is put back
				// and the wait for Begun runs again before the next early release.
				if (State(Creature) != "Begun") { h.Run(Aim); Until(h, () => State(Creature) == "Begun"); }
				h.Run("wait 0.4", "release");
			}
		}

		/// <summary>Taps Continue (or Retry) until it takes, skipping the box's count-up and banners on the way.</summary>
		static void Tap(Harness h, string button)
		{
			OverlayScreen o = Overlays;
			Until(h, () => o.IsShowingOverlayBox());
			// Keeps tapping every 0.2 s, at most 100 times, while the fade-out timer still reads
			// negative infinity and no modal is shown. The loop ends once the box begins fading or
			// a modal such as the shop opens. The final 0.6 s lets that fade finish.
			for (int i = 0; i < 100 && (float)Field(o, "overlayFadeoutTimer") == float.NegativeInfinity && !o.IsModal(); i++) h.Run(button, "wait 0.2");
			h.Run("wait 0.6");
		}

		/// <summary>
		/// xUnit disposes each test's instance, so a GameCenterStandIn with friends and scores
		/// never reaches the next test.
		/// </summary>
		public void Dispose() { Social.Active = new GameCenterStandIn(); }

		static int Pref(string key) { return PlayerPrefs.GetInt(key); }
		/// <summary>
		/// Counts the draws of one texture in the last completed frame, which is how icons and
		/// crosses on the HUD are checked.
		/// </summary>
		static int Count(string texture) { return GUI.LastFrame.Count(d => d.texture == texture); }

		[Fact]
		public void WalkAndFightOutcomesUpdatePrefsMoneyAndHud()
		{
			using (Harness h = Play(Game.levelIdNorthAmerica))
			{
				ProlongedLoadingScreen loading = Object.FindObjectOfType<ProlongedLoadingScreen>();
				// Three seconds without input leave the loading screen up and the camera at
				// position 0. Only Reach's held press dismisses it and starts the walk.
				h.Run("wait 3");
				Assert.True(loading.enabled);
				Assert.Equal(0, Object.FindObjectOfType<CameraControl>().GetPosition());

				Creature snake = Reach(h);
				Assert.False(loading.enabled);
				Assert.InRange(Object.FindObjectOfType<CameraControl>().GetPosition(), 0.09f, 0.11f);
				Assert.Contains(snake.GetCreatureTypeId(), new[] { 0, 1 });
				Attack(h, true);
				int type = snake.GetCreatureTypeId(), award = Player.GetCachedSnakeAward();
				Assert.Equal(1, Pref("SnakeTypeCaught[" + type + "]"));
				Assert.Equal(1, Pref("SnakeTypeCaught[-1]"));
				Assert.Equal(1, Pref("SnakeEncounters"));
				// With a single catch, its reaction delay is the best one stored.
				Assert.Equal(snake.GetReactionDelay(), PlayerPrefs.GetFloat("BEST_REACTION_DELAY_KEY"));
				Assert.InRange(award, 1, 9);
				// The award has already been added to Money at the catch, before Continue is
				// tapped.
				Assert.Equal(award, Pref("Money"));
				Tap(h, Continue);
				// Kept so the later escape can be shown to pay nothing.
				int money = Pref("Money");
				Assert.Equal(Mathf.RoundToInt(snake.ComputeFullPointAward()), Player.GetPoints());
				Assert.Equal(1, Count("snakeIconTextureCheck"));

				Creature second = Reach(h);
				Flee(h, 1);
				// One early release costs one retry and sends message 4. The four further flees
				// make five in all, which is the escape.
				Assert.Equal(3, second.GetRetriesLeft());
				Assert.Contains(h.Lines, l => l.StartsWith("Attempting async send of message 4:"));
				Flee(h, 4);
				Assert.Equal(2, Pref("SnakeEncounters"));
				Assert.Equal(money, Pref("Money"));
				Tap(h, Continue);
				Assert.Equal(1, Count("snakeIconTextureCross"));

				Reach(h);
				Attack(h, false);
				Assert.Equal(1, Pref("SnakeBiteCount"));
				Assert.Equal(3, Pref("SnakeEncounters"));
				Tap(h, Continue);
				Assert.Equal(2, Count("snakeIconTextureCross"));
				// Each bite uses one serum. The retry test shows the count back at 2 after a Retry
				// undoes the bite.
				Assert.Equal(1, Player.GetSerumLeft());
			}
		}

		[Fact]
		public void FiveCatchesCommitTheComboAndWinTheLevel()
		{
			var gc = new GameCenterStandIn();
			using (Harness h = Enter(Launch(gc), Game.levelIdNorthAmerica))
			{
				int points = 0;
				for (int i = 1; i <= 5; i++)
				{
					Creature c = Reach(h);
					Attack(h, true);
					points += Mathf.RoundToInt(c.ComputeFullPointAward());
					// The combo bonus stays 0 through four catches and becomes 100 on the fifth,
					// so the total is the sum of the rounded awards plus 100.
					Assert.Equal(i == 5 ? 100 : 0, Game.GetComboBonus(Game.GetComboCount()));
					Tap(h, Continue);
				}
				Assert.Equal(points + 100, Player.GetPoints());
				Assert.Equal("LevelWon", Field(Overlays, "curOverlay").ToString());
				Assert.Equal(points + 100, Pref("NorthAmericaHighScore"));
				Assert.Equal(1, Pref("NorthAmericaCompleted"));
				Assert.Equal(1, Pref("NorthAmericaPerfectPlay"));
				Assert.Contains(gc.Scores, s => s.leaderboardID == "grp.NorthAmerica" && s.value == points + 100);
				int award = Game.LevelCompletedMoneyAward();
				Assert.InRange(award, 1, 14);
				// The level's money award is logged with message 5 in quotes, for example message
				// 5:"12".
				Assert.Contains("Attempting async send of message 5:\"" + award + "\"", h.Lines);
				Tap(h, Continue);
				Until(h, () => Application.loadedLevelName == "LevelSelect");
			}
		}

		[Fact]
		public void ThreeBitesLoseTheLevelAndTheExitDialogStaysRestartsOrLeavesAfterItsFade()
		{
			using (Harness h = Play(Game.levelIdNorthAmerica))
			{
				// Three bites use up the level and bring the LevelLost overlay with message 6.
				// Nothing is stored as a high score or a completion.
				for (int i = 0; i < 3; i++)
				{
					Reach(h);
					Attack(h, false);
					Tap(h, Continue);
				}
				Assert.Equal("LevelLost", Field(Overlays, "curOverlay").ToString());
				Assert.Contains(h.Lines, l => l.StartsWith("Attempting async send of message 6:"));
				Assert.Equal(0, Pref("NorthAmericaHighScore"));
				Assert.Equal(0, Pref("NorthAmericaCompleted"));
				Tap(h, Continue);
				Until(h, () => Application.loadedLevelName == "LevelSelect");

				// Back opens the modal exit dialog and Stay closes it. Back followed by Restart
				// reloads the same continent, so the last two scenes are both NorthAmerica.
				Enter(h, Game.levelIdNorthAmerica).Run("wait 1", Back, "wait 0.5");
				Assert.True(Overlays.IsModal());
				h.Run(Stay, "wait 0.5");
				Assert.False(Overlays.IsModal());
				h.Run(Back, "wait 0.5", Restart, "wait 1");
				Assert.Equal(new[] { "NorthAmerica", "NorthAmerica" }, h.Scenes.Skip(h.Scenes.Length - 2));
				// After Exit the continent is still loaded at 0.4 s and BlackScene is loaded by
				// 0.6 s, so leaving waits for the fade.
				h.Run("wait 1", Back, "wait 0.5", Exit, "wait 0.4");
				Assert.Equal("NorthAmerica", Application.loadedLevelName);
				h.Run("wait 0.2");
				Assert.Equal("BlackScene", Application.loadedLevelName);
				Until(h, () => Application.loadedLevelName == "LevelSelect");
			}
		}

		[Fact]
		public void RetryUndoesTheLastEncounterFor75CoinsOrOpensTheShop()
		{
			using (Harness h = Play(Game.levelIdNorthAmerica, ("Money", 100)))
			{
				Reach(h);
				Attack(h, false);
				Assert.Equal(1, Player.GetSerumLeft());
				// With 100 coins seeded, Retry costs 75, which leaves 25. It also gives back the
				// serum and removes the bite's cross.
				Tap(h, Retry);
				Assert.Equal(25, Pref("Money"));
				Assert.Equal(2, Player.GetSerumLeft());
				Assert.Equal(0, Count("snakeIconTextureCross"));

				Reach(h);
				Attack(h, false);
				// 25 coins are less than 75, so Retry opens the shop instead and money and serum
				// stay unchanged.
				Tap(h, Retry);
				Assert.True(Overlays.shop.enabled);
				Assert.Equal(25, Pref("Money"));
				Assert.Equal(1, Player.GetSerumLeft());
			}
		}

		[Fact]
		public void WorldTourGoesFromContinentToContinentAndBackToLevelSelect()
		{
			int limit = PlayerControl.EncountersLimit;
			// EncountersLimit is static. The finally block restores it even when an assert fails,
			// so later tests get the usual limit.
			PlayerControl.EncountersLimit = 1;
			try
			{
				using (Harness h = Play(Game.levelIdMultilane))
				{
					foreach (string continent in Scenes.Continents)
					{
						Until(h, () => Application.loadedLevelName == continent);
						Reach(h);
						Attack(h, true);
						// Two taps per continent: one for the encounter's box and one for the
						// level's end.
						Tap(h, Continue);
						Tap(h, Continue);
					}
					Until(h, () => Application.loadedLevelName == "LevelSelect");
					// Skip(1) leaves out the scene the harness launched into.
					Assert.Equal(new[] { "LoadingScene1", "NorthAmerica", "LoadingScene2", "SouthAmerica", "LoadingScene3", "Africa",
						"LoadingScene4", "Asia", "LoadingScene5", "Australia", "BlackScene", "LevelSelect" }, h.Scenes.Skip(1));
					Assert.Equal(1, Pref("MultilaneCompleted"));
					Assert.Equal(Game.GetAccumulatedScore(), Pref("MultilaneHighScore"));
				}
			}
			finally { PlayerControl.EncountersLimit = limit; }
		}

		[Fact]
		public void AnAchievementShowsItsBannerPaysOnceAndReportsItsProgress()
		{
			var gc = new GameCenterStandIn();
			// SnakeEncounters is seeded to 7, so this bite is the eighth encounter. It completes
			// Challenged8 (100) and brings Challenged40 to 8 of 40, which is 20.
			using (Harness h = Enter(Launch(gc, ("SnakeEncounters", 7)), Game.levelIdNorthAmerica))
			{
				Reach(h);
				Attack(h, false);
				h.Run("wait 0.1");
				// The achievement banner is drawn full width, 480 by 96 at y 48.
				Assert.Contains(GUI.LastFrame, d => d.rect.Equals(new Rect(0, 48, 480, 96)));
				Assert.Contains(h.Lines, l => l.StartsWith("Attempting async send of message 7:\"Challenged8,5,"));
				Assert.Equal(100, gc.Progress["grp.Challenged8"]);
				Assert.Equal(20, gc.Progress["grp.Challenged40"], 3);
				Assert.Equal(0, Pref("Money"));
				Tap(h, Continue);
				// The achievement's 5 coins are paid only once Continue is tapped.
				Assert.Equal(5, Pref("Money"));

				Reach(h);
				Flee(h, 1);
				h.Run("wait 1");
				Assert.Equal(5, Pref("Money"));
				// The ninth encounter pays nothing more, and Challenged8 is sent only once.
				Assert.Single(h.Lines, l => l.StartsWith("Attempting async send of message 7:\"Challenged8,"));
			}
		}

		[Fact]
		public void AMapFoundOnAWinLeadsToTheTargetLevelWhereADigFindsTheTreasureOnlyAtTheCross()
		{
			int limit = PlayerControl.EncountersLimit;
			PlayerControl.EncountersLimit = 1;
			try
			{
				// Winning with one encounter and 200 coins finds a map that points to Africa.
				using (Harness h = Play(Game.levelIdSouthAmerica, ("Money", 200)))
				{
					Reach(h);
					Attack(h, true);
					Tap(h, Continue);
					Tap(h, Continue);
					Assert.Equal("MapFound", Field(Overlays, "curOverlay").ToString());
					Assert.Equal(Game.levelIdAfrica, TreasureQuests.GetQuestLevelId());
					Assert.Equal(TreasureQuests.IdBasicAfrica, TreasureQuests.GetQuestId());
					Tap(h, Continue);
					Until(h, () => Application.loadedLevelName == "LevelSelect");
					h.Run("wait 1");
					Assert.Equal(1, Count("treasureMapIcon"));

					Enter(h, Game.levelIdAfrica).Run("wait 1", Map, "wait 1");
					Assert.Equal(1, Count("treasureMarkingCross"));
					Tap(h, Continue);
					int money = Pref("Money");
					// The quest's location is set directly so the result of each dig is known. The
					// dig at 0.5 misses and costs 50.
					PlayerPrefs.SetFloat("TreasureQuestLocation", 0.5f);
					h.Run(Dig, "wait 2");
					Assert.Equal("TreasureElsewhere", Field(Overlays, "curOverlay").ToString());
					Assert.Equal(money - 50, Pref("Money"));
					Tap(h, Continue);
					PlayerPrefs.SetFloat("TreasureQuestLocation", 0.05f);
					h.Run(Dig, "wait 2");
					Assert.Equal("TreasureFoundBasicAfrica", Field(Overlays, "curOverlay").ToString());
					// Two digs at 50 each, hence money - 100 plus the treasure's award. The quest
					// state then returns to none.
					Assert.Equal(money - 100 + TreasureQuests.BasicAward, Pref("Money"));
					Assert.Equal(1, TreasureQuests.GetQuestsCompleted(TreasureQuests.IdBasicAfrica));
					Assert.Equal(TreasureQuests.StateNone, TreasureQuests.GetQuestState());
				}
			}
			finally { PlayerControl.EncountersLimit = limit; }
		}

		[Fact]
		public void AFriendsBetterScoreShowsOnLevelSelectWithTheirName()
		{
			var gc = new GameCenterStandIn();
			gc.AddFriend("ann", "Ann");
			// Ann's 5000 beats the player's seeded 1200 on North America. Africa has no friend
			// score, so its name is null.
			gc.AddScore("grp.NorthAmerica", "ann", 5000);
			using (Harness h = Launch(gc, ("NorthAmericaHighScore", 1200)))
			{
				Game.GoToLevelSelect(false);
				h.Run("wait 1");
				Assert.Equal("Ann", Game.friendScoreNames[Game.levelIdNorthAmerica]);
				Assert.Equal(5000, Game.friendScoreValues[Game.levelIdNorthAmerica]);
				Assert.Null(Game.friendScoreNames[Game.levelIdAfrica]);
				// The name's three letters, just right of North America's badge, in the colour of a better score.
				Assert.Equal(3, GUI.LastFrame.Count(d => d.texture == "FontMap" && d.rect.x > 45.5f && d.rect.x < 100 && d.rect.y > 90 && d.rect.y < 110
					&& d.color.Equals(Game.text.BaseColor())));
			}
		}

		[Fact]
		public void ABeatenFriendsNameShowsInTheMutedColour()
		{
			var gc = new GameCenterStandIn();
			gc.AddFriend("bob", "Bob");
			gc.AddScore("grp.NorthAmerica", "bob", 100);
			using (Harness h = Launch(gc, ("NorthAmericaHighScore", 1200)))
			{
				Game.GoToLevelSelect(false);
				h.Run("wait 1");
				// Bob's 100 is below the player's 1200, so his three letters are drawn at half
				// alpha.
				Assert.Equal(3, GUI.LastFrame.Count(d => d.texture == "FontMap" && d.rect.x > 45.5f && d.rect.x < 100 && d.rect.y > 90 && d.rect.y < 110 && d.color.a == 0.5f));
			}
		}

		[Fact]
		public void AFlawlessSouthAmericaRunScoresNearItsMaximumAndRatesFiveStars()
		{
			using (Harness h = Play(Game.levelIdSouthAmerica))
			{
				for (int i = 0; i < 5; i++)
				{
					Reach(h);
					Attack(h, true);
					Tap(h, Continue);
				}
				// A run of five catches must land between 90% and 100% of the level's maximum
				// score.
				Assert.InRange(Pref("SouthAmericaHighScore"), 0.9f * Game.GetLevelMaxScore(Game.levelIdSouthAmerica), Game.GetLevelMaxScore(Game.levelIdSouthAmerica));
				Assert.Equal(5, RatingOverlay.ComputeRatingContinent(Game.levelIdSouthAmerica));
			}
		}

		[Fact]
		public void ASpiderWalksItsWebTowardTheTouchAndItsFightIsWon()
		{
			using (Harness h = Play(Game.levelIdNorthAmerica))
			{
				// Setting the camera's encounter to the first spider event before Reach makes the
				// walk stop at a spider.
				Object.FindObjectOfType<CameraControl>().encounter = Object.FindObjectOfType<EncounterControl>().events.First(e => e.isSpiderEvent);
				SpiderControl spider = (SpiderControl)Reach(h);
				Vector2 touch = new Vector2(400, 250);
				Func<float> distance = () => Vector2.Distance(Camera.main.WorldToScreenPoint(spider.movement.transform.position), touch);
				spider.scareProbability = float.MaxValue;
				h.Run("move 400 250");
				float before = distance(), nearest = before;
				// Each "wait 0" step samples the distance from the touch. The nearest distance
				// must fall below 65% of the start, for example from 200 px to under 130 px.
				for (int i = 0; i < 240; i++) { h.Run("wait 0"); nearest = Math.Min(nearest, distance()); }
				Assert.True(nearest < 0.65f * before, before + " -> " + nearest);
				Attack(h, true);
				Assert.Equal(10, spider.GetCreatureTypeId());
				Assert.Equal(1, Pref("SnakeTypeCaught[10]"));
				Assert.Contains(h.Lines, l => l.StartsWith("Attempting async send of message 1:"));
			}
		}

		[Fact]
		public void ProvocationOpensTheSnakesMouthAsTheFightBegins()
		{
			using (Harness h = Play(Game.levelIdNorthAmerica))
			{
				AnimationState mouth = Reach(h).snakeAni["Open"];
				Assert.True(mouth.enabled && mouth.speed > 0);
			}
		}

		[Fact]
		public void EventsAreLinkedOnlyToActiveEnabledSuccessors()
		{
			using (Harness h = Play(Game.levelIdNorthAmerica))
			{
				EncounterControl control = Object.FindObjectOfType<EncounterControl>();
				SnakeEvent off = control.events[2];
				off.enabled = false;
				// All links are cleared so that Initialize rebuilds them from nothing.
				foreach (SnakeEvent e in control.events) e.snakeLinks = e.spiderLinks = new SnakeEvent[0];
				control.Initialize();
				Assert.DoesNotContain(off, control.events.SelectMany(e => e.snakeLinks.Concat(e.spiderLinks)));
				// The disabled event is never a successor, but it still gets links of its own.
				Assert.NotEmpty(off.snakeLinks);
			}
		}

		[Fact]
		public void TheTreasureTotalAchievementStaysCompleteAfterItsTenthTreasure()
		{
			// A null path keeps prefs in memory only, so this test writes no file.
			PlayerPrefs.FilePath = null;
			var total = new TreasuresTotalAchievement("TreasureTotal10", 10, "Found 10 treasures in total", "caught10", 20);
			PlayerPrefs.SetInt("TreasureQuestsCompleted[2]", 9);
			// 9 of 10 treasures gives 0.9. 11 gives a ratio capped at 1.
			Assert.Equal(0.9f, total.ComputeRatio(), 3);
			PlayerPrefs.SetInt("TreasureQuestsCompleted[2]", 11);
			Assert.Equal(1, total.ComputeRatio());
		}

		[Fact]
		public void TheCoinWaterfallShowsEveryCoinPictureAndCopesWithASingleOne()
		{
			foreach (int pictures in new[] { 1, 3 })
			{
				var coins = new CoinWaterfall(Art.Textures("coin", pictures), new Rect(0, 0, 100, 100));
				coins.Initialize(40);
				// Only the draws added after this index are checked, so earlier GUI draws do not
				// count.
				int from = GUI.ThisFrame.Count;
				// Forty steps of 0.05 s cover 2 s of the waterfall, long enough for every picture
				// to appear.
				for (float t = 0; t < 2; t += 0.05f) coins.DrawWaterfall(t, 10);
				Assert.Equal(Enumerable.Range(0, pictures).Select(i => "coin" + i), GUI.ThisFrame.Skip(from).Select(d => d.texture).Distinct().OrderBy(n => n));
			}
		}

		// Creatures met again, their sounds and the camera's turn to a creature's anchor.

		static CameraControl Walker => Object.FindObjectOfType<CameraControl>();
		static SnakeEvent[] Events => Object.FindObjectOfType<EncounterControl>().events;

		[Fact]
		public void EachCreaturesSoundsSitOnIt()
		{
			foreach (bool spider in new[] { false, true })
				using (Harness h = Play(Game.levelIdNorthAmerica))
				{
					Walker.encounter = Events.First(e => e.isSpiderEvent == spider);
					h.Run("wait 0");
					Creature c = Walker.encounter.snake;
					// One frame after the encounter is chosen, the creature's media object must
					// sit exactly on it.
					Assert.True(((Component)Field(c, "mediaInstance")).transform.position == c.transform.position);
				}
		}

		[Fact]
		public void ASnakeStrikingAgainAfterAFleePlaysItsBiteSoundAgain()
		{
			using (Harness h = Play(Game.levelIdNorthAmerica))
			{
				Creature c = Reach(h);
				c.scareProbability = 0;
				AudioSource bite = ((SnakeMedia)Field(c, "mediaInstance")).scareEffectSoundBite;
				// The first strike plays the bite sound once. Releasing and pressing again leads
				// to a second strike, which must play it again.
				Until(h, () => bite.PlayCount == 1);
				h.Run("release", Aim);
				Attack(h, false);
				Assert.Equal(2, bite.PlayCount);
			}
		}

		[Fact]
		public void ASnakeWithoutATongueClipEndsItsFightCleanly()
		{
			using (Harness h = Play(Game.levelIdNorthAmerica))
			{
				// The Animation indexer returns null for an unknown name, and Play only warns. The
				// fight must log no line from Debug.LogException, which starts with "Exception:".
				foreach (SnakeControl s in Events[0].prefabs) s.toungeAniName = "Tongue";
				Reach(h);
				Attack(h, false);
				Assert.DoesNotContain(h.Lines, l => l.StartsWith("Exception:"));
			}
		}

		[Fact]
		public void AKeptCreatureSpawnedAgainStartsAtNoRisk()
		{
			using (Harness h = Play(Game.levelIdNorthAmerica))
			{
				Creature c = Reach(h);
				Attack(h, false);
				SnakeEvent e = Player.GetEncounter();
				// With no prefabs left, Spawn can only reuse the creature the event still holds.
				e.prefabs = new Creature[0];
				Tap(h, Continue);
				e.Spawn();
				Assert.Same(c, e.snake);
				Assert.Equal((0f, 0f), (c.GetRiskAlpha(), (float)Field(c, "annoyance")));
			}
		}

		[Fact]
		public void AFirstDrawOfASpiderWhereNoneIsLinkedTakesASnake()
		{
			using (Harness h = Play(Game.levelIdNorthAmerica))
			{
				Walker.skipFirst = true;
				// A snake chance of 0 would draw a spider, but with no spider links the first draw
				// must fall back to a snake of type 0 or 1.
				Walker.snakeChance = 0;
				Walker.encounter.spiderLinks = new SnakeEvent[0];
				Assert.Contains(Reach(h).GetCreatureTypeId(), new[] { 0, 1 });
			}
		}

		[Fact]
		public void TheCameraTurnsTheShortWayToACreaturesAnchor()
		{
			using (Harness h = Play(Game.levelIdNorthAmerica))
			{
				Walker.useBezierSpace = true;
				h.Run("wait 0");
				Transform cam = Walker.transform, anchor = new GameObject("Anchor").transform;
				// The camera faces yaw 10 and the anchor yaw 350. The short turn passes through 0,
				// so the camera's angle from world forward peaks at about 10°. The long way round
				// would pass 180°.
				cam.rotation = Quaternion.Euler(0, 10, 0);
				anchor.position = cam.position;
				anchor.rotation = Quaternion.Euler(0, 350, 0);
				Creature c = Walker.encounter.snake;
				c.cameraAnchor = anchor;
				float widest = 0;
				h.Run(Aim);
				for (int i = 0; i < 1800 && State(c) != "Begun"; i++) { h.Player.Frames(1); widest = Math.Max(widest, Vector3.Angle(cam.forward, Vector3.forward)); }
				Assert.Equal("Begun", State(c));
				Assert.InRange(widest, 9.9f, 10.1f);
				Assert.True(Vector3.Angle(cam.forward, anchor.forward) < 0.1f);
			}
		}

		// Money for a level's end.
		[Fact]
		public void EachContinentsMaximumScoreEarnsItsFullLevelAward()
		{
			using (Harness h = Launch(new GameCenterStandIn()))
			{
				int[] baseAwards = { 14, 24, 36, 57, 96 };
				for (int continent = 0; continent < baseAwards.Length; continent++)
				{
					Game.InitSinglelane(continent);
					Game.AwardPoints(Game.GetLevelMaxScore(continent + 1));
					// The award at the maximum score must lie between the base and base / 0.95.
					// For 96 that allows 96 to about 101.
					Assert.InRange(Game.LevelCompletedMoneyAward(), baseAwards[continent], baseAwards[continent] / 0.95f);
				}
			}
		}
	}
}
