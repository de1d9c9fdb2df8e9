/*
 * Follows two launches in one Harness. On the first, Play after splash and menu shows Story and
 * sets HasShownStoryFlag. On the second, Play goes straight to LevelSelect.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		// Play button of the main menu, in screen pixels from the bottom-left.
		const string TapPlay = "tap 397 30";

		[Fact]
		public void SplashThenMenuThenPlayShowsStoryFirstAndLevelSelectOnTheNextLaunch()
		{
			using (var h = new Harness())
			{
				h.Launch().Run("wait 4");
				Assert.Equal(new[] { "Splash" }, h.Scenes);
				h.Run("wait 2", TapPlay, "wait 3");
				Assert.Equal(new[] { "Splash", "MainMenu", "Story" }, h.Scenes);
				Assert.Equal(1, PlayerPrefs.GetInt("HasShownStoryFlag"));
				Assert.Equal(0, PlayerPrefs.GetInt("HoldSplashScreen"));
				// Exactly one Game object exists after the scene changes.
				Assert.Single(Object.FindObjectsOfType(typeof(Game)));

				// h.Scenes still holds the first launch's scenes, so the second launch's scenes
				// are appended.
				h.Launch().Run("wait 1", TapPlay, "wait 3");
				Assert.Equal(new[] { "Splash", "MainMenu", "Story", "Splash", "MainMenu", "LevelSelect" }, h.Scenes);
			}
		}
	}
}
