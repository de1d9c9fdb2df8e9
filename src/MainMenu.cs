/*
 * Runs the main menu: it builds the story, stats, credits, play, Facebook-like and spider-unlock
 * buttons and routes clicks to scene changes or the shop. A scene change first asks Game to
 * prepare the scene, then starts the fade-out, and MenuUpdate loads the prepared scene once the
 * fade completes. OnGUI dims the buttons under the shop overlay and then draws the fade-in and
 * fade-out layers on top.
 */
using UnityEngine;

public class MainMenu : MenuScreen {

	public Texture backgroundTex;

	public Texture2D splashTex;

	public Texture2D btn1_normal, btn1_pressed;
	public Texture2D btn2_normal, btn2_pressed;
	public Texture2D btn3_normal, btn3_pressed;
	public Texture2D btn4_normal, btn4_pressed;
	public Texture2D unlockSpiderBtn_normal, unlockSpiderBtn_pressed;
	public Texture2D unlockSpiderOverlayText;

	private TextRenderer text;
	public Texture2D facebookTex;
	public Texture2D coinTex;

	// facebook share button background
	Texture2D facebookBtnBgTex;

	Texture2D fadeInTex;

	Button storyBtn, statsBtn, creditsBtn, playBtn, facebookBtn, spidersBtn;

	/// <summary>
	/// A one-shot flag, set elsewhere. It is cleared in Start so that later visits fade in from
	/// black.
	/// </summary>
	public static bool cameFromSplashScreen = false;

	public ShopOverlay shop;

	protected override void Start() {
		base.Start ();

		CreateButtons ();

		// A half-transparent black texture used behind the Facebook prompts.
		facebookBtnBgTex = CreateTexture (new Color(0f, 0f, 0f, 0.5f));

		Debug.Log("Came from splash screen: " + cameFromSplashScreen);
		fadeInTex = blackTexture;
		// Coming from the splash screen, the menu fades in from the splash image over 1 s instead
		// of from black.
		if (cameFromSplashScreen) {
			fadeInTex = splashTex;
			sceneFadeInDuration = 1f;
			cameFromSplashScreen = false;
		}
		DeviceFeatures.likedThisSession = false;
		Game.CurrentMenuLoop.PlayLoop ();

		text = Game.GetInstance ().text;
	}

	void ClickedSpidersButton() {
		shop.ShowAndRequestProductId(InAppPurchases.spidersId);
	}

	void ClickedShareButton() {
		ServerLog.LogClickedShareButton ();
		DeviceFeatures.ClickedShareButton ();
	}

	void ClickedStoryButton() {
		ServerLog.LogClickedStoryButton ();
		// Marks both the story and the intro as seen, so Play later goes straight to level select
		// and the level selector skips the intro.
		Persistent.SetShownStory (true);
		Persistent.SetShownIntro (true);
		Game game = Game.GetInstance ();
		game.PrepareScene (Game.GetStoryName ());
		sceneFadeOutTimer = 0f;
	}

	void ClickedStatsButton() {
		ServerLog.LogClickedStatsButton ();
		Game game = Game.GetInstance ();
		game.PrepareScene (Game.GetStatsName ());
		sceneFadeOutTimer = 0f;
	}

	void ClickedCreditsButton() {
		ServerLog.LogClickedCreditsButton ();
		Game game = Game.GetInstance ();
		game.PrepareScene (Game.GetCreditsName ());
		sceneFadeOutTimer = 0f;
	}

	void ClickedPlayButton() {
		ServerLog.LogClickedPlayButton();
		Game game = Game.GetInstance ();
		game.InitLevelSelect ();
		// On the first Play the story scene runs instead of level select. Either way the level
		// select is initialised first.
		if (!Persistent.HasShownStory ()) {
			Persistent.SetShownStory(true);
			game.PrepareScene (Game.GetStoryName ());
			sceneFadeOutTimer = 0f;
		}
		else {
			game.PrepareScene (Game.GetLevelSelectName());
			sceneFadeOutTimer = 0f;
		}		
	}

	void CreateButtons() {
		float paddingY = 8;

		Rect storyRect	= Rez.RectFrom480x320Bordered(28f, 265f+paddingY, 92f, 37f, true, true);
		Rect statsRect	= Rez.RectFrom480x320Bordered(133f, 265f+paddingY, 92f, 37f, true, true);
		Rect crdtRect	= Rez.RectFrom480x320Bordered(238f, 265f+paddingY, 92f, 37f, true, true);
		Rect playRect	= Rez.RectFrom480x320Bordered(342f, 260f+paddingY, 111f, 44f, true, true);
		Rect facebookRect = Rez.RectFrom480x320Bordered(164, 224f+paddingY, 156, 32, true, true);

		float spidersW = 82.875f, spidersH = 33f;
		// Centres the spider button on x = 397.5, so its left edge is at 397.5 - 41.4375 =
		// 356.0625.
		float spidersX = 397.5f - spidersW/2f;
		float spidersY = 72;
		Rect spidersRect = Rez.RectFrom480x320Bordered(spidersX, spidersY, spidersW, spidersH, true, true);

		storyBtn	= new Button(storyRect);
		statsBtn	= new Button(statsRect);
		creditsBtn	= new Button(crdtRect);
		playBtn		= new Button(playRect);
		// These buttons get visibility predicates, so they are active only while their offers
		// apply.
		facebookBtn	= new Button(facebookRect, ShowFacebookLikeButton);
		spidersBtn = new Button(spidersRect, ShowUnlockSpiders);
		SetDefaultButtons(storyBtn, statsBtn, creditsBtn, playBtn, facebookBtn, spidersBtn);
	}

	bool ShowUnlockSpiders() {
		return !ShopOverlay.HasBoughtSpiders();
	}

