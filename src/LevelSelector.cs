/*
 * Drives the continent level-select menu: it builds hit-rect buttons for five continents, the
 * world tour, back, shop and remove-ads, then draws them with badges, star ratings, highscores,
 * difficulty labels, friend scores and the coin balance. Input is polled in MenuUpdate and is
 * blocked while a rating, shop, info or preview overlay is enabled. OnGUI dims the base UI by the
 * strongest overlay opacity before the overlays draw on top. A click either fades out to a level
 * or opens the preview. The shared sceneFadeOutTimer then decides whether MenuUpdate leaves for
 * that level or for the main menu.
 */
using UnityEngine;


public class LevelSelector : MenuScreen {

	public Texture2D backButton_normal, backButton_pressed;
	public Texture2D shopButtonGrayed_normal, shopButtonGrayed_pressed;
	public Texture2D shopButtonHighlight_normal, shopButtonHighlight_pressed;
	public Texture2D adverts_normal, adverts_pressed;

	public Texture backgroundTex;

	private TextRenderer text;
	/// <summary>
	/// Chosen when the fade-out starts and read by MenuUpdate once the fade ends: true goes to the
	/// selected level, false goes back to the main menu.
	/// </summary>
	bool fadeOutToContinent;

	/// <summary>
	/// Each array is read as [normal, pressed, locked normal, locked pressed], so it needs at least
	/// four entries.
	/// </summary>
	public Texture2D[] northAmericaButtons, southAmericaButtons, africaButtons, asiaButtons, australiaButtons, worldTourButtons;
	public Texture2D[] starsTextures;
	public Texture2D northAmericaBadge, southAmericaBadge, africaBadge, asiaBadge, australiaBadge;
	public Texture2D[] worldTourBadges;

	public Texture2D treasureMapIcon;
	public Texture2D spiderOverlay;

	public ShopOverlay shop;
	public SpiderInfoOverlay info;
	public LevelPreview preview;
	public RatingOverlay ratings;

	public Texture2D coinTex;

	private Button northAmericaBtn, southAmericaBtn, africaBtn, asiaBtn, australiaBtn, worldTourBtn, backBtn, shopBtn, removeAdsBtn;
	/// <summary>
	/// Filled at zero-based index (continent id minus one), so GetContinentPrice expects that index
	/// and not the level id.
	/// </summary>
	static int[] continentPrices = new int[Game.maxContinentId + 1];
	static int[] spiderPrices = new int[] {1000, 1500, 2000, 2500, 3000};

	/// <summary>
	/// Badge corners indexed by level id, with index 0 used by the world tour. Values are in a
	/// doubled 960x640 grid and are halved by MakeRect and BadgePosition.
	/// </summary>
	static int[] badgeLeftCorners = new int[] {23, 7, 33, 347, 547, 593};
	static int[] badgeBottomCorners = new int[] {21, 459, 173, 273, 449, 153};

	/// <summary>
	/// Dividing by 510 instead of 255 halves every channel, giving roughly (0.30, 0.28, 0.22, 0.5):
	/// a dimmer, half-transparent tint.
	/// </summary>
	private Color friendWorseColor = new Color(152f, 142.5f, 111f, 255f) / 510f;
	public Color[] difficultyFontColors = new Color[5];
	public string[] difficultyTexts = new[] {"Very Easy", "Easy", "Medium", "Hard", "Very Hard"};
	
	protected override void Start () {
		base.Start ();
		CreateButtons ();
		Game.CurrentMenuLoop.PlayLoop ();
		Game game = Game.GetInstance ();
		game.TryUpdateLeaderboards();
		text = game.text;
		// Runs after CreateButtons and after text is assigned, so both are set before the first
		// MenuUpdate and OnGUI.
		UpdateContinentPrices ();
	}

	static void UpdateContinentPrices() {
		// Seeds prices from locally stored values first. The asynchronous fetch afterwards may
		// replace them later.
		foreach (int id in Game.ContinentLevelIds) {
			int index = id - 1;
			bool proOnly = Game.proVersion;
			int price = Persistent.GetContinentPrice(index, proOnly);
			continentPrices[index] = price;
		}

		Game.GetInstance().AsyncTryFetchContinentPrices();
	}

