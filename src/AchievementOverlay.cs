/*
 * Shows one Achievement at a time as a full-width banner over a coin waterfall and a white flash,
 * firing three sounds at set times, while later achievements wait in a first-in first-out queue.
 * UpdateOverlay must run each frame to advance the timers. Once displayTimer passes totalDuration
 * it calls DisplayNext, which credits the coin award through the OverlayScreen and then starts the
 * next queued item or clears the display. TryDrawOverlay draws everything from those same timers.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementOverlay {
	private static int coinNumber = 50;

	private static float fadeInDuration = 0.5f;
	private static float fadeOutDuration = 0.5f;
	
	private static float itemSlideInDuration = 0.5f;
	private static float itemHoldDuration = 5f;
	private static float itemSlideOutDuration = 0.5f;
	/// <summary>
	/// With these values an item lasts 0.5 + 5 + 0.5 = 6 s, and totalDuration is 0.5 + 6 + 0.5 = 7
	/// s.
	/// </summary>
	private static float itemDuration = itemSlideInDuration + itemHoldDuration + itemSlideOutDuration;
	
	private static float numberOfItems = 1;

	private static float itemsTotalDuration = itemDuration * numberOfItems;
	private static float totalDuration = fadeInDuration + itemsTotalDuration + fadeOutDuration;
	
	private Achievement displayed;
	private float displayTimer = 0;
	private float coinWaterfallTimer;
	
	private Queue<Achievement> queue = new Queue<Achievement>();
	
	private OverlayScreen overlays;
	
	private Texture2D flashTex;
	private Texture2D backTex;

	private TextRenderer text;
	
	private CoinWaterfall coins;

	/// <summary>
	/// These start true so that nothing plays before the first Display resets them.
	/// </summary>
	private bool hasPlayedAchieveSound1 = true;
	private bool hasPlayedAchieveSound2 = true;
	private bool hasPlayedShowerSound = true;

	public AchievementOverlay(OverlayScreen overlays) {
		this.overlays = overlays;

		backTex = MenuScreen.CreateTexture(overlays.achievementsBackgroundColor);
		flashTex = MenuScreen.CreateTexture(Color.white);

		text = Game.GetInstance().text;
		
		Rect screen = new Rect (0, 0, Screen.width, Screen.height);
		coins = new CoinWaterfall(overlays.coinTexes, screen);
		coins.SetFallDurationRange(0.75f, 1.5f);
		coins.SetSpawnDuration(2.5f);
	}
	
	void StartWaterfall() {
		coinWaterfallTimer = 0;
		coins.Initialize(coinNumber);
	}

	public void AddNewAchievement(Achievement a) {
		if (displayed == null) {
			Display(a);
			return;
		}
		
		queue.Enqueue(a);
	}
	
	public bool DisplayingItems() {
		return displayed != null;
	}
	
	void Display(Achievement a) {
		StartWaterfall();

		hasPlayedAchieveSound1 = false;
		hasPlayedAchieveSound2 = false;
		hasPlayedShowerSound = false;

		displayed = a;
		// The timer starts at minus the fade-in duration, so the first 0.5 s show only the flash
		// and coins; the banner background begins fading in at zero.
		displayTimer = -fadeInDuration;
	}
	
	public void UpdateOverlay() {
		if (displayed == null) {
			return;
		}
	
		coinWaterfallTimer += Time.deltaTime;
		displayTimer += Time.deltaTime;

		// This holds on the first update after Display, since the timer starts exactly at
		// -fadeInDuration and only grows.
		if (!hasPlayedShowerSound && displayTimer > -fadeInDuration) {
			hasPlayedShowerSound = true;
			TryPlay(overlays.audioCoinShower, "shower sound");
		}

		if (!hasPlayedAchieveSound1 && displayTimer > -0) {
			hasPlayedAchieveSound1 = true;
			TryPlay(overlays.audioAchievementAnnounce1, "achieve sound1");
		}
		
		// At 1 s the item text, which DrawItems offsets by fadeInDuration, has just finished its
		// 0.5 s slide in.
		if (!hasPlayedAchieveSound2 && displayTimer > itemSlideInDuration*2) {
			hasPlayedAchieveSound2 = true;
			TryPlay(overlays.audioAchievementAnnounce2, "achieve sound2");
		}

		if (displayTimer > totalDuration) {
			DisplayNext();
		}
	}

	private void TryPlay(AudioSource src, string name) {
		if (src != null) {
			src.Play();
		} else {
			Debug.LogWarning("Could not play sound: " + name);
		}
	}
	
	/// <summary>
	/// Must only run while an achievement is displayed, since it reads that achievement's coin
	/// award. With an empty queue it calls Display(null), which still resets the waterfall and the
	/// sound flags but stops further updating and drawing.
	/// </summary>
	public void DisplayNext() {
		overlays.AddMoneyAward(displayed.coinAward);
		
		bool last = (queue.Count == 0);
		Display(last ? null : queue.Dequeue());
	}
	
	public void TryDrawOverlay() {
		if (displayed == null) {
			return;
		}
	
		float scale = 32 * Rez.BorderedScale();

		float coinStart = 0.25f;

		float coinWaterfallAge = coinWaterfallTimer - coinStart;

		coins.DrawWaterfall(coinWaterfallAge, scale);
		
		
		
		// draw white flash
		float spawnTime = coinWaterfallTimer;
		float flashFadeIn = 0.25f;
		float flashFadeOut = 1;
			
		float fadeInAlpha = Mathf.Clamp01(spawnTime / flashFadeIn);
		// Example: at 0.25 s the flash is full, at 0.75 s it is at half, and from 1.25 s on it is
		// gone. It is then drawn at half of that opacity.
		float fadeOutAlpha = Mathf.Clamp01( (spawnTime - flashFadeIn) / flashFadeOut);
		
		float flashAlpha = fadeInAlpha * (1 - fadeOutAlpha);
		
		Color c = GUI.color;
		GUI.color = new Color(1, 1, 1, flashAlpha / 2);
		GUI.DrawTexture(Rez.RectCoveringEntireScreen(), flashTex);
		GUI.color = c;
		
		
		// item display
		Rect backRect = Rez.RectFrom480x320Bordered(0, 48, 0, 96, true, true);
		
		// Stretches the banner across the whole screen width, keeping only the vertical placement
		// from the 480x320 layout.
		backRect.xMin = 0;
		backRect.xMax = Screen.width;
		
		
		float signedAlpha = SmoothedSignedTrapezAlpha(displayTimer, fadeInDuration, itemsTotalDuration, fadeOutDuration);
		
		DrawBackground(backRect, 1 * (1 - Mathf.Abs(signedAlpha)));
		
		
		DrawItems(backRect, displayTimer - fadeInDuration);
	}
	
	void DrawItems(Rect r, float timeDisplayed) {
		DrawItemHeaderTitleAward(r, timeDisplayed);

	}
	
	void DrawItemHeaderTitleAward(Rect backRect, float timeDisplayed) {
		if (timeDisplayed < 0 && timeDisplayed > itemDuration) {
			return;
		}
		
		float trapezAlpha = SmoothedSignedTrapezAlpha(timeDisplayed, itemSlideInDuration, itemHoldDuration, itemSlideOutDuration);
		

		// A trapez value of -1 puts the text centre at 1.5 screen widths, off the right edge. A
		// value of 0 centres it, and 1 moves it to -0.5 widths. So the text enters from the right
		// and leaves to the left.
		float x = Screen.width * (-trapezAlpha + 0.5f);
		float y = (backRect.yMin + backRect.yMax) / 2;

		float relScale = Rez.BorderedScale();
		
		string header = "New Achievement!";
		string title = displayed.title;
		
		text.DrawTextLineSmall(1, x, y - 8 * relScale, 0.12f * relScale, header, 0.5f, 2.5f);
		
		text.DrawTextLineMedium(1, x, y - 8 * relScale, 0.16f * relScale, title, 0.5f, 0.5f);
		
		
		
		// draw coin award

		float coinWidth = 16 * relScale;
		float coinHeight = 16 * relScale;
		
		int coinAward = displayed.coinAward;
		string awardText = "+" + coinAward;

		Rect textRect = text.DrawTextLineMedium(1, x - coinWidth/2, y - 8 * relScale, 0.16f * relScale, awardText, 0.5f, -1.5f);

		float coinXPos = textRect.x + textRect.width + 1f * relScale;
		float coinYPos = textRect.y + textRect.height/2 - coinHeight/2 + 0.5f * relScale;
		
		float holdStart = 0.5f;
		
		float coinAnimAge = timeDisplayed - itemSlideInDuration - holdStart;
		float coinAnimDuration = itemHoldDuration - holdStart;
		
		// Unity's SmoothStep clamps its parameter, so the coin stays on its first frame until 0.5
		// s into the hold and stays on its last frame once the hold ends.
		float coinAnimAlpha = Mathf.SmoothStep(0, 1, coinAnimAge / coinAnimDuration);
		
		int cycleOffset = 7;
		int cycleMultiples = 5;
		
		Texture2D[] coinTexes = overlays.coinTexes;
		
		int texLength = coinTexes.Length;
		
		
		int coinIndex = Mathf.RoundToInt(texLength * cycleMultiples * coinAnimAlpha );
		
		// The texture set is cycled five times over the animation, starting at offset 7. With 8
		// textures, halfway gives round(20) = 20 and (7 + 20) % 8 = 3. coinTexes must be non-empty
		// for the modulo.
		int coinTexIndex = (cycleOffset + coinIndex) % texLength;
		

		GUI.DrawTexture(new Rect(coinXPos, coinYPos, coinWidth, coinHeight), coinTexes[coinTexIndex]);

	}
	
	void DrawItemHeader(Rect backRect, float timeDisplayed) {
		if (timeDisplayed < 0 && timeDisplayed > itemDuration) {
			return;
		}
		
		float trapezAlpha = SmoothedSignedTrapezAlpha(timeDisplayed, itemSlideInDuration, itemHoldDuration, itemSlideOutDuration);
		

		float x = Screen.width * (-trapezAlpha + 0.5f);
		float y = (backRect.yMin + backRect.yMax) / 2;

		float relScale = Rez.BorderedScale();
		
		string header = "New Achievement!";
		string title = displayed.title;
		
		text.DrawTextLineSmall(1, x, y - 8 * relScale, 0.12f * relScale, header, 0.5f, 1.25f);
		
		text.DrawTextLineMedium(1, x, y - 8 * relScale, 0.16f * relScale, title, 0.5f, -0.25f);
	}
	
	void DrawItemAward(Rect backRect, float timeDisplayed) {
		if (timeDisplayed < 0 && timeDisplayed > itemDuration) {
			return;
		}
		
		float trapezAlpha = SmoothedSignedTrapezAlpha(timeDisplayed, itemSlideInDuration, itemHoldDuration, itemSlideOutDuration);

		float x = Screen.width * (-trapezAlpha + 0.5f);
		float y = (backRect.yMin + backRect.yMax)/2;
		
		int coinAward = displayed.coinAward;
		float relScale = Rez.BorderedScale();
		string award = "+" + coinAward + " coins awarded!";
		text.DrawTextLineMedium(1, x, y, 0.16f * relScale, award, 0.5f, -0.25f);
	}
	
	/// <summary>
	/// Maps time to -1 before the start, eases from -1 to 0 over fadeIn, holds 0 for hold, eases
	/// from 0 to 1 over fadeOut, and stays at 1 after that. Example: fadeIn 0.5 and time 0.25 give
	/// SmoothStep(-1, 0, 0.5) = -0.5.
	/// </summary>
	float SmoothedSignedTrapezAlpha(float time, float fadeIn, float hold, float fadeOut) {
		if (time < 0) {
			return -1;
		}
		
		if (time < fadeIn) {
			float alpha = time / fadeIn;
			return Mathf.SmoothStep(-1, 0, alpha);
		}
		
		time -= fadeIn;
		
		if (time < hold) {
			return 0;
		}
		
		time -= hold;
		
		if (time < fadeOut) {
			float alpha = time / fadeOut;
			return Mathf.SmoothStep(0, 1, alpha);
		}
		
		return 1;
	}
	
	void DrawBackground(Rect r, float opacity) {
		Color c = GUI.color;
		GUI.color = new Color(1, 1, 1, opacity);
		
		GUI.DrawTexture(r, backTex);

		GUI.color = c;
	}
}
