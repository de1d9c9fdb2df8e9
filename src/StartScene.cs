/*
 * Runs the splash scene. On start it applies the inspector's reset flags to stored player data. It
 * then either jumps straight to the main menu, or, when a hold-splash request was stored, clears
 * that request and shows the splash until 5 seconds have passed or a key is pressed. OnGUI paints
 * a black full-screen layer under the background image.
 */
using UnityEngine;

public class StartScene : MonoBehaviour
{
	private Texture2D blackTexture;
	
	public bool resetAllData = false;
	public bool resetShownDialogs = false;
	public bool resetMoney = false;
	public bool resetLevelUnlocks = false;
	public bool resetHighscores = false;
	public bool resetPerfectPlays = false;
	public bool resetCompletedPlays = false;
	public bool resetSnakeTypesCaught = false;
	public bool resetReactionTime = false;
	public bool resetBittenCount = false;
	public bool resetSnakeEncounters = false;
	public bool resetStarRating = false;
	public bool resetFacebookLiked = false;
	public bool resetHoldSplash = false;
	public bool resetContinentPrices = false;
	public bool resetTreasureQuest = false;
	public bool resetRemovedAds= false;
	public bool resetSpidersUnlocked= false;
	public bool resetSpiderInfoShown= false;

	public Texture backgroundTex = null;

	private void Start()
	{
		Cfg.TryDetectResolution();
		blackTexture = MenuScreen.CreateBlackTexture();
		MainMenu.cameFromSplashScreen = true;
		
		// All PlayerPrefs are cleared first; any individual resets below still run if their flags
		// are set.
		if (resetAllData) { PlayerPrefs.DeleteAll(); }
		
		if (resetPerfectPlays) { Persistent.ResetPerfectPlays(); }
		if (resetCompletedPlays) { Persistent.ResetCompletedPlays(); }
		// One flag clears both the intro and the story shown markers.
		if (resetShownDialogs) { Persistent.SetShownIntro(false); }
		if (resetShownDialogs) { Persistent.SetShownStory(false); }
		if (resetMoney) { Persistent.ResetMoney(); }
		if (resetLevelUnlocks) { Persistent.ResetLevelUnlocks(); }
		if (resetHighscores) { Persistent.ResetHighscores(); }
		if (resetSnakeTypesCaught) { Persistent.ResetSnakeTypesCaught(); }
		
		if (resetReactionTime) { Persistent.ResetBestReactionDelay(); }
		if (resetBittenCount) { Persistent.ResetSnakeBites(); }
		if (resetSnakeEncounters) { Persistent.ResetSnakeEncounters(); }
		if (resetStarRating) { Persistent.ResetDisplayedRating(); }
		if (resetFacebookLiked) { Persistent.ResetFacebookLiked(); }
		if (resetHoldSplash) { Persistent.ResetHoldSplashScreen(); }
		if (resetContinentPrices) { Persistent.ResetContinentPrices(); }
		if (resetTreasureQuest) { TreasureQuests.ResetQuests(); }
		if (resetRemovedAds) { Persistent.ResetRemovedAdvertisement(); }
		if (resetSpidersUnlocked) { Persistent.ResetSpiderUnlocks(); }
		if (resetSpiderInfoShown) { Persistent.ResetLastShownSpiderInfo(); }
		
		// With no stored hold request the splash is skipped; with one, the request is cleared so
		// it applies to this launch only.
		if (!Persistent.GetHoldSplashScreen())
		{
			Application.LoadLevel(Game.GetMainMenuName());
			return;
		}
		
		Persistent.SetHoldSplashScreen(false);
	}

	private void Update()
	{
		// Time.time counts from the start of the game, not the scene, so the 5 s include startup
		// time.
		if ((Time.time > 5) || Input.anyKeyDown)
		{
			Application.LoadLevel(Game.GetMainMenuName());
		}
	}

	private void OnGUI()
	{
    // Black covers the whole screen, so any area outside the canvas rect stays black behind the
    // background.
    GUI.DrawTexture(Rez.RectCoveringEntireScreen(), blackTexture);
    GUI.DrawTexture(Rez.RectCoveringCanvas(), backgroundTex);
	}
}
