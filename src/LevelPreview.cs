/*
 * A level preview panel that slides in vertically, shows the level's preview image and, depending
 * on unlock state, an unlock offer with its price or a play button. Show stores the level id,
 * enables the component and calls InitializeMenu; TryDrawOverlay draws the panel offset by
 * GetSlideOffsetY, and SlidingButton gives buttons the same offset. Purchases compare the price
 * with Persistent money, then either spend and unlock or open the shop overlay with the price. The
 * multilane level id stands for unlocking every continent level at once, priced as the sum of
 * those still locked.
 */
using UnityEngine;

public class LevelPreview : MenuScreen
{
	public Texture2D unlock_normal;
	public Texture2D unlock_pressed;
	public Texture2D back_normal;
	public Texture2D back_pressed;
	public Texture2D play_normal;
	public Texture2D play_pressed;
	public Texture2D[] previewTexes;
	public Texture2D snakeBackTex;
	public Texture2D spiderBackTex;

	private TextRenderer text;
	public ShopOverlay shop;
	public LevelSelector levels;
	
	/// <summary>
	/// Level whose preview is shown; it indexes previewTexes directly and is passed minus one to
	/// the LevelSelector price lookups.
	/// </summary>
	private int levelId;
	
	/// <summary>
	/// Price text colours: the base text colour blended toward translucent green or red, picked in
	/// DrawItem by whether money covers the price.
	/// </summary>
	private Color affordableTint;
	private Color tooExpensiveTint;
	
	public Texture2D coinTex;
	public Texture2D whiteTex;
	
	private Rect backgroundRect;
	private Rect itemBelowRect;
	private Rect itemImageRect;
	private Vector2 itemBelowInfoPos;
	private Vector2 itemImageInfoPos;
	private Button unlockSpiderBtn;
	private Button unlockLevelBtn;
	private Button backBtn;
	private Button playInsideBtn;
	private Button playOutsideBtn;
	
	/// <summary>
	/// The half-second fade durations are set after base.Start, so they are the ones in use;
	/// whiteTex is overwritten with a generated white texture, so an inspector-assigned one is not
	/// kept.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		sceneFadeInDuration  = 0.5f;
		sceneFadeOutDuration = 0.5f;
		
		CreateButtons();
		text = Game.GetInstance().text;

		Color unaffordable = new Color(0.5f, 0.0f, 0.0f, 0.5f);
		Color affordable = new Color(0.0f, 0.5f, 0.0f, 0.5f);
		// Lerp at 0.7 pulls the red tint further from the base colour than the 0.5 used for green.
		tooExpensiveTint = Color.Lerp(text.BaseColor(), unaffordable, 0.7f);
		affordableTint = Color.Lerp(text.BaseColor(), affordable, 0.5f);

