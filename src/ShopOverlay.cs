using UnityEngine;
using System;

/// <summary>
/// In-game shop overlay with five rows: three coin packs, the spiders unlock and ad removal. Row
/// index i is shared by buyBtns, packRects, descrPositions and itemBackTextures, so those arrays
/// must stay in the same order.
/// </summary>
public class ShopOverlay : MenuScreen
{
	// Image assets. These might be more elegant as inspector variables.
	public Texture2D pack_normal;
	public Texture2D pack_pressed;

	public Texture2D back_normal;
	public Texture2D back_pressed;
	public Texture2D backgroundTex;
	TextRenderer text;

	public Texture2D[] itemBackTextures;

	Color disabledTextTint;
	Color grayedTextTint;

	// Details of what we were asked for
	string requestedProductId;

	public Texture2D coinTex;
	Texture2D whiteTex;

	Rect backgroundRect;
	Button backBtn;

	Vector2 valuePos;
	Vector2 fieldPos;
	Vector2 titlePos;

	/// <summary>
	/// -1 means no coin amount was requested. Any other value makes MenuUpdate close the overlay
	/// once money exceeds it.
	/// </summary>
	int requestedCoins = -1;

	Button[] buyBtns = new Button[NUM_PACKS];
	Vector2[] descrPositions = new Vector2[NUM_PACKS];
	Rect[] packRects = new Rect[NUM_PACKS];

	// Start() is called just before any of the Update methods is called the first time.
	protected override void Start ()
	{		
		base.Start();
		
		// Default fade timings
		sceneFadeInDuration = 0.5f;
		sceneFadeOutDuration = 0.5f;
		
		// Initialize text library
		text = Game.GetInstance ().text;
		
		Color baseColor = text.BaseColor();
		
		// A darker red for Insufficient messages.
		Color insufficientBaseColor = Color.red / 2;
		// Halfway between the text colour and a half-brightness red, used for the
		// purchasing-disabled message.
		disabledTextTint = Color.Lerp(baseColor, insufficientBaseColor, 0.50f);
		
		Color grayedBase = new Color(0.25f, 0.25f, 0.25f, 1)/ 2;
		grayedTextTint = Color.Lerp(baseColor, grayedBase, 0.50f);
		
		whiteTex = CreateTexture (Color.white);
		
		CreateButtons ();
	}

	// Method called by other scenes to enable the overlay.
	public void Show ()
	{
		// Make us happen
		enabled = true;
		// Each Show variant resets both request fields, so a highlight or auto-close from an
		// earlier opening does not carry over.
		InitializeMenu();
		
		// Reset details of what we were asked for
		requestedCoins = -1;
		requestedProductId = null;
		
		ServerLog.LogShowShopOverlay(Persistent.GetMoney());
	}

	// Method called by other scenes to enable the overlay.
	public void ShowAndRequestCoins (int requestedCoins)
	{
		// Make us happen
		enabled = true;
		InitializeMenu();
		
		// Mark that we have been asked to show up
		requestedProductId = null;
		this.requestedCoins = requestedCoins;
		
		ServerLog.LogShowShopOverlayCoins(requestedCoins, Persistent.GetMoney());
	}

	// Method called by other scenes to enable the overlay.
	public void ShowAndRequestProductId (string productId)
	{
		// Make us happen
		enabled = true;
		InitializeMenu();
		
		// Mark that we have been asked to show up
		requestedProductId = productId;
		requestedCoins = -1;
		
		ServerLog.LogShowShopOverlayProduct(productId, Persistent.GetMoney());
	}

	private void PurchaseSpiders ()
	{
		InAppPurchases.RequestUnlockablePurchase (InAppPurchases.spidersId);
	}
	
	private void PurchaseRemoveAds ()
	{
		InAppPurchases.RequestUnlockablePurchase(InAppPurchases.removeAdsId);
	}

	private void PurchaseCoinPack (int pack)
	{
		// Ask the store to buy the coin pack we asked for
		string productId = InAppPurchases.coinPackIds[pack];
		InAppPurchases.RequestConsumablePurchase(productId);
	}

	void ClickedBackButton ()
	{
		// Starting the fade-out timer is how the overlay closes; MenuUpdate disables it once the
		// timer passes the fade-out duration.
		sceneFadeOutTimer = 0.0f;
	}


