/*
 * Pop-up panel offering spiders for purchase, drawn on top of another screen. Show enables it and
 * bumps a persisted counter that ShouldShow uses to space out later showings by snake encounters.
 * The panel slides in with the scene fade-in timer and out with the fade-out timer. MenuUpdate
 * disables it once the fade-out completes.
 */
using UnityEngine;

public class SpiderInfoOverlay : MenuScreen {
	/// <summary>
	/// Button whose hit rect gets the same slide offset as the drawn panel, so touches follow the
	/// moving graphics.
	/// </summary>
	public class SlidingButton : MenuScreen.Button {
		protected SpiderInfoOverlay shop;
		
		public SlidingButton(Rect r, SpiderInfoOverlay shop) : base (r) {
			this.shop = shop;
		}
		public SlidingButton(Rect r, SpiderInfoOverlay shop, MenuScreen.Switch s) : base (r, s) {
			this.shop = shop;
		}
		
		public override Rect GetRect() {
			return shop.SlideRect(r);
		}
	}

	public Texture2D buy_normal;
	public Texture2D buy_pressed;
	
	public Texture2D back_normal;
	public Texture2D back_pressed;
	
	public Texture2D backgroundTex;

	public ShopOverlay shop;

	private Rect backgroundRect;
	public float backgroundTexRatio = 1.5f;


	private MenuScreen.Button buyBtn;
	private MenuScreen.Button backBtn;

	protected override void Start() {
		base.Start();

		sceneFadeInDuration = 0.5f;
		sceneFadeOutDuration = 0.5f;

		CreateButtons();
	}
	
	public void Show() {
		enabled = true;
		InitializeMenu();

		int index = Persistent.GetLastShownSpiderInfo();
		// Storing index + 1 raises the encounter threshold that ShouldShow applies next time.
		Persistent.SetLastShownSpiderInfo(index+1);
	}
	
	void ClickedBuyButton() {
		sceneFadeOutTimer = 0;
		// Buy both closes this panel and opens the shop for the spiders product.
		shop.ShowAndRequestProductId(InAppPurchases.spidersId);
	}
	
	void ClickedBackButton() {
		sceneFadeOutTimer = 0;
	}

	void CreateButtons() {
		
		float xButtonSize = 32;
		float yButtonSize = 32;


		float xBuySize = 82.875f;
		float yBuySize = 33;

		float btnOffset = 16;
		
		float borderedWidth = 320;
		float borderedHeight = 240;
		
		// Centres a 320x240 panel on the 480x320 layout at (80, 40). The buy button lands 16 units
		// inside the panel's bottom-right corner at (301.125, 231), and the back button is centred
		// on its top-left corner at (64, 24).
		float borderedX = 480f/2 - borderedWidth/2;
		float borderedY = 320f/2 - borderedHeight/2;
		
		backgroundRect = Rez.RectFrom480x320Bordered(
				borderedX, borderedY, borderedWidth, borderedHeight, true, true);
				

		float buyX = borderedX + borderedWidth - xBuySize - btnOffset;
		float buyY = borderedY + borderedHeight - yBuySize - btnOffset;

		Rect buyRect = Rez.RectFrom480x320Bordered(
				buyX, buyY, xBuySize, yBuySize, true, true);

		float backX = borderedX - xButtonSize/2;
		float backY = borderedY - yButtonSize/2;

		Rect backRect = Rez.RectFrom480x320Bordered(
				backX, backY, xButtonSize, yButtonSize, true, true);

		buyBtn = new SlidingButton( buyRect, this);
		backBtn = new SlidingButton( backRect, this);
		
		
		SetDefaultButtons(new MenuScreen.Button[] {
			backBtn,
			buyBtn
		});
	}
	
	public bool ShouldShow() {
		if (ShopOverlay.HasBoughtSpiders()) {
			return false;
		}

		int encounters = Persistent.GetSnakeEncounters();
		int lastIndex = Persistent.GetLastShownSpiderInfo();

		if (lastIndex == 0) {
			return encounters >= 5;
		}
		
		if (lastIndex == 1) {
			return encounters >= 15;
		}

		// Thresholds are 5 encounters after no showings and 15 after one, then they double: 30
		// after two showings, 60 after three.
		int needsEncounters = 15 * (int) Mathf.Pow(2, lastIndex-1);

		return encounters >= needsEncounters;
	}
	
	bool HasBoughtSpiders() {
		return Persistent.IsSpiderUnlocked( Game.levelIdNone );
	}
	
	protected override void ButtonClicked(Button btn) {
		Game.GetInstance().PlayButtonRelease();
		if (btn == buyBtn) {
			ClickedBuyButton();
		}
		if (btn == backBtn) {
			ClickedBackButton();
		}
	}

	protected override void MenuUpdate() {
		// Once the fade-out has run its full duration the component disables itself, which also
		// stops TryDrawOverlay from drawing.
		if (sceneFadeOutTimer > sceneFadeOutDuration) {
			enabled = false;
		}

		CheckDefaultButtons();
	}
	
	public float ComputeOpacity() {
		float fadeIn = Mathf.Clamp01(sceneFadeInTimer / sceneFadeInDuration);
		float fadeOut = Mathf.Clamp01(sceneFadeOutTimer / sceneFadeOutDuration);
		
		return fadeIn * (1 - fadeOut);
	}
	
	public void TryDrawOverlay() {
		if (!enabled) {
			return;
		}
		
		Color oldColor = GUI.color;
		GUI.color = Color.white;
		
		Rect r = SlideRect(backgroundRect);
		
		MenuScreen.FillCenteredCrop(r, backgroundTex, backgroundTexRatio);

		DrawButton(backBtn, back_pressed, back_normal);
		DrawButton(buyBtn, buy_pressed, buy_normal);

		GUI.color = oldColor;
	}
	
	
	private float GetSlideOffsetX() {
		return 0;
	}
	
	private float GetSlideOffsetY() {
		float fadeIn = Mathf.Clamp01(sceneFadeInTimer / sceneFadeInDuration);
		float fadeOut = Mathf.Clamp01(sceneFadeOutTimer / sceneFadeOutDuration);

		// Before the fade-in, trapez is -1, giving an offset of -Screen.height so the panel sits
		// above the screen. After the fade-in and before the fade-out it is 0. A finished fade-out
		// gives 1, placing the panel one screen height below.
		float trapez = -(1 - fadeIn) + fadeOut;

		float alpha = trapez > 0 ? Mathf.SmoothStep(0, 1, trapez) : Mathf.SmoothStep(0, -1, -trapez);

		return alpha * Screen.height;
	}
	
	private Rect SlideRect(Rect r) {
		r.x += GetSlideOffsetX();
		r.y += GetSlideOffsetY();
		return r;
	}
}