		whiteTex = CreateTexture(Color.white);
	}
	
	/// <summary>
	/// Logs the preview with the current money, enables this component so its update runs again,
	/// stores the level id and calls InitializeMenu.
	/// </summary>
	public void Show(int levelId)
	{
		// "preview_enter" contains money held at the time of the preview.
		// Might be relevant when AB testing whether we should sell the
		// pretty stuff for coins or for real money.
		ServerLog.LogShowLevelPreview(levelId, Persistent.GetMoney());
		
		enabled = true;
		this.levelId = levelId;
		
		InitializeMenu();
	}

	/// <summary>
	/// A click on an already unlocked level only logs a warning and changes nothing.
	/// </summary>
	private void ClickedUnlockLevelButton()
	{
		if (!Persistent.IsLevelUnlocked(levelId))
			AttempLevelUnlock();
		else
			Debug.LogWarning("Nothing to unlock!");
	}
	
	private void ClickedUnlockSpiderButton()
	{
		if (!Persistent.IsSpiderUnlocked(levelId))
			AttempSpiderUnlock();
		else
			Debug.LogWarning("Nothing to unlock!");
	}
	
	/// <summary>
	/// Single levels look their price up at levelId - 1, so level 3 reads index 2; the multilane id
	/// instead totals every continent level whose spiders are still locked.
	/// </summary>
	private int GetSpiderPrice()
	{
		if (levelId != Game.levelIdMultilane)
			return LevelSelector.GetSpiderPrice(levelId - 1);
		
		return PriceOfLockedSpiders();
	}

	/// <summary>
	/// Adds up only locked spider sets among ContinentLevelIds; e.g. two locked sets priced 100 and
	/// 200 give 300, and 0 when all are unlocked.
	/// </summary>
	private int PriceOfLockedSpiders()
	{
		int price = 0;
		foreach (int id in Game.ContinentLevelIds)
		{
			if (Persistent.IsSpiderUnlocked(id))
				continue;
			
			price += LevelSelector.GetSpiderPrice(id - 1);
		}
		
		return price;
	}
	
	/// <summary>
	/// Same split as GetSpiderPrice, but with continent prices.
	/// </summary>
	private int GetLevelPrice()
	{
		if (levelId != Game.levelIdMultilane)
			return LevelSelector.GetContinentPrice(levelId - 1);
		
		return PriceOfLockedLevels();
	}

	/// <summary>
	/// Same as PriceOfLockedSpiders but for levels; unlocked levels add nothing.
	/// </summary>
	private int PriceOfLockedLevels()
	{
		int price = 0;
		foreach (int id in Game.ContinentLevelIds)
		{
			if (Persistent.IsLevelUnlocked(id))
				continue;
			
			price += LevelSelector.GetContinentPrice(id - 1);
		}
		
		return price;
	}
	
	private void AttempSpiderUnlock()
	{
		if (levelId == Game.levelIdMultilane)
			AttemptCompleteSpiderUnlock();
		else
			AttemptUnlockSingleSpider();
	}

	/// <summary>
	/// The total is recomputed at click time. If money falls short the shop opens with the full
	/// total; otherwise money is spent before the spider sets are unlocked.
	/// </summary>
	private void AttemptCompleteSpiderUnlock()
	{
		int totalPrice = PriceOfLockedSpiders();
		int money = Persistent.GetMoney();
		
		if (totalPrice > money)
		{
			shop.ShowAndRequestCoins(totalPrice);
		}
		else
		{
			Game.GetInstance().SpendMoney(totalPrice);
			CompleteSpiderUnlock();
		}
	}
	
	/// <summary>
	/// Calls UnlockSpider for every continent id, including ones already unlocked, which were not
	/// part of the charged total.
	/// </summary>
	private void CompleteSpiderUnlock()
	{
		// "spiders_unlock_all" has no extra values.
		ServerLog.LogUnlockAllSpiders();

		foreach (int id in Game.ContinentLevelIds)
			Persistent.UnlockSpider(id);
	}

	/// <summary>
	/// Money equal to the price is enough, since only price &gt; money opens the shop. The log
	/// comes after SpendMoney, so it records the remaining balance.
	/// </summary>
	private void AttemptUnlockSingleSpider()
	{
		int price = LevelSelector.GetSpiderPrice(levelId - 1);
		int money = Persistent.GetMoney();
		
		if (price > money)
		{
			shop.ShowAndRequestCoins(price);
		}
		else
		{
			Game.GetInstance().SpendMoney(price);
			Persistent.UnlockSpider(levelId);
			
			// "level_unlock_spiders" contains:
			// - "level": the ID of the level the spiders got unlocked in.
			// - "money": the amount of money held by player after unlocking.
			ServerLog.LogUnlockSpider(levelId, Persistent.GetMoney());
		}
	}
	
	private void AttempLevelUnlock()
	{
		if (levelId == Game.levelIdMultilane)
			AttemptCompleteLevelUnlock();
		else
			AttemptUnlockSingleLevel();
	}
	
	/// <summary>
	/// Mirror of AttemptCompleteSpiderUnlock for levels, charging the sum of locked continent
	/// prices.
	/// </summary>
	private void AttemptCompleteLevelUnlock()
	{
		int totalPrice = PriceOfLockedLevels();
		int money = Persistent.GetMoney();
		
		if (totalPrice > money)
		{
			shop.ShowAndRequestCoins(totalPrice);
		}
		else
		{
			Game.GetInstance().SpendMoney(totalPrice);
			CompleteLevelUnlock();
		}
	}
	
	/// <summary>
	/// Calls UnlockLevel for every continent id, already unlocked ones included.
	/// </summary>
	private void CompleteLevelUnlock()
	{
		// "levels_unlock_all" has no extra values.
		ServerLog.LogUnlockAllLevels();

		foreach (int id in Game.ContinentLevelIds)
			Persistent.UnlockLevel(id);
	}

	/// <summary>
	/// Money equal to the price is enough; the log follows SpendMoney and UnlockLevel, so it
	/// records the balance after paying.
	/// </summary>
	private void AttemptUnlockSingleLevel()
	{
		int price = LevelSelector.GetContinentPrice(levelId - 1);
		int money = Persistent.GetMoney();

		if (price > money)
		{
			shop.ShowAndRequestCoins(price);
		}
		else
		{
			Game.GetInstance().SpendMoney(price);
			Persistent.UnlockLevel(levelId);
			
			// "level_unlock" contains:
			// - "level": the ID of the level that got unlocked.
			// - "money": the amount of money held by player after unlocking.
			ServerLog.LogUnlockLevel(levelId, Persistent.GetMoney());
		}
	}
	
	/// <summary>
	/// Starting the fade-out timer at zero begins the slide-out; MenuUpdate disables the component
	/// once it passes the fade duration.
	/// </summary>
	private void ClickedBackButton()
	{
		sceneFadeOutTimer = 0.0f;
	}
	
	/// <summary>
	/// Lays out all rects in the 480x320 reference space, converted by Rez with the bordered flag.
	/// itemWidth is used as the vertical size and itemHeight as the horizontal one: 240 tall and
	/// about 268.2 wide, so the item starts at x ≈ 105.9, y = 40 and is centred on (240, 160).
	/// </summary>
	private void CreateButtons()
	{
		float itemWidth  = 240.0f;    // = container height.
		float itemHeight = itemWidth * 1.1176470588235294117647058823529f;
	
		float itemXPos = 240 - itemHeight / 2;
		float itemYPos = 160 - itemWidth  / 2;

		backgroundRect = Rez.RectFrom480x320Bordered(itemXPos, itemYPos,
				itemHeight, itemWidth, true);

		// This is the outer border.
		float borderWidth  = itemHeight - 8.0f;
		// The border is 8 units narrower than the item (≈ 260.2) with a 3:2 ratio, so ≈ 173.5
		// tall, starting 4 units below the item top at y = 44.
		float borderHeight = borderWidth / 1.5f;

		float borderXPos = 240 - borderWidth / 2;
		float borderYPos = itemYPos + 4.0f;

		float floatingBorderWidth  = borderWidth;
		float floatingBorderXPos   = borderXPos;
		// The lower strip starts 4 units under the border (y ≈ 221.5) and floatingBorderYPos2 is
		// its height, ending 4 units above the item bottom: 40 + 240 - 221.5 - 4 ≈ 54.5.
		float floatingBorderYPos   = borderYPos + borderHeight + 4.0f;
		float floatingBorderYPos2  = itemYPos + itemWidth - floatingBorderYPos - 4.0f;

		itemBelowRect = Rez.RectFrom480x320Bordered(floatingBorderXPos, floatingBorderYPos,
				floatingBorderWidth, floatingBorderYPos2, true);

		// This is the inner image.
		float imageWidth  = itemHeight;
		float imageHeight = floatingBorderYPos2;
		float imageXPos   = itemXPos;
		// The image strip is as tall as the lower strip and is centred on itemYPos + borderHeight
		// / 2 ≈ 126.7, so its top is at about 99.5.
		float imageYPos   = itemYPos + borderHeight / 2 - imageHeight / 2;

		itemImageRect = Rez.RectFrom480x320Bordered(imageXPos, imageYPos,
				imageWidth, imageHeight, true);
				
		// This is where the two unlock buttons are placed.
		float unlockWidth = 92;
		float unlockHeight = 37;
		// Both unlock buttons sit 8 units in from the border's right edge, each centred vertically
		// in its own strip.
		float unlockXPos1 = borderXPos + borderWidth - 8 - unlockWidth;
		float unlockYPos1 = floatingBorderYPos + floatingBorderYPos2 / 2 - unlockHeight / 2;
		float unlockXPos2 = borderXPos + borderWidth - 8 - unlockWidth;
		float unlockYPos2 = imageYPos + imageHeight / 2 - unlockHeight / 2;

		Rect unlockLevelRect = Rez.RectFrom480x320Bordered(unlockXPos1, unlockYPos1,
				unlockWidth, unlockHeight, true);
		Rect unlockSpiderRect = Rez.RectFrom480x320Bordered(unlockXPos2, unlockYPos2,
				unlockWidth, unlockHeight, true);

		// This is where the two unlock-text is placed.
		float unlockTextXPos = borderXPos + 8 + borderWidth / 4;
		float unlockTextYPos1 = floatingBorderYPos + floatingBorderYPos2 / 2;
		float unlockTextYPos2 = imageYPos + imageHeight / 2;

		itemBelowInfoPos = Rez.Vector2From480x320(unlockTextXPos, unlockTextYPos1, true);
		itemImageInfoPos = Rez.Vector2From480x320(unlockTextXPos, unlockTextYPos2, true);
		
		// This is where the back button is placed.
		float backWidth    = 32;
		float backHeight   = 32;
		// The back button is centred on the item's top-left corner, so half of it lies outside the
		// item.
		float backXPos     = itemXPos - backWidth / 2;
		float backYPos     = itemYPos - backHeight / 2;
		Rect backRect   = Rez.RectFrom480x320Bordered(backXPos, backYPos,
				backWidth, backHeight, true);

		// This is where the play button is placed.
		float playWidth    = 111;
		float playHeight   = 44;
		float playXPos     = itemXPos + itemHeight / 2 - playWidth / 2;
		// playRect1 sits just below the item; playRect2 is centred in the lower strip, the same
		// strip as the unlock-level button.
		float playYPos1    = itemYPos + itemWidth;
		float playYPos2    = floatingBorderYPos + floatingBorderYPos2 / 2 - playHeight / 2;

		Rect playRect1  = Rez.RectFrom480x320Bordered(playXPos, playYPos1,
				playWidth, playHeight, true);
		Rect playRect2  = Rez.RectFrom480x320Bordered(playXPos, playYPos2,
				playWidth, playHeight, true);
		
		// Each SlidingButton except back gets the matching Is...Enabled method as its switch, and
		// reports its rect shifted by the slide offset.
		unlockLevelBtn    = new SlidingButton(unlockLevelRect, this, IsLevelUnlockEnabled);
		unlockSpiderBtn   = new SlidingButton(unlockSpiderRect, this, IsSpiderUnlockEnabled);
		backBtn           = new SlidingButton(backRect, this);
		playOutsideBtn    = new SlidingButton(playRect1, this, IsPlayOutsideButtonEnabled);
		playInsideBtn     = new SlidingButton(playRect2, this, IsPlayInsideButtonEnabled);
		
		SetDefaultButtons(unlockLevelBtn, unlockSpiderBtn, backBtn, playOutsideBtn, playInsideBtn);
	}

	/// <summary>
	/// Returning false means TryDrawOverlay never draws the outside play button.
	/// </summary>
	private bool IsPlayOutsideButtonEnabled()
	{
		return false;
	}

	private bool IsPlayInsideButtonEnabled()
	{
		bool ret =  Persistent.IsLevelUnlocked(levelId);
		return ret;
	}
	
	/// <summary>
	/// Returning false means TryDrawOverlay never reaches its spider-offer branch.
	/// </summary>
	private bool IsSpiderUnlockEnabled()
	{
		return false;
	}

	private bool IsLevelUnlockEnabled()
	{
		return !Persistent.IsLevelUnlocked(levelId);
	}
	
	/// <summary>
	/// Each button is tested in turn without else; both play buttons lead to the same action.
	/// </summary>
	protected override void ButtonClicked(Button btn)
	{
		Game.GetInstance().PlayButtonRelease();

		if (btn == unlockLevelBtn)
			ClickedUnlockLevelButton();
		
		if (btn == unlockSpiderBtn)
			ClickedUnlockSpiderButton();
		
		if (btn == backBtn)
			ClickedBackButton();
		
		if (btn == playOutsideBtn)
			ClickedPlayButton();
		
		if (btn == playInsideBtn)
			ClickedPlayButton();
	}
	
	/// <summary>
	/// Starts the slide-out and hands the level to LevelSelector.FadeToLevel.
	/// </summary>
	private void ClickedPlayButton()
	{
		sceneFadeOutTimer   = 0.0f;
		levels.FadeToLevel(levelId);
	}
	
	/// <summary>
	/// Disables itself once the fade-out has run its course, and skips CheckDefaultButtons while
	/// the shop overlay is enabled, so clicks meant for the shop don't reach these buttons.
	/// </summary>
	protected override void MenuUpdate()
	{
		if (sceneFadeOutTimer > sceneFadeOutDuration)
			enabled = false;
		
		if (shop.enabled)
			return;

		CheckDefaultButtons();
	}
	
	/// <summary>
	/// Opacity is the fade-in fraction times what is left of the fade-out; fully faded in and 0.25
	/// s into a 0.5 s fade-out gives 1 × 0.5 = 0.5. A negative timer clamps to 0.
	/// </summary>
	public float ComputeOpacity()
	{
		float fadedIn  = Mathf.Clamp01(sceneFadeInTimer / sceneFadeInDuration);
		float fadedOut = Mathf.Clamp01(sceneFadeOutTimer / sceneFadeOutDuration);
		
		return fadedIn * (1.0f - fadedOut);
	}

	private string GetDescriptionText()
	{
		if (levelId != Game.levelIdMultilane)
			return "Unlock continent";
		else
			return "Unlock remaining";
	}

	private string GetSpiderText()
	{
		if (levelId != Game.levelIdMultilane)
			return "Unlock spiders";
		else
			return "Unlock spiders";
	}
	
	/// <summary>
	/// Draws a half-transparent black panel 1.5 units inside the slid rect using whiteTex tinted by
	/// GUI.color, then restores the previous colour so later draws keep their tint.
	/// </summary>
	private void DrawItemBackground(Rect itemRect, Texture2D tex)
	{
		Color oldColor = GUI.color;
		
		Rect full = SlideRect(itemRect);
		
		Rect insideRect = Inside(full, 1.5f);
		GUI.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
		GUI.DrawTexture(insideRect, whiteTex);
		
		GUI.color = oldColor;
	}
	
	/// <summary>
	/// Draws nothing while disabled. The preview image fills the slid background; a locked level
	/// then shows the level offer, otherwise the spider offer when enabled, and an unlocked level
	/// shows the play button over a dark panel. Back is drawn in every case and GUI.color is
	/// restored at the end.
	/// </summary>
	public void TryDrawOverlay()
	{
		if (!enabled)
			return;
		
		Color oldColor = GUI.color;
		GUI.color = Color.white;
		GUI.DrawTexture(SlideRect(backgroundRect),
						previewTexes[levelId]);

		bool isLevelUnlocked = Persistent.IsLevelUnlocked(levelId);
		if (!isLevelUnlocked)
		{
			int price  = GetLevelPrice();
			string description = GetDescriptionText();
			
			DrawItemBackground(itemBelowRect, snakeBackTex);
			DrawItem(unlockLevelBtn, itemBelowRect, itemBelowInfoPos, description, price);
		}
		else if (IsSpiderUnlockEnabled())
		{
			int price  = GetSpiderPrice();
			string description = GetSpiderText();
			
			DrawItemBackground(itemImageRect, spiderBackTex);
			DrawItem(unlockSpiderBtn, itemImageRect, itemImageInfoPos, description, price);
		}
		
		GUI.color = Color.white;
		
		if (IsPlayInsideButtonEnabled())
		{
			DrawItemBackground(itemBelowRect, snakeBackTex);
			DrawButton(playInsideBtn, play_pressed, play_normal);
		}
		
		if (IsPlayOutsideButtonEnabled())
			DrawButton(playOutsideBtn, play_pressed, play_normal);

		DrawButton(backBtn, back_pressed, back_normal);
		
		GUI.color = oldColor;
	}
	
	private void DrawItemBelowBackground(Rect itemRect, Texture2D tex)
	{
		Color oldColor = GUI.color;
		
		Rect full = SlideRect(itemRect);
		GUI.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
		GUI.DrawTexture(full, tex, ScaleMode.StretchToFill);
		
		GUI.color = oldColor;
	}
	
	private void DrawBorderedRect(Rect full, Texture2D tex, float texRatio, Color borderColor, Color fillColor)
	{
		Color oldColor = GUI.color;
		
		Color semitransparent = borderColor;
		semitransparent.a /= 2.0f;
		float borderedScale = Rez.BorderedScale();
		
		GUI.color = semitransparent;
		Rect outerBorder = FillBorder(full, 0.5f * borderedScale, whiteTex);
		
		GUI.color = borderColor;
		Rect innerRect = FillBorder(outerBorder, 1.5f * borderedScale, whiteTex);

		GUI.color = fillColor;
		FillCenteredCrop(innerRect, tex, 1.5f);
		
		GUI.color = oldColor;
	}
	
	/// <summary>
	/// Draws the description, then the price line shifted left by half a coin width and tinted by
	/// affordability, then the coin just right of the rect DrawTextLineSmall returns for the price.
	/// Sizes scale with Rez.BorderedScale, so at scale 2 the coin is 24 pixels square; the unlock
	/// button is drawn only while its switch is enabled.
	/// </summary>
	private void DrawItem(Button btn, Rect itemRect, Vector2 itemPos, string description, int price)
	{
		Color oldColor = GUI.color;
	
		float borderedScale = Rez.BorderedScale();
		float offsetX = itemPos.x + GetSlideOffsetX();
		float offsetY = itemPos.y + GetSlideOffsetY();

		GUI.color = Color.white;
		text.DrawTextLineSmall(1.0f, offsetX, offsetY,
						0.12f * borderedScale,
						description, 0.5f, 1.3f);

		int money = Persistent.GetMoney();
		// Same rule as the purchase: red only when price exceeds money, so equal money shows
		// green.
		Color priceColor = (price > money) ? tooExpensiveTint : affordableTint;

		// Draw the price and coin, centered.
		float texWidth  = 12.0f * borderedScale;
		float texHeight = 12.0f * borderedScale;
		string priceText = "Price: " + price;
		Rect rect = text.DrawTextLineSmall(priceColor,
						offsetX - texWidth / 2, offsetY,
						0.12f * borderedScale,
						priceText, 0.5f, -0.2f);
		
		float texX = rect.x + rect.width + 1.0f * borderedScale;
		float texY = rect.y + rect.height / 2 - texHeight / 2 + 0.5f * borderedScale;
		GUI.DrawTexture(new Rect(texX, texY, texWidth, texHeight), coinTex);
		
		if (btn.IsEnabled())
			DrawButton(btn, unlock_pressed, unlock_normal);

		GUI.color = oldColor;
	}
	
	private bool IsLockedWorldTour()
	{
		if (levelId != Game.levelIdMultilane)
			return false;
		
		return Persistent.IsLevelUnlocked(levelId);
	}
	
	private float GetSlideOffsetX()
	{
		return 0.0f;
	}

	/// <summary>
	/// Each term, not yet faded in, fading out and shop opacity, pushes off below zero, moving the
	/// panel up by screen heights. Fully in with no shop gives off = 0 and no shift; halfway into
	/// the fade-in gives off = -0.5, SmoothStep(0, -1, 0.5) = -0.5, half a screen up. SmoothStep
	/// clamps, so the shift stops at one screen height.
	/// </summary>
	private float GetSlideOffsetY()
	{
		float sceneFadeIn  = Mathf.Clamp01(sceneFadeInTimer / sceneFadeInDuration);
		float sceneFadeOut = Mathf.Clamp01(sceneFadeOutTimer / sceneFadeOutDuration);
		float shopFadeIn   = shop.ComputeOpacity();
		
		float off = -(1.0f - sceneFadeIn + sceneFadeOut + shopFadeIn);

		float positive = off > 0.0f ?  Mathf.SmoothStep(0, 1.0f, off) :
									   Mathf.SmoothStep(0, -1.0f, -off);

		return positive * Screen.height;
	}

	/// <summary>
	/// Rect is a struct, so this returns a shifted copy and the caller's rect is unchanged.
	/// </summary>
	private Rect SlideRect(Rect r)
	{
		r.x += GetSlideOffsetX();
		r.y += GetSlideOffsetY();
		
		return r;
	}
	
	/// <summary>
	/// Button whose GetRect adds the preview's current slide offset to its stored rect r, so any
	/// caller of GetRect gets the slid position.
	/// </summary>
	public class SlidingButton : Button
	{
		protected LevelPreview preview;

		public SlidingButton(Rect r, LevelPreview preview) : base(r)
		{
			this.preview = preview;
		}
		
		public SlidingButton(Rect r, LevelPreview preview, Switch s) : base(r, s)
		{
			this.preview = preview;
		}

		public override Rect GetRect()
		{
			return preview.SlideRect(r);
		}
	}
}