	public static int GetContinentPrice(int continentId) {
		return continentPrices [continentId];
	}

	public static int GetSpiderPrice(int continentId) {
		return spiderPrices [continentId];
	}

	protected override void MenuUpdate() {
		// Once the fade-out has run its full duration, this leaves the scene in the direction
		// recorded in fadeOutToContinent.
		if (sceneFadeOutTimer > sceneFadeOutDuration) {
			if (fadeOutToContinent) {
				GoToContinent();
			}
			else {
				Game.GetInstance().GoToMainMenu(false);
			}
		}

		// NegativeInfinity means no fade-out is in progress. Clicks set the timer to 0, and after
		// that all input is ignored.
		if (sceneFadeOutTimer != float.NegativeInfinity) {
			return;
		}

		// Animated even while the overlay is enabled, so it keeps playing while the buttons below
		// are blocked.
		ratings.UpdateAnimation();

		// Any open overlay takes the input, so the menu buttons are only checked when none is
		// enabled.
		if (ratings.enabled) {
			return;
		}

		if (shop.enabled) {
			return;
		}

		if (info.enabled) {
			return;
		}

		if (preview.enabled) {
			return;
		}

		CheckDefaultButtons ();
	}

	protected override void ButtonClicked(Button btn) {
		Game.GetInstance().PlayButtonRelease();

		// Continents map to level ids 1 to 5, and the world tour passes 0.
		if (btn == northAmericaBtn) {
			ClickedLevel(1);
		}
		if (btn == southAmericaBtn) {
			ClickedLevel(2);
		}
		if (btn == africaBtn) {
			ClickedLevel(3);
		}
		if (btn == asiaBtn) {
			ClickedLevel(4);
		}
		if (btn == australiaBtn) {
			ClickedLevel(5);
		}
		if (btn == worldTourBtn) {
			ClickedLevel(0);
		}

		if (btn == backBtn) {
			ClickedBackButton();
		}

		if (btn == shopBtn) {
			ClickedShopButton();
		}
		
		if (btn == removeAdsBtn) {
			ClickedRemoveAdsButton();
		}
	}

	void ClickedBackButton() {
		fadeOutToContinent = false;
		sceneFadeOutTimer = 0f;
	}

	void ClickedShopButton() {
		shop.Show();
	}

	void ClickedLevel(int levelId) {
		// An unlocked level starts straight away. A locked one opens the preview for that level
		// instead.
		bool unlocked = Persistent.IsLevelUnlocked (levelId);
		if (unlocked) {
			FadeToLevel (levelId);
		} else {
			preview.Show (levelId);
		}
	}

	void ClickedRemoveAdsButton() {
		// Nothing is requested if ads are already removed or if a purchase is still pending.
		if (Persistent.HasRemovedAdvertisement()) {
			return;
		}
		if (InAppPurchases.IsAwaitingPurchases()) {
			return;
		}
		
		InAppPurchases.RequestUnlockablePurchase(InAppPurchases.removeAdsId);
	}

	/// <summary>
	/// Inputs are in the doubled 960x640 grid and are halved into 480x320 space. For example, (7,
	/// 543, 360, 100) becomes (3.5, 271.5, 180, 50).
	/// </summary>
	protected Button MakeButton(float x, float y, float w, float h) {
		return new Button(Rez.RectFrom480x320Bordered(x / 2f, y / 2f, w / 2f, h / 2f, true, false));
	}