	bool ShowFacebookLikeButton() {
		// Hidden after a like and while a like attempt is in progress. During an attempt, OnGUI
		// shows a waiting message instead.
		return !Persistent.HasFacebookLiked() && !DeviceFeatures.attemptingLike;
	}

	protected override void ButtonClicked(Button btn) {
		Game.GetInstance ().PlayButtonRelease ();
		
		if (btn == storyBtn) { ClickedStoryButton (); }
		if (btn == statsBtn) { ClickedStatsButton (); }
		if (btn == creditsBtn) { ClickedCreditsButton (); }
		if (btn == playBtn) { ClickedPlayButton (); }
		if (btn == facebookBtn) { ClickedShareButton (); }
		if (btn == spidersBtn) { ClickedSpidersButton(); }
	}

	protected override void MenuUpdate() {
		// Once the fade-out has finished, the scene prepared by the click handler is loaded.
		if (sceneFadeOutTimer > sceneFadeOutDuration) {
			Game.GetInstance ().LoadPreparedScene ();
		}

		// An open shop takes the input from the menu buttons.
		if (shop.enabled) {
			return;
		}

		CheckDefaultButtons ();
	}

	void OnGUI() {
		if (Event.current.type != EventType.Repaint) {
			return;
		}

		// draw background
		GUI.DrawTexture(Rez.RectCoveringCanvas(), backgroundTex);

		// draw buttons
		float shopOpacity = shop.ComputeOpacity();
		float overlayOpacity = Mathf.Max(shopOpacity);
		Color originalColor = GUI.color;
		GUI.color = new Color(1f, 1f, 1f, 1f - overlayOpacity);

		DrawButton (storyBtn, btn1_pressed, btn1_normal);
		DrawButton (statsBtn, btn2_pressed, btn2_normal);
		DrawButton (creditsBtn, btn3_pressed, btn3_normal);
		DrawButton (playBtn, btn4_pressed, btn4_normal);
		
		if (ShowUnlockSpiders()) {
			float unlockOverlayTextW = 147f;
			float unlockOverlayTextX = 480f - unlockOverlayTextW;
			float unlockOverlayTextH = 56f;
			float unlockOverlayTextY = 0f;
			Rect unlockOverlayTextRect = Rez.RectFrom480x320Bordered(unlockOverlayTextX, unlockOverlayTextY, unlockOverlayTextW, unlockOverlayTextH, true, true);
			GUI.DrawTexture(unlockOverlayTextRect, unlockSpiderOverlayText);
			DrawButton (spidersBtn, unlockSpiderBtn_pressed, unlockSpiderBtn_normal);
		}

		if (ShowFacebookLikeButton ()) {
			GUI.DrawTexture(facebookBtn.GetRect(), facebookBtnBgTex);
			
			float scale = Rez.BorderedScale();
			float iconWidth = 24 * scale;
			float iconHeight = 24 * scale;
			int award = DeviceFeatures.likeAward;
			Rect btnRect = facebookBtn.GetRect();
			Vector2 textAnchor = new Vector2(btnRect.x+76f*scale, btnRect.y+16f*scale);
			Rect textRect1 = text.DrawTextLineSmall(1f, textAnchor.x + iconWidth/2f, textAnchor.y,
			                                    0.098f * scale, "Like on Facebook", 0.5f, 1.1f);
			Rect textRect2 = text.DrawTextLineSmall(1f, textRect1.x + textRect1.width/2f, textAnchor.y,
			                                    0.098f * scale, "and get " + award, 0.5f, 0f);
			Rect iconRect = new Rect(textRect1.x - iconWidth - 4f * scale, (textRect1.y + textRect2.y + textRect2.height) / 2f - iconHeight / 2f, iconWidth, iconHeight);
			GUI.DrawTexture(iconRect, facebookTex);

			float coinWidth = 12 * scale;
			float coinHeight = 12 * scale;
			Rect coinRect = textRect2;
			float coinX = coinRect.x + coinRect.width + 1f * scale;
			float coinY = coinRect.y + coinRect.height/2f - coinHeight/2f+0.5f*scale;
			GUI.DrawTexture(new Rect(coinX, coinY, coinWidth, coinHeight), coinTex);
		}
		else if (DeviceFeatures.attemptingLike) {
			Rect facebookTryingRect = Rez.RectFrom480x320Bordered (128f, 220f, 224f, 24f, true, true);
			GUI.DrawTexture(facebookTryingRect, facebookBtnBgTex);
			float scale = Rez.BorderedScale();
			Vector2 anchor = Rez.Vector2From480x320(240f, 232f, true, true, true);
			text.DrawTextLineSmall(1f, anchor.x, anchor.y, 0.098f * scale, "Attempting to Like on Facebook...", 0.5f, 0.5f);
		}
		
		GUI.color = originalColor;

		TryDrawFadeOverlay(0.75f * overlayOpacity, blackTexture);
		shop.TryDrawOverlay();

		Rect coveringRect = Rez.RectCoveringCanvas();
		float fadeInParam = Mathf.Clamp01(sceneFadeInTimer / sceneFadeInDuration);
		// The fade-in layer starts fully opaque and clears as sceneFadeInTimer reaches
		// sceneFadeInDuration. Its texture is the splash image or black.
		TryDrawFadeOverlay (1f - fadeInParam, fadeInTex, coveringRect);

		float fadeOutParam = Mathf.Clamp01(sceneFadeOutTimer / sceneFadeOutDuration);
		// Drawn last so the fade-out to black covers everything, including the shop.
		TryDrawFadeOverlay (fadeOutParam, blackTexture);
	}

	void LoadLevel(string levelName) {
		Application.LoadLevel (levelName);
		Resources.UnloadUnusedAssets ();
	}
}