	/// <summary>
	/// Sizes the per-row arrays and the layout. CreateButtons and ButtonClicked hard-code five
	/// rows, so changing this alone leaves them out of step.
	/// </summary>
	static int NUM_PACKS = 5;
	private bool canMakePayments = true;
	private bool hasReceivedProducts = true;

	/// <summary>
	/// Layout is in a 480x320 reference space, converted through Rez. With these values each row
	/// takes 27.75+8+8 = 43.75, so the background is 57 + 5*43.75 = 275.75 tall, centred vertically
	/// below half the back-button height.
	/// </summary>
	void CreateButtons ()
	{
		float backSize = 32;
		float backBorder = 32;
	
		float buySize = 69;
		float packHeight = 27.75f;

		float border = 8;
		float interBorder = 8;
	
		float itemHeight = packHeight + border;
		float packSize = (itemHeight + interBorder);

		float backgroundWidth = 340f;
		float backgroundHeight = 57 + (packSize*NUM_PACKS);

		float backgroundtop = (320 - (backgroundHeight + backBorder / 2)) / 2 + backBorder / 2;
		float backgroundleft = 240 - backgroundWidth / 2;

		// Get the background rect
		backgroundRect = Rez.RectFrom480x320Bordered (
			backgroundleft,
			backgroundtop,
			backgroundWidth,
			backgroundHeight, 
			true, true);

		float buyRight = 240 + backgroundWidth / 2 - border - buySize - border;
		float packWidthNew = backgroundWidth - interBorder;
		float packLeftNew = backgroundleft + (backgroundWidth - packWidthNew) / 2;

		Rect[] buyRects = new Rect[NUM_PACKS];

		for (int i = 0; i < NUM_PACKS; i++) {
			// Rows are placed from the bottom edge upward. Row i sits (5-i)*39.75+4 above the
			// bottom, so row 0 is highest and row 4 lowest.
			float pack_centerY = backgroundtop + backgroundHeight 
								- (((NUM_PACKS-i)*(packSize - (interBorder/2))) + interBorder/2);
			
			buyRects[i] = Rez.RectFrom480x320Bordered (
				buyRight,
				pack_centerY + interBorder/2 + border/2,
				buySize,
				packHeight, 
				true, true);
			
			packRects[i] = Rez.RectFrom480x320Bordered (
				packLeftNew,
				pack_centerY + interBorder/2,
				packWidthNew,
				itemHeight, 
				true, true);
			
			descrPositions[i] = Rez.Vector2From480x320(
				packLeftNew + border, 
				pack_centerY + interBorder/2 + border/2 + packHeight/2,
				true, true, true);
		}

		// Back button
		float backLeft = backgroundleft - backSize/2; 
		float backTop = backgroundtop - backBorder/2;
		Rect backRect = Rez.RectFrom480x320Bordered (
			backLeft, 
			backTop, 
			backSize, 
			backBorder, 
			true, true);

		// Header
		float titleX = backgroundleft + backgroundWidth / 2;
		float titleY = backgroundtop + 8;
		titlePos = Rez.Vector2From480x320(titleX, titleY, true, true, true);

		// Left side of footer
		float fieldX = backgroundleft + backgroundWidth / 2 - 64;
		float fieldY = titleY + 24;
		fieldPos = Rez.Vector2From480x320(fieldX, fieldY, true, true, true);

		// Right side of footer
		float valueX = backgroundleft + backgroundWidth / 2 + 64;
		float valueY = titleY + 24;
		valuePos = Rez.Vector2From480x320(valueX, valueY, true, true, true);
			
		// The buttons are built in row order, and each one's Switch delegate decides whether it is
		// enabled.
		buyBtns[0] = new SlidingButton (buyRects[0], this, CanPurchasePack0);
		buyBtns[1] = new SlidingButton (buyRects[1], this, CanPurchasePack1);
		buyBtns[2] = new SlidingButton (buyRects[2], this, CanPurchasePack2);
		buyBtns[3] = new SlidingButton (buyRects[3], this, CanPurchaseSpiders);
		buyBtns[4] = new SlidingButton (buyRects[4], this, CanPurchaseRemoveAds);
		backBtn = new SlidingButton (backRect, this);
			
		SetDefaultButtons (backBtn, buyBtns[0], buyBtns[1], buyBtns[2], buyBtns[3], buyBtns[4]);
	}

