/*
 * Statistics menu that draws a background, a 5x3 grid of snake portraits with their caught counts,
 * the treasures-found total, the world tour rank and the navigation buttons. The achievements and
 * back buttons prepare a scene and start the fade-out. MenuUpdate stops checking buttons once that
 * fade-out has started and loads the prepared scene when it has run its duration. Leaderboards
 * opens the high scores without leaving this menu.
 */
using UnityEngine;

public class StatsMenu : MenuScreen {
	public Texture2D achievementsBtnNormal;
	public Texture2D achievementsBtnPressed;
	
	public Texture2D leaderboardsBtnNormal;
	public Texture2D leaderboardsBtnPressed;
	
	public Texture2D backButtonNormal;
	public Texture2D backButtonPressed;
	
	public Texture2D backgroundTex;

	public AudioSource audioLoop;
	
	/// <summary>
	/// Grid cell i, counted row by row, shows portraits[portraitOrder[i]] and the caught count for
	/// typeOrder[i]. Both tables hold 15 entries, so portraits must not hold more than 15.
	/// </summary>
	private int[] portraitOrder = new int[]  {
		0, 2, 5, 7, 8,
		1, 3, 4, 6, 9,
		10, 11, 12, 13, 14,
	};
	
	private int[] typeOrder = new int[] {
		0, 2, 4, 6, 8,
		1, 3, 5, 7, 9,
		10,11,12,13,14
	};
	
	
	private TextRenderer text;
	
	private MenuScreen.Button achievementsBtnLeft;
	private MenuScreen.Button achievementsBtnCenter;
	private MenuScreen.Button leaderboardsBtnRight;
	private MenuScreen.Button backBtn;

	
	private Rect achievementsDisplayAreaLeft;
	private Rect achievementsDisplayAreaCenter;
	private Rect leaderboardsDisplayAreaRight;
	
	public Texture2D[] portraits;
	
	
	protected override void Start() {
		base.Start();
		CreateButtons();
		
		Game.CurrentMenuLoop.PlayLoop();


		if (!Persistent.HasRemovedAdvertisement()) {
			DeviceFeatures.AdvertisementOpportunity();
		}
		
		text = Game.GetInstance().text;
	}
	
	void CreateButtons() {
		float btnWidth = 140;
		float btnHeight = 19.5f;

		float offs = 16;

		float xPosLeft = 240 - btnWidth - offs;
		float xPosCenter = 240 - btnWidth/2;
		// The buttons start at x 84, 170 and 256 on the 480-wide layout. The left one ends and the
		// right one starts 16 units to either side of the centre line at 240.
		float xPosRight = 240 - btnWidth + offs + btnWidth;
		
		achievementsDisplayAreaLeft = Rez.RectFrom480x320Bordered(xPosLeft, 281, btnWidth, btnHeight, true, true);
		achievementsDisplayAreaCenter = Rez.RectFrom480x320Bordered(xPosCenter, 281, btnWidth, btnHeight, true, true);
		leaderboardsDisplayAreaRight = Rez.RectFrom480x320Bordered( xPosRight, 281, btnWidth, btnHeight, true, true);

		// The hit rects start 8 units above the drawn areas and are 16 units taller, so they reach
		// 8 units past the top and bottom edges.
		Rect achBtnLeftRect = Rez.RectFrom480x320Bordered (xPosLeft, 273, btnWidth, btnHeight+16, true, true);
		Rect achBtnCenterRect = Rez.RectFrom480x320Bordered (xPosCenter, 273, btnWidth, btnHeight+16, true, true);
		Rect leadBtnRightRect = Rez.RectFrom480x320Bordered (xPosRight, 273, btnWidth, btnHeight+16, true, true);

		achievementsBtnLeft = new MenuScreen.Button(achBtnLeftRect,
				AchievementsButtonEnabledLeft);
		achievementsBtnCenter = new MenuScreen.Button(achBtnCenterRect,
				AchievementsButtonEnabledCenter);
		leaderboardsBtnRight = new MenuScreen.Button(leadBtnRightRect,
				LeaderboardsButtonEnabledRight);

		Rect backBtnRect = Rez.RectFrom480x320Bordered(5, 5, 32, 32, true, true);
		backBtn = new MenuScreen.Button(backBtnRect);
		
		SetDefaultButtons(new MenuScreen.Button[] {
			backBtn,
			achievementsBtnLeft,
			leaderboardsBtnRight,
			achievementsBtnCenter
		});
	}
	
	/// <summary>
	/// Only the centre achievements button is enabled; OnGUI draws each button only when its
	/// predicate returns true.
	/// </summary>
	bool AchievementsButtonEnabledLeft() {
		return false;
	}

	bool AchievementsButtonEnabledCenter() {
		return true;
	}

	bool LeaderboardsButtonEnabledRight() {
		return false;
	}