	void CreateButtons() {
		northAmericaBtn	= MakeButton(7, 543, 360, 100);
		southAmericaBtn	= MakeButton(33, 257, 360, 100);
		africaBtn		= MakeButton(347, 357, 360, 100);
		asiaBtn			= MakeButton(547, 533, 360, 100);
		australiaBtn	= MakeButton(593, 237, 360, 100);
		worldTourBtn	= MakeButton(448, 95, 484, 65);

		Rect backRect = Rez.RectFrom480x320Bordered(5, 5, 32, 32, true, true);
		backBtn	= new Button(backRect);

		float shopW = 97.5f, shopH = 19f;
		// Centres the shop button horizontally: 240 - 97.5/2 = 191.25.
		float shopX = 480f/2f - shopW/2f, shopY = 4f;
		Rect shopRect = Rez.RectFrom480x320Bordered(shopX, shopY, shopW, shopH, true, true);
		shopBtn	= new Button(shopRect);
		
		float removeW = 140f, removeH = 19.5f;
		float removeX = 228f, removeY = 2;
		Rect removeRect = Rez.RectFrom480x320Bordered(removeX, removeY, removeW, removeH, true, true);
		// The predicate passed here decides whether the button is active.
		removeAdsBtn = new Button(removeRect, IsRemoveAdsButtonEnabled);

		// Registers every button with the base class, which CheckDefaultButtons then polls.
		SetDefaultButtons(northAmericaBtn, southAmericaBtn, africaBtn, asiaBtn, australiaBtn, worldTourBtn, shopBtn, removeAdsBtn, backBtn);
	}

	bool IsRemoveAdsButtonEnabled() {
		return false;
	}

	void OnGUI() {
		// Drawing happens only on Repaint, so layout and input events do no work here.
		if (Event.current.type != EventType.Repaint) {
			return;
		}

		// draw background
		GUI.DrawTexture(Rez.RectCoveringCanvas(), backgroundTex);

		// draw buttons
		float previewOpacity = preview.ComputeOpacity();
		float shopOpacity = shop.ComputeOpacity();
		float infoOpacity = info.ComputeOpacity();
		// The strongest open overlay sets how faded the base UI is. At opacity 1, buttons are
		// drawn fully transparent.
		float overlayOpacity = Mathf.Max(shopOpacity, previewOpacity, infoOpacity);
		Color originalColor = GUI.color;
		GUI.color = new Color(1f, 1f, 1f, 1f - overlayOpacity);


		DrawButton(backBtn, backButton_pressed, backButton_normal);
		


		float spiderFigureWidth = 207.5f;
		float spiderFigureX = 480f/2f - spiderFigureWidth/2f;

		Rect spiderFigureRect = Rez.RectFrom480x320Bordered(spiderFigureX, 0, spiderFigureWidth, 105.5f, true, true);
		GUI.DrawTexture(spiderFigureRect, spiderOverlay);


		DrawButton(shopBtn, shopButtonGrayed_pressed, shopButtonGrayed_normal);
		float shopHighlightPeriod = 2.5f;
		// A sine with a 2.5 s period, clamped to 0..1. The highlight peaks at t=0.625 s and stays
		// hidden for the second half of each period, while the sine is negative.
		float shopHighlightOpacity = Mathf.Clamp01(Mathf.Sin(2f*Mathf.PI*Time.time / shopHighlightPeriod));
		// The highlight alpha is multiplied by the overlay fade, so it disappears together with
		// the rest of the UI.
		GUI.color = new Color(1f, 1f, 1f, (1f - overlayOpacity) * shopHighlightOpacity);
		DrawButton(shopBtn, shopButtonHighlight_pressed, shopButtonHighlight_normal);
		GUI.color = new Color(1f, 1f, 1f, 1f - overlayOpacity);
		
		if (IsRemoveAdsButtonEnabled()) {
			DrawButton(removeAdsBtn, adverts_pressed, adverts_normal);
		}
		// Badges and continent buttons are drawn after the colour is restored, so they are not
		// faded by the overlays.
		GUI.color = originalColor;
		
		// draw badges
		DrawContinentBadge (Game.levelIdNorthAmerica, northAmericaBadge);
		DrawContinentButton(91, 486, Game.levelIdNorthAmerica, northAmericaButtons, northAmericaBtn);

		DrawContinentBadge (Game.levelIdSouthAmerica, southAmericaBadge);
		DrawContinentButton(117, 200, Game.levelIdSouthAmerica, southAmericaButtons, southAmericaBtn);

		DrawContinentBadge (Game.levelIdAfrica, africaBadge);
		DrawContinentButton(431, 300, Game.levelIdAfrica, africaButtons, africaBtn);
		
		DrawContinentBadge (Game.levelIdAsia, asiaBadge);
		DrawContinentButton(631, 476, Game.levelIdAsia, asiaButtons, asiaBtn);
		
		DrawContinentBadge (Game.levelIdAustralia, australiaBadge);
		DrawContinentButton(677, 180, Game.levelIdAustralia, australiaButtons, australiaBtn);
		
		DrawWorldTourBadge();
		
		DrawWorldTourButton();

		DrawCurrentMoney();

		// A black dim at 75% of the overlay opacity, drawn under the overlays themselves. Each
		// overlay's TryDraw call handles its own visibility.
		TryDrawFadeOverlay(0.75f * overlayOpacity, blackTexture);
		ratings.TryDrawOverlay();
		info.TryDrawOverlay();
		preview.TryDrawOverlay();
		shop.TryDrawOverlay();
		DrawBlackOverlay();
	}