	private bool awaitingPurchases;

	// Switches, exposed as delegates for button activated methods
	private bool CanPurchasePack0 () {
		return CanPurchasePack(0);
	}

	private bool CanPurchasePack1 () {
		return CanPurchasePack(1);
	}

	private bool CanPurchasePack2 () {
		return CanPurchasePack(2);
	}



	private bool CanPurchaseSpiders () 
	{
		if(!CanPurchase(InAppPurchases.spidersId)) { return false;}
		
		// condition on overall game state
		return !HasBoughtSpiders();
	}
	
	private bool CanPurchaseRemoveAds ()
	{
		if(!CanPurchase(InAppPurchases.removeAdsId)){ return false; }
		
		return !HasRemovedAds();
	}

	// Returns true if we are capable of making a purchase
	private bool CanPurchasePack (int pack)
	{
		return CanPurchase(InAppPurchases.coinPackIds[pack]);
	}

	// Returns true if we are capable of purchasing the given product
	private bool CanPurchase (string productId)
	{
		// Check if we are in a state where our plugin is bugged at the moment
		if (!canMakePayments) {
			return false;
		}
		if (!hasReceivedProducts) {
			return false;
		}
		if (awaitingPurchases) {
			return false;
		}
		// Ask our plugin if the product is ready
		return InAppPurchases.HasProduct(productId);
	}

	/// <summary>
	/// The spiders purchase is recorded as the spider unlock for levelIdNone; there is no separate
	/// purchase flag.
	/// </summary>
	public static bool HasBoughtSpiders ()
	{
		// We use the unlocking of spiders to denote
		// if we have bought spiders or not.
		return Persistent.IsSpiderUnlocked(Game.levelIdNone);
	}

	private bool HasRemovedAds ()
	{
		return Persistent.HasRemovedAdvertisement ();
	}

	protected override void ButtonClicked (Button btn)
	{
		// Play the button sound
		Game.GetInstance().PlayButtonRelease();
		
		
		// Separate ifs rather than else-if, but each button matches at most one branch.
		if (btn == buyBtns [0]) {
			PurchaseCoinPack (0);
		}
		if (btn == buyBtns [1]) {
			PurchaseCoinPack (1);
		}
		if (btn == buyBtns [2]) {
			PurchaseCoinPack (2);
		}	
		if (btn == buyBtns [3]) {
			PurchaseSpiders ();
		}
		if (btn == buyBtns [4]) {
			PurchaseRemoveAds();
		}
		if (btn == backBtn) {
			ClickedBackButton ();
		}		
	}

	protected override void MenuUpdate ()
	{
		// Stays enabled for the whole fade-out and turns itself off only once the timer has passed
		// its duration.
		if (sceneFadeOutTimer > sceneFadeOutDuration) {
			enabled = false;
		}			
		
		// Update cache
		awaitingPurchases = InAppPurchases.IsAwaitingPurchases();
		// Cached once per frame so the CanPurchase delegates and drawing code do not query the
		// plugin repeatedly.
		canMakePayments = InAppPurchases.CanMakePayments();
		hasReceivedProducts = InAppPurchases.HasReceivedProductCatalog();
		

		CheckDefaultButtons();
		
		// Hide ourselves if the user has enough coins
		if (requestedCoins!=-1) {
		int currentCoins = Persistent.GetMoney();
		// Reaching exactly the requested amount is enough, as for the pack highlight.
		bool haveEnough = currentCoins >= requestedCoins;
		// Without this, a fade already in progress would be restarted from zero every frame.
		bool notAlreadyLeaving = !IsFadingOut();
		
			if (haveEnough && notAlreadyLeaving) {
				// Start fading out
				sceneFadeOutTimer = 0.0f;
			}
		}
	}