	protected override void ButtonClicked(Button btn) {
		Game.GetInstance().PlayButtonRelease();
		if (btn == achievementsBtnLeft) {
			ClickedAchievements();
		}
		if (btn == achievementsBtnCenter) {
			ClickedAchievements();
		}
		if (btn == leaderboardsBtnRight) {
			ClickedLeaderboards();
		}
		if (btn == backBtn) {
			ClickBackButton();
		}
	}
	
	void ClickBackButton() {
		Game g = Game.GetInstance();
		g.PrepareScene( Game.GetMainMenuName() );
		sceneFadeOutTimer = 0;
	}

	/// <summary>
	/// This does not start the fade-out, so the menu stays active behind the high scores.
	/// </summary>
	void ClickedLeaderboards() {
		Game.GetInstance().ShowHighscores();
	}

	void ClickedAchievements() {
		Game g = Game.GetInstance();
		
		g.PrepareScene("Achievements");
		
		sceneFadeOutTimer = 0;
	}
	
	protected override void MenuUpdate() {
		if (sceneFadeOutTimer > sceneFadeOutDuration) {
			Game.GetInstance().LoadPreparedScene();
		}
		
		// Clicking sets the fade-out timer to 0, so from then on this return blocks further clicks
		// during the transition.
		if (sceneFadeOutTimer != float.NegativeInfinity) {
			return;
		}
		
		CheckDefaultButtons();
	}

	void DrawSnakePortraits() {
		float relScale = Rez.BorderedScale();

		
		float width = 64;
		float height = 64;
		
		float xOffs = 4;
		float yOffs = 4;
		
		int columnCount = 5;
		int rowCount = 3;
		
		int length = portraits.Length;
		
		
		for (int i = 0; i < length; i++)   {
			int column = i % columnCount;
			int row = i / columnCount;
			
			int portraitIndex = portraitOrder[i];
			int typeIndex = typeOrder[i];
			
			// Columns step 72 units (64 wide plus 4 on each side) and are centred on 240. Column 0
			// gives 60, and the +4 offset draws it at 64; column 4 draws at 352, so the grid spans
			// 64 to 416.
			float relXPos = 240 + (-columnCount/2f + column) * (2 * xOffs + width);
			
			// Rows start 16 units down and step 72: row 0 at 16, row 1 at 88, row 2 at 160.
			float y = 32 + row * (2 * yOffs + height) - 16.0f;

			Rect r = Rez.RectFrom480x320Bordered (relXPos + xOffs, y,
			                           width, height, true, true);

			GUI.DrawTexture(r, portraits[portraitIndex]);
			
			int foundCount = Persistent.GetSnakeTypeCaught(typeIndex);
			
			// The count label is anchored at the portrait's horizontal centre, 3 units above its
			// bottom edge.
			Rect countRect = Rez.RectFrom480x320Bordered (
					relXPos + xOffs + width/2, y + height - 3,
					width, height, true, true);

			text.DrawTextLineMedium(1, countRect.x, countRect.y, 0.16f * relScale,
					foundCount.ToString(), 0.5f, 1);
		}
	}
	
	void DrawWorldTourTitle() {
		Vector2 pos = Rez.Vector2From480x320 (240, 256, true, true, true);
		
		float relScale = Rez.BorderedScale();

		string prefix = "World Tour Rank: ";
		string displayedTitle = RatingOverlay.DisplayedWorldTourTitle();
		
		Color c = text.BaseColor();
		
		text.DrawTextLineMedium(c, pos.x, pos.y, 0.15f * relScale, prefix + displayedTitle, 0.5f, 0);

	}
	
	void DrawTreasuresFound() {
		Vector2 pos = Rez.Vector2From480x320 (240, 232, true, true, true);
		
		float relScale = Rez.BorderedScale();

		int treasuresFound = TreasureQuests.GetQuestsCompletedTotal();

		string postfix = " treasures found";
		
		Color c = text.BaseColor();
		
		text.DrawTextLineMedium(c, pos.x, pos.y, 0.15f * relScale, treasuresFound + postfix, 0.5f, 0);
	}
	
	void OnGUI() {
		if (Event.current.type != EventType.Repaint) {
			return;
		}

		GUI.DrawTexture(Rez.RectCoveringCanvas(), backgroundTex);


		DrawSnakePortraits();
		
		DrawTreasuresFound();

		DrawWorldTourTitle();
		
		if (AchievementsButtonEnabledLeft()) {
			DrawButton(achievementsDisplayAreaLeft, achievementsBtnLeft, achievementsBtnPressed, achievementsBtnNormal);
		}
		
		if (AchievementsButtonEnabledCenter()) {
			DrawButton(achievementsDisplayAreaCenter, achievementsBtnCenter, achievementsBtnPressed, achievementsBtnNormal);
		}
		
		if (LeaderboardsButtonEnabledRight()) {
			DrawButton(leaderboardsDisplayAreaRight, leaderboardsBtnRight, leaderboardsBtnPressed, leaderboardsBtnNormal);
		}
		
		DrawButton(backBtn, backButtonPressed, backButtonNormal);


		// Drawn last so it sits over everything else.
		DrawBlackOverlay();
	}
}