	void DrawCurrentMoney() {
		float text_scale = Rez.BorderedScale();

		Vector2 anchor = Rez.Vector2From480x320(2f, 2f, false, true, true);

		int money = Persistent.GetMoney();
		// The group format inserts thousands separators, so 12345 becomes "12,345" with the
		// separator of the current culture.
		string moneyText = string.Format("{0:#,##0}", money);
		float coinWidth = 14 * text_scale;
		float coinHeight = 14 * text_scale;
		// Text is anchored one coin-width left of the anchor. The coin is then placed just to the
		// right of the returned text rect and centred on its height.
		Rect moneyRect = text.DrawTextLineMedium(1f, anchor.x - coinWidth, anchor.y, 0.16f * text_scale, moneyText, 1f, 0f);
		float coinX = moneyRect.x + moneyRect.width + 1f * text_scale;
		float coinY = moneyRect.y + moneyRect.height/2f - coinHeight/2f+0.5f*text_scale;
		GUI.DrawTexture(new Rect(coinX, coinY, coinWidth, coinHeight), coinTex);
	}

	static Rect MakeRect(int x, int y, int w, int h) {
		// Halves the doubled-grid values and moves y down by half the height. For example, a badge
		// at (23, 21, 84, 84) becomes (11.5, 52.5, 42, 42).
		return Rez.RectFrom480x320Bordered(x / 2f, y / 2f + h / 2f, w / 2f, h / 2f, true, false);
	}

	void DrawWorldTourTitle(int titleIndex) {
		Rect r = MakeRect (112, 80, 0, 0);

		float scale = Rez.BorderedScale();
		string title = RatingOverlay.DisplayedWorldTourTitle();
		text.DrawTextLineMedium(1f, r.x, r.y, 0.15f * scale, title, 0f, 0f);
	}

	void DrawContinentBadge(int levelId, Texture2D badgeTex) {
		int rating = Persistent.GetDisplayedRating(levelId);
		Rect r = GetBadgeRect(levelId);
		DrawBadge(r, badgeTex);
		DrawStars(r, rating);

		int questState = TreasureQuests.GetQuestState();
		// The treasure map icon is shown only on the badge of the level the active quest points
		// at.
		if (questState != TreasureQuests.StateNone) {
			int questId = TreasureQuests.GetQuestLevelId();
			if (questId == levelId) {
				Rect mapRect = GetMapRect(levelId);
				GUI.DrawTexture(mapRect, treasureMapIcon);
			}
		}

		Game game = Game.GetInstance();
		string friendName = game.friendScoreNames[levelId];
		// A friend is shown only when a non-empty name is stored for this level. The base colour
		// marks a friend who beats your highscore, and ties use the dimmer colour.
		if (friendName != null && friendName.Length > 0) {
			int friendScore = game.friendScoreValues[levelId];
			int myScore = Persistent.GetHighscore(levelId);
			bool friendWins = friendScore > myScore;
			Color friendColor = friendWins ? text.BaseColor() : friendWorseColor;

			float scale = 0.5f * Rez.BorderedScale();
			string friendText = game.friendScoreNames[levelId];
			float friendX = r.x + r.width + 16f * scale;
			float friendY = r.y + r.height + 32f * scale;
			
			text.DrawTextLineSmall(friendColor, friendX, friendY, 0.175f * scale, friendText, 0f, 1f);
		}
	}