	// Clamp the fade to the range 0-1 and combine the
	// two components.
	public float ComputeOpacity ()
	{
		
		float fade_in = Mathf.Clamp01 (sceneFadeInTimer / sceneFadeInDuration);
		float fade_out = Mathf.Clamp01 (sceneFadeOutTimer / sceneFadeOutDuration);					
		
		// For example, halfway through fading in with no fade-out gives 0.5 * (1 - 0) = 0.5. Once
		// fade-out is complete the result is 0, whatever the fade-in state.
		return fade_in * (1.0f - fade_out);
	}
	
	
	void DrawBorderedRect (Rect full, Texture2D tex, float texRatio, Color borderColor, 
		Color fillColor)
	{
		Color originalGUIColor = GUI.color;

		float decreaseAlpha = 2;
		Color darkerBorderColor = borderColor;
		darkerBorderColor.a /= decreaseAlpha;

		float bordered_scale = Rez.BorderedScale ();
	
		// Draw the thick, lighter border
		GUI.color = darkerBorderColor;
		// Both borders are drawn with a white texture tinted by GUI.color, and each step shrinks
		// the rect for the next one. The colour is restored at the end so callers keep their tint.
		Rect lightRect = FillBorder (full, 0.5f * bordered_scale, whiteTex);
		
		// Draw the thin highlight border
		GUI.color = borderColor;
		Rect darkRect = FillBorder (lightRect, 1.5f * bordered_scale, whiteTex);

		// Draw the image
		GUI.color = fillColor;
		FillCenteredCrop (darkRect, tex, texRatio); 

		GUI.color = originalGUIColor;
	}