	void DrawContinentButton(int x, int y, int levelId, Texture2D[] buttonTexes, Button btn) {
		float scale = Rez.BorderedScale();

		bool locked = !Persistent.IsLevelUnlocked(levelId);
		// Selects entries 2 and 3 of the texture array when the level is locked, and 0 and 1
		// otherwise.
		int lockedOffset = locked ? 2 : 0;

		Rect buttonRect = MakeRect(x, y, 280, 39);
		Texture2D tex = buttonTexes[0 + lockedOffset];
		Texture2D pressedTex = buttonTexes[1 + lockedOffset];
		if (DisplayButtonPressed(btn)) {
			GUI.DrawTexture(buttonRect, pressedTex);
		} else {
			GUI.DrawTexture(buttonRect, tex);
		}

		// The highscore sits 266 grid units right of the button and 70 below, in doubled-grid
		// units before halving.
		int highscoreX = x + 265 + 1;
		int highscoreY = y - 62 - 8;
		Rect scoreRect = MakeRect(highscoreX, highscoreY, 280, 39);
		DrawHighscoreText(scoreRect.x, scoreRect.y, levelId);

		// Indexed by levelId - 1, so it expects continent ids 1 to 5 against the five difficulty
		// names.
		string difficultyText = string.Empty + difficultyTexts[levelId - 1];
		Color fontColor = OverlayScreen.DifficultyTint(levelId, text.BaseColor());
		float textRightX = buttonRect.x + buttonRect.width - 8f * scale;
		float textBottomY = buttonRect.y - 1f * scale;
		text.DrawTextLineSmall(fontColor, textRightX, textBottomY, 0.098f * scale, difficultyText, 1f, 1f);

		Game game = Game.GetInstance();
		string friendName = game.friendScoreNames[levelId];
		Rect badgeRect = GetBadgeRect(levelId);
		if (friendName != null && friendName.Length > 0) {
			int friendScore = game.friendScoreValues[levelId];
			int myScore = Persistent.GetHighscore(levelId);
			bool friendWins = friendScore > myScore;
			Color friendColor = friendWins ? text.BaseColor() : friendWorseColor;

			float halfScale = 0.5f * Rez.BorderedScale();
			// The friend's score value is written at the highscore column, vertically aligned with
			// the friend name under the badge.
			string friendText = game.friendScoreValues[levelId].ToString();
			float friendX = scoreRect.x;
			float friendY = badgeRect.y + badgeRect.height + 32f * halfScale;
			
			text.DrawTextLineSmall(friendColor, friendX, friendY, 0.210f * halfScale, friendText, 1f, 1f);
		}
	}

	private void DrawWorldTourBadge() {
		int numStarsPerBadge = starsTextures.Length;
		int rating = Persistent.GetDisplayedRating(Game.levelIdMultilane);
		// The rating is split into badges of starsTextures.Length stars each. With 3 star
		// textures, rating 4 gives badge 1 with 1 star, rating 3 gives badge 0 with 3 stars, and
		// rating 0 is clamped to badge 0 with no stars.
		int badgeIndex = Mathf.Max(0, Mathf.FloorToInt((float) (rating - 1) / numStarsPerBadge));
		int starsVisible = rating == 0 ? 0 : (rating - 1) % numStarsPerBadge + 1;

		Rect r = GetBadgeRect(Game.levelIdMultilane);
		DrawBadge(r, worldTourBadges[badgeIndex]);
		DrawStars(r, starsVisible);
		DrawWorldTourTitle(rating);
	}