	public void TryDrawOverlay ()
	{
		// if disabled, do nothing:
		if (!enabled) {
			return;
		}

		Color oldColor = GUI.color;
		GUI.color = Color.white;

		// Draw background	
		Rect slidBackgroundRect = SlideRect(backgroundRect);
		
		FillCenteredCrop(slidBackgroundRect, backgroundTex, 3.0f/2.0f);

		// Back buttons
		DrawButton(backBtn, back_pressed, back_normal);
		
		// Compute sliding offsets for overlay elements
		float x_offset = GetSlideOffsetX();
		float y_offset = GetSlideOffsetY();

		float bordered_scale = Rez.BorderedScale();

		// Without device payment support, only the disabled message and coin count are drawn, and
		// no items are shown.
		if (InAppPurchases.CanMakePayments ()) {
			string headline = "Coins and Upgrades";
			float titleX = titlePos.x + x_offset;
			float titleY = titlePos.y + y_offset;
			text.DrawTextLineMedium(1.0f, titleX, titleY, 0.16f * bordered_scale, headline, 0.5f, 0f);

			// Draw coins
			string mes = "You have: " + Persistent.GetMoney().ToString();
			
			float centerX = (fieldPos.x + valuePos.x)/2 + x_offset;
			float centerY = (fieldPos.y + valuePos.y) / 2 + y_offset + 2.0f * bordered_scale;
			
			// Draw base string
			Rect stringRect = text.DrawTextLineSmall (1.0f, centerX, centerY, 0.12f * bordered_scale, mes, 0.5f, 0);
		
			float coinWidth = 12.0f * bordered_scale;
			float coinHeight = 12.0f * bordered_scale;

			// To draw the coin:
			// to the right of the string, centered in the rect:
			float coinLeft = stringRect.x + stringRect.width + 1.0f * bordered_scale;
			float coinTop = stringRect.y + stringRect.height / 2 - coinHeight / 2 + 0.5f * bordered_scale;
												
			Rect coinRect = new Rect (coinLeft, coinTop, coinWidth, coinHeight);
			GUI.DrawTexture(coinRect, coinTex);	

			// OK, if we have looked up products, draw those:
			if(InAppPurchases.HasReceivedProductCatalog()){

				// Draw buttons for the three coin packs
				TryDrawCoinPack(0, CanPurchasePack0());
				TryDrawCoinPack(1, CanPurchasePack1());
				TryDrawCoinPack(2, CanPurchasePack2());
				
				TryDrawGenericItem (3, InAppPurchases.spidersId, 
					CanPurchaseSpiders(), HasBoughtSpiders(), "Unlock Spiders");
				
				TryDrawGenericItem (4, InAppPurchases.removeAdsId,
					CanPurchaseRemoveAds(), HasRemovedAds(), "Remove Adverts");
			

				if (awaitingPurchases) {
					string pendingHeader = "Waiting for purchases";
					string pendingFooter = "to complete...";
		
		
					float speed = 1.5f;
					// Pulses the text colour with a period of 1.5 seconds.
					float angle = (2 * Mathf.PI) * (Time.time / speed);
		
					float percentage = 0.5f + 0.5f * Mathf.Sin(angle);
	
					Color dark = Color.Lerp(text.BaseColor (), Color.black/2, 0.5f) ;
					Color light = Color.Lerp(text.BaseColor (), Color.white/2, 0.5f );
					Color c = Color.Lerp(dark, light, percentage); 
					float pendingX = Screen.width / 2f;
					float pendingYHigh = Screen.height / 2f + y_offset;
	
					// Draw pretty status message
					text.DrawTextLineSmall(c, pendingX, pendingYHigh, 0.12f * bordered_scale,
						pendingHeader, 0.5f, 1.0f);
					// extra line breaker
					text.DrawTextLineSmall(c, pendingX, pendingYHigh, 0.12f * bordered_scale,
						pendingFooter, 0.5f, -0.5f);
				}

			} else {
				// if not, draw another message letting us know that we are still waiting
				string waitMessage = "Loading shop items...";
				float centerX2 = (fieldPos.x + valuePos.x)/2 + x_offset;
				float centerY2 = (fieldPos.y + valuePos.y) / 2 + y_offset +  32.0f * bordered_scale;

				text.DrawTextLineSmall (1.0f, centerX2, centerY2, 0.12f * bordered_scale, waitMessage, 0.5f, 0);
			}
			
		} else {
			// If we can't purchase, draw an important message.
			
			float titleX = titlePos.x + x_offset;
			float titleY = titlePos.y + y_offset;
			
			Color messageColor = disabledTextTint;
			
			
			
			text.DrawTextLineSmall(messageColor, titleX, titleY, 0.12f * bordered_scale, 
				"In-App purchasing", 0.5f, 0);
				
			// extra line breaker
			text.DrawTextLineSmall(messageColor, titleX, titleY, 0.12f * bordered_scale,
				"disabled for device", 0.5f, -1.5f);
			
			string mes = "You have: " + Persistent.GetMoney().ToString();
			
			float centerX = (fieldPos.x + valuePos.x)/2 + x_offset;
			float centerY = (fieldPos.y + valuePos.y) / 2 + y_offset + 16.0f * bordered_scale;
			
			// Draw base string
			Rect stringRect = text.DrawTextLineSmall (1.0f, centerX, centerY, 0.12f * bordered_scale, mes, 0.5f, 0);
		
			float coinWidth = 12.0f * bordered_scale;
			float coinHeight = 12.0f * bordered_scale;

			// To draw the coin:
			// to the right of the string, centered in the rect:
			float coinLeft = stringRect.x + stringRect.width + 1.0f * bordered_scale;
			float coinTop = stringRect.y + stringRect.height / 2 - coinHeight / 2 + 0.5f * bordered_scale;
												
			Rect coinRect = new Rect (coinLeft, coinTop, coinWidth, coinHeight);
			GUI.DrawTexture(coinRect, coinTex);	
		}
	

		GUI.color = oldColor;
	}

	/// <summary>
	/// Coin packs are highlighted only when coins were requested and this pack alone would bring
	/// the balance up to that amount.
	/// </summary>
	bool HighlightCoinPack (bool insufficient) {
		return (requestedCoins>0) && (!insufficient);
	}
	
	bool HighlightGenericProduct (string productId) {
		return productId.Equals(requestedProductId);
	}

	// Draw a purchasable coinpack
	private void TryDrawCoinPack (int pack, bool canPurchase)
	{
		// Consider the purchase:
		string productId = InAppPurchases.coinPackIds[pack];
		
		if (! InAppPurchases.HasProduct(productId)) {
			return;
		}

		// Derive per-pack data
		string price = InAppPurchases.PriceAsString (productId);
		int amount = InAppPurchases.coinPackAmounts [pack];
		
		Rect rect = packRects[pack];
		Button btn = buyBtns[pack];
		Vector2 descrPosition = descrPositions[pack];

		// If we have an animation fade which means we are slightly offscreen
		// or something, these variables work out where exactly that is.
		float bordered_scale = Rez.BorderedScale ();
		float x_offset = GetSlideOffsetX();
		float y_offset = GetSlideOffsetY();
		
		// Compute if this purchase would give us enough money
		int currentMoney = Persistent.GetMoney();
		// With no request, requestedCoins is -1, so this is always false. For example, 30 coins
		// plus a 70-coin pack against a request of 120 gives 100 < 120, so the pack is greyed.
		bool insufficient = (currentMoney + amount) < requestedCoins;
		
		// Prepare to modify gui color.
		Color oldColor = GUI.color;
		
		// Draw button background
		DrawItemRect (SlideRect(rect), itemBackTextures[pack], HighlightCoinPack(insufficient));
		
		// Prerender the color codes from which we can choose
		bool shouldDarkenBasedOnBackgroundColor = insufficient; 
		Color baseColor = text.BaseColor() ;
		Color baseDarkenedColor = shouldDarkenBasedOnBackgroundColor ? grayedTextTint : baseColor;

		if (awaitingPurchases) {
			// Alter the color being used metaphorically over the baseDarkenedColor variables
			// variable rather than the more appropriate opacity variable.
			baseDarkenedColor.a *= 0.25f;
		}
		
		Color slightlyFaintColor = Color.white;
		
		if (awaitingPurchases) {
			slightlyFaintColor.a *= 0.25f;
		}
		
		// The first goodie message is like
		// "Buy 70   :"
		// but also needs to incorporate the little coin.
		
		// Draw the text of the price.
		// FIrst draw the base string:
		Rect stringRect = text.DrawTextLineSmall (
			baseDarkenedColor,
			descrPosition.x + x_offset,
			descrPosition.y + y_offset,
			0.12f * bordered_scale,
			"Buy " + amount,
			0,
			0.5f);
		
		// Now a little coin:
		// Choose rect size
		float coinWidth = 12.0f * bordered_scale;
		float coinHeight = 12.0f * bordered_scale;
		
		// To draw the coin:
		// to the right of the string, centered in the rect:
		float coinLeft = stringRect.x + stringRect.width + 1.0f * bordered_scale;
		float coinTop = stringRect.y + stringRect.height / 2 - coinHeight / 2 + 0.5f * bordered_scale;
		
		// Choose color
		GUI.color = slightlyFaintColor;
									
		Rect coinRect = new Rect (coinLeft, coinTop, coinWidth, coinHeight);
		GUI.DrawTexture(coinRect, coinTex);		
		
		// Now render the more boring second component of our string:
		// ":  $0.99"
		text.DrawTextLineSmall (baseDarkenedColor, coinLeft + coinWidth, stringRect.y, 0.12f * bordered_scale, " :  " + price, 0.0f, 0.0f);
	
		// OK, if we can afford it, place a clickable button on the item. 
		if (canPurchase) {
			// Render the button, again dimming the button slightly.
			GUI.color = slightlyFaintColor;
			DrawButton(btn, pack_pressed, pack_normal);		
		}

		// Restore gui color to default since I can't control the rendering order of buttons.
		GUI.color = oldColor;
	}
	