	void DrawWorldTourButton() {
		bool locked = !Persistent.IsLevelUnlocked (Game.levelIdMultilane);
		int lockedOffset = locked ? 2 : 0;

		Rect btnRect = MakeRect (448, 30, 484, 65);
		Texture2D tex = worldTourButtons [0 + lockedOffset];
		Texture2D pressedTex = worldTourButtons [1 + lockedOffset];
		if (DisplayButtonPressed (worldTourBtn)) {
			GUI.DrawTexture (btnRect, pressedTex);
		} else {
			GUI.DrawTexture(btnRect, tex);
		}

		// The negative y places the world-tour highscore below the button's own row.
		Rect scoreRect = MakeRect (361, -44, 484, 65);
		DrawHighscoreText (scoreRect.x, scoreRect.y, 0);
	}

	void DrawBadge(Rect r, Texture2D badgeTex) {
		GUI.DrawTexture (r, badgeTex);
	}

	void DrawStars(Rect r, int numVisibleStars) {
		// A count of 0 draws nothing. Otherwise a count of n uses texture n-1, so n must not
		// exceed starsTextures.Length.
		if (numVisibleStars == 0) {
			return;
		}
		GUI.DrawTexture (r, starsTextures [numVisibleStars - 1]);
	}

	void DrawHighscoreText(float x, float y, int levelId) {
		float scale = 0.5f * Rez.BorderedScale();
		string highscoreText = Persistent.GetHighscore (levelId).ToString ();
		text.DrawTextLineMedium (1f, x, y, 0.2625f * scale, highscoreText, 1f, 1f);
	}
	
	public void FadeToLevel(int levelId) {
		// The game state is initialised before the fade starts, so it is ready when GoToContinent
		// runs.
		if (levelId != Game.levelIdMultilane) {
			Game.GetInstance().InitSinglelane(levelId - 1);
		}
		else {
			Game.GetInstance().InitMultilane();
		}
		
		fadeOutToContinent = true;
		sceneFadeOutTimer = 0f;
		
		// The menu music fades out in a quarter of the scene fade time.
		float fadeOutDuration = sceneFadeOutDuration / 4f;
		Game.CurrentMenuLoop.FadeLoop(0f, fadeOutDuration);
		ServerLog.LogFadeToLevel(levelId);
	}
	
	void GoToContinent() {
		// The first level entry plays the intro scene once and marks it as shown.
		if (!Persistent.HasShownIntro()) {
			Persistent.SetShownIntro(true);
			Cfg.LoadLevelClean(Game.GetIntroName());
		}
		else {
			Game.GetInstance().GoToContinent();
		}
	}

	public static Vector2 BadgePosition(int levelId) {
		int leftEdge = badgeLeftCorners[levelId];
		int bottomEdge = badgeBottomCorners[levelId];
		// Returns the badge centre, flipped so y counts from the top. For index 0: x = 11.5 + 21 =
		// 32.5 and y = 320 - 10.5 - 21 = 288.5.
		return new Vector2(leftEdge / 2f + 21f, 320f - bottomEdge / 2f - 21f);
	}

	static Rect GetBadgeRect(int levelId) {
		int leftEdge = badgeLeftCorners[levelId];
		int bottomEdge = badgeBottomCorners[levelId];
		return MakeRect (leftEdge, bottomEdge, 84, 84);
	}

	static Rect GetMapRect(int levelId) {
		float leftEdge = badgeLeftCorners[levelId];
		float bottomEdge = badgeBottomCorners[levelId];
		leftEdge = leftEdge/2f + 21f;
		bottomEdge = bottomEdge/2f + 21f;
		// Offsets the icon from the badge centre by 5 right and 4 up in y. For index 0 the icon is
		// 24x24 at (37.5, 27.5).
		return Rez.RectFrom480x320Bordered (leftEdge + 4f + 1f, bottomEdge - 4f, 24f, 24f, true, false);
	}
}