	private void TryDrawGenericItem (
		int pack,
		string productId,
		bool canPurchase,
		bool bought,
		string name)
	{
		if (! InAppPurchases.HasProduct(productId)) {
			return;
		}
		
		// Derive per-pack data
		string price = InAppPurchases.PriceAsString(productId);
		
		Rect rect = packRects[pack];
		Button btn = buyBtns[pack];
		
		// If we have an animation fade which means we are slightly offscreen
		// or something, these variables work out where exactly that is.
		float bordered_scale = Rez.BorderedScale ();
		float x_offset = GetSlideOffsetX();
		float y_offset = GetSlideOffsetY();
		
		// Prepare to modify gui color.
		Color oldColor = GUI.color;
		
		// Draw button background
		DrawItemRect (SlideRect(rect), itemBackTextures[pack],
			HighlightGenericProduct(productId));
		
		// Prerender the color codes from which we can choose
		Color baseColor = text.BaseColor() ;
		// During a coin request, the non-coin items are greyed even if they can be bought.
		bool notAfforded = requestedCoins > 0 || !canPurchase;
		Color baseDarkenedColor =  notAfforded ? grayedTextTint : baseColor;

		if (awaitingPurchases) {
			// Alter the color being used metaphorically over the baseDarkenedColor variables
			// variable rather than the more appropriate opacity variable.
			baseDarkenedColor.a *= 0.25f;
		}

		string mes = name + " :  " + price;
		
		Vector2 descrPosition = descrPositions[pack];

		text.DrawTextLineSmall (
			baseDarkenedColor,
			descrPosition.x + x_offset,
			descrPosition.y + y_offset,
			0.12f * bordered_scale, mes, 0, 0.5f);
		
		Color faintButtonCol = Color.white;
		
		if (awaitingPurchases) {
			faintButtonCol.a *= 0.25f;
		}

		// An item that cannot be bought and was never bought shows no button and no label.
		if (canPurchase) {
			// Draw a button if we have enough money
			GUI.color = faintButtonCol;							
			DrawButton(btn, pack_pressed, pack_normal);
		} else if (bought) {
			// Otherwise override with a full label saying that we have bought it.
			
			// Just draw some text instead of the button if we've got it
			Rect buttonRect = btn.GetRect();
			Vector2 pos = buttonRect.center;
			
			string boughtMes = "Bought";
		
			
			text.DrawTextLineSmall(
				baseDarkenedColor, 
				pos.x, 
				pos.y, 
				0.12f * bordered_scale, boughtMes, 0.5f, 0.5f);
			
		}

		// Restore gui color to default since I can't control the rendering order of buttons.
		GUI.color = oldColor;
	}

	private void DrawItemRect (Rect r, Texture2D backTex, bool highlight)
	{
		// Decide where to get out texture from 
		float backAlpha = 1.0f;
		
		// Rows without a texture fall back to a half-transparent black fill.
		if (backTex == null) {
			backAlpha = 0.5f;
			backTex = blackTexture;
		}
		
		
		if (highlight) {
			// Channels are given in 0-255 and divided down to Unity's 0-1 range.
			Color highlightColor = new Color (86, 74, 41, 255) / 255.0f;
			Color fillColor = new Color (1, 1, 1, backAlpha);
			DrawBorderedRect (r, backTex, 83.0f / 9.0f, highlightColor, fillColor);
			
		} else {
			Color oldGUIColor = GUI.color;
			GUI.color = new Color (1, 1, 1, backAlpha);
			FillCenteredCrop (r, backTex, 83.0f / 9.0f);
			GUI.color = oldGUIColor;
		}
	}

	float GetSlideOffsetX () {
		return 0;
	}
	
	float GetSlideOffsetY() {
		
	    float fade_in = Mathf.Clamp01 (sceneFadeInTimer / sceneFadeInDuration);
		float fade_out = Mathf.Clamp01 (sceneFadeOutTimer / sceneFadeOutDuration);					
			
		// Offsets run from -1 to 0 while fading in
		// and from 0 back to -1 while fading out.
		float offset = -(1.0f-fade_in+fade_out);
		float scale = offset > 0 ? 1 : -1;
			
		// Interpolate offsets from 0, 1
		float expandedPos = Mathf.SmoothStep(0, 1*scale, Mathf.Abs(offset));
			
		// Convert to a range
		float posy = expandedPos * Screen.height;
		
		return posy;
	}
	
	Rect SlideRect (Rect r) {
		// When the overlay is rising or falling, sways the items around
		r.x += GetSlideOffsetX();
		r.y += GetSlideOffsetY();
		return r;
	}


	/// <summary>
	/// Hit-testing uses the slid rect, so the button follows the overlay's slide animation instead
	/// of staying at its rest position.
	/// </summary>
	public class SlidingButton : Button
	{
		protected ShopOverlay shop;

		public SlidingButton (Rect r, ShopOverlay shop) : base (r)
		{
			this.shop = shop;
		}
	
		public SlidingButton (Rect r, ShopOverlay shop, Switch s) : base (r, s)
		{
			this.shop = shop;
		}

		public override Rect GetRect ()
		{
			return shop.SlideRect (r);
		}
	}
}
