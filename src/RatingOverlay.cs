/*
 * Shows an animated overlay when the star rating earned from a level's highscore exceeds the
 * rating already shown for it. Start, and each finished animation, call CheckImprovements. It
 * scans the continent levels and then the world tour, and queues the first improvement found. If
 * none is found, it disables the component and hands off to the info overlay or the advertisement
 * hooks. UpdateAnimation advances one shared timer, and TryDrawOverlay draws from it: fade in,
 * stars filling from the old count to the new, hold, stars flying to the level's badge, then fade
 * out. Past the total duration, the new rating is saved as displayed and the next improvement is
 * checked.
 */
using UnityEngine;

public class RatingOverlay : MonoBehaviour {

	/// <summary>
	/// Infinity means nothing is drawn. When an improvement is found in Start, the timer ends at
	/// -0.5 minus 0.25, so the fade-in begins 0.75 s later. Infinity minus 0.25 stays infinity.
	/// </summary>
	private float displayTimer = Mathf.Infinity;
	private int levelId = -1;
	private int obtained = -1;
	private int displayed = -1;

	private float fadeInDuration;
	private float animationDelay;
	private float animationDuration;
	private float holdDuration;
	private float fadeOutDuration;
	private float fadeOutDelay;
	private float fadeOutEnd;
	private float collectDuration;
	private float collectDelay;
	private float collectEnd;
	private float totalDuration;

	public static int starsPerRow = 5;
	public static int worldTourRows = 4;
	/// <summary>
	/// Entry 0 holds four rows of five stars, and the other entries one row each. Level ids index
	/// this table directly.
	/// </summary>
	public static int[] levelMaxStars = {
		starsPerRow * worldTourRows, starsPerRow, starsPerRow, starsPerRow, starsPerRow, starsPerRow
	};
	/// <summary>
	/// Indexed by world tour rating, with one entry for each star count from 0 to 20.
	/// </summary>
	private static string[] worldTourTitles = {
		"0. No title",
		"1. Finder", "2. Collector", "3. Catcher", "4. Challenger", 
		"5. Explorer", "6. Risk taker", "7. Adventurer", "8. Professionel", 
		"9. Ranger", "10. Expert", "11. Bushman", "12. Master",
		"13. Champion", "14. Commander", "15. Chief", "16. Magician", 
		"17. Sensei", "18. Wizard", "19. Rikki Tikki Tavi", "20. Steve"
	};
	
	public Texture2D continentBackgroundTex;
	public Texture2D worldTourBackgroundTex;
	public Texture2D starRevealedTex;
	public Texture2D starHiddenTex;
	public Texture2D[] badgesRevealedTexes;
	public Texture2D badgesHiddenTex;
	public Texture2D[] starsTexes;
	private TextRenderer text;
	
	private Texture2D backgroundTex;
	/// <summary>
	/// True means no announcement is pending. DisplayImprovement clears it so the sound plays once
	/// the fade-in is over.
	/// </summary>
	private bool playedAnnounce = true;

	public AudioSource audioAnnounce;
	public SpiderInfoOverlay info;

	void Start() {
		backgroundTex = MenuScreen.CreateBlackTexture();
		text = Game.GetInstance().text;

		if (!CheckImprovements()) {
			Debug.Log("No rating improvement to display!");
			
			if (info.ShouldShow()) {
				info.Show();
			} else if (!Persistent.HasRemovedAdvertisement()) {
				DeviceFeatures.AdvertisementOpportunity();
			}
		}
		this.displayTimer -= 0.25f;
	}

	/// <summary>
	/// Lays out the timeline. For example, two new stars give a duration of 0.5. Fade-out then runs
	/// from 0.75 + 1 + 0.5 + 1.5 = 3.75 to 4.5, and collecting runs from 3.25 to 3.75, so
	/// totalDuration is 4.5.
	/// </summary>
	private void ComputeAnimationTime(float duration) {
		this.fadeInDuration = 0.75f;
		this.animationDelay = 1f;
		this.animationDuration = duration;
		this.holdDuration = 1.5f;
		this.fadeOutDuration = 0.75f;
		this.fadeOutDelay = this.fadeInDuration + this.animationDelay 
			+ this.animationDuration + this.holdDuration;
		this.fadeOutEnd = this.fadeOutDelay + this.fadeOutDuration;

		this.collectDuration = 0.5f;
		this.collectDelay = this.fadeOutDelay - this.collectDuration;
		this.collectEnd = this.collectDelay + this.collectDuration;
		this.totalDuration = Mathf.Max(this.fadeOutEnd, this.collectEnd);
	}

	public bool CheckImprovements() {
		// The first continent whose rating rose wins. The world tour is checked only when no
		// continent has a pending display.
		foreach (int continentId in Game.ContinentLevelIds) {
			int obtained = RatingOverlay.ComputeRatingContinent(continentId);
			if (CheckImprovement(continentId, obtained)) {
				return true;
			}
		}
		int obtainedWorldTour = RatingOverlay.ComputeRatingWorldTour();
		if (CheckImprovement(Game.levelIdMultilane, obtainedWorldTour)) {
			return true;
		}
		// With nothing left to show, disabling stops UpdateAnimation from saving or rechecking
		// again.
		enabled = false;
		return false;
	}
	
	private bool CheckImprovement(int levelId, int obtained) {
		int displayedValue = Persistent.GetDisplayedRating(levelId);
		if (obtained <= displayedValue) {
			return false;
		}
		Debug.Log("Displaying improvment for level with id: " + levelId);
		DisplayImprovement(levelId, obtained, displayedValue);
		return true;
	}

	private void DisplayImprovement(int levelId, int obtained, int displayed) {
		// Each newly earned star gets a quarter second to fill.
		ComputeAnimationTime(0.25f * (obtained - displayed));
		this.playedAnnounce = false;
		this.displayTimer = -0.5f;
		this.levelId = levelId;
		this.obtained = obtained;
		this.displayed = displayed;
	}

	public void UpdateAnimation() {
		this.displayTimer += Time.deltaTime;
		
		// Saving obtained as displayed before rechecking is what moves CheckImprovements on to the
		// next level. Without it, the same improvement would be found again.
		if (this.enabled && this.displayTimer > this.totalDuration) {
			Persistent.SetDisplayedRating(levelId, this.obtained);
			
			if (!CheckImprovements()) {
				Debug.Log ("No more rating improvement to display!");

				if (info.ShouldShow()) {
					info.Show();
				} else {
					bool shouldAdvertise = !Persistent.HasRemovedAdvertisement();
					DeviceFeatures.SignificantEvent(shouldAdvertise);
				}
			}
		}

		if (!this.playedAnnounce && this.displayTimer > this.fadeInDuration) {
			this.playedAnnounce = true;
			this.audioAnnounce.Play();
		}
	}

	public void TryDrawOverlay() {
		if (this.displayTimer < this.totalDuration) {
			DrawStarsObtained();
		}
	}

	private void DrawStarsObtained() {
		// Filling starts after the fade-in and the delay. For example, with displayed 1, obtained
		// 3, timer 2.0 and duration 0.5: displayTime is 0.25, normalizedTime is 0.5, and starValue
		// is 2.
		float displayTime = this.displayTimer - this.fadeInDuration 
			- this.animationDelay;
		float ratingTime = this.animationDuration;
		float normalizedTime = Mathf.Clamp01(displayTime / ratingTime);
		float starValue = Mathf.Lerp(this.displayed, this.obtained, 
			normalizedTime);

		float fadeIn = Mathf.Clamp01(this.displayTimer / this.fadeInDuration);

		float fadeOutTime = this.displayTimer - this.fadeOutDelay;
		float fadeOut = 1f - Mathf.Clamp01(fadeOutTime / this.fadeOutDuration);

		// The product of both ramps covers both ends of the timeline. The negative timer during
		// the lead-in gives a fadeIn of 0.
		float opacity = Mathf.Clamp01(fadeIn * fadeOut);

		if (this.levelId == Game.levelIdMultilane) {
			DrawWorldTourImprovement(opacity, starValue);
		} else {
			DrawContinentImprovement(opacity, starValue);
		}
	}

	private void DrawContinentImprovement(float opacity, float starValue) {
		Color oldColor = GUI.color;
		// Half-opacity black dims the scene behind the panel.
		GUI.color = new Color(1f, 1f, 1f, opacity / 2f);
		GUI.DrawTexture(Rez.RectCoveringEntireScreen(), this.backgroundTex);

		float w = 216f, h = 105.5f;
		Texture2D tex = this.continentBackgroundTex;
		GUI.color = new Color(1f, 1f, 1f, opacity);
		DrawBackground(tex, w, h);

		float screenScale = Rez.BorderedScale();
		float x = Screen.width / 2f;
		float y = Screen.height / 2f - 32 * screenScale;
		Color c = HeaderColor(opacity);
		text.DrawTextLineMedium(c, x, y, 0.14f * screenScale, 
			"Star Rank Improved!", 0.5f, 0.5f);

		Vector2 firstStar = new Vector2(42, 42);
		Vector2 offset = new Vector2(240, 168);
		Vector2 frame = new Vector2(42, 42);
		DrawImprovementStars(false, 1, starValue, opacity, frame, offset, firstStar);

		GUI.color = oldColor;
	}

	private void DrawWorldTourImprovement(float opacity, float starValue) {
		Color oldColor = GUI.color;
		GUI.color = new Color(1f, 1f, 1f, opacity / 2f);
		GUI.DrawTexture(Rez.RectCoveringEntireScreen(), this.backgroundTex);

		float w = 246.5f, h = 229f;
		Texture2D tex = this.worldTourBackgroundTex;
		GUI.color = new Color(1f, 1f, 1f, opacity);
		DrawBackground(tex, w, h);

		// The title is looked up by the newly obtained world tour rating.
		string title = worldTourTitles[this.obtained];

		float screenScale = Rez.BorderedScale();
		float x = Screen.width / 2f;
		float y = Screen.height / 2f - 92 * screenScale;
		Color c = HeaderColor(opacity);
		text.DrawTextLineMedium(c, x, y, 0.14f * screenScale, 
			"New title: " + title, 0.5f, 0.5f);

		Vector2 firstStar = new Vector2(42, 42);
		Vector2 offset = new Vector2(240, 112);
		Vector2 frame = new Vector2(42, 42);
		DrawImprovementStars(true, worldTourRows, starValue, opacity, frame, offset, firstStar);

		GUI.color = oldColor;
	}

	private Color HeaderColor(float opacity) {
		Color c = text.BaseColor();
		c.a *= opacity;
		return c;
	}

	/// <summary>
	/// Every slot first gets the hidden texture. Stars below the previous count are drawn in full,
	/// and newly earned ones grow with starValue and then fly off through DrawCollectible.
	/// Non-level rows use one badge texture per row, with one star overlay per column.
	/// </summary>
	private void DrawImprovementStars(bool overlayStars, int rows, float starValue,
	                                  float baseOpacity, Vector2 frame, 
	                                  Vector2 offset, Vector2 size) {
		for (int r = 0; r < rows; r++) {
			for (int i = 0; i < starsPerRow; i++) {
				int starIndex = r * starsPerRow + i;
				bool isLevel = this.levelId != Game.levelIdMultilane;
				Texture2D obtainedTex = isLevel ? this.starRevealedTex : this.badgesRevealedTexes[r];
				Texture2D missingTex = isLevel ? this.starHiddenTex : this.badgesHiddenTex;
				// Centres each row on offset.x. With 5 per row the factor is 2, so with offset 240
				// and frame 42 the columns sit from 156 to 324.
				float offsetFactor = RatingOverlay.starsPerRow / 2.0f - 0.5f;
				float x = offset.x + frame.x * (i - offsetFactor);
				float y = offset.y + frame.y * r;
				DrawCentered(missingTex, baseOpacity, x, y, size.x, size.y);
				if (starIndex < this.displayed) {
					DrawCentered(obtainedTex, baseOpacity, x, y, size.x, size.y);
					if (overlayStars) {
						Texture2D starTex = this.starsTexes[i];
						DrawCentered(starTex, baseOpacity, x, y, size.x, size.y);
					}
				} else if (starValue > starIndex) {
					//We only draw stars that were obtained
					float adjustment = Mathf.Clamp01(starValue - starIndex);
					// The part of starValue past this index scales both size and opacity. For
					// example, a starValue of 2.4 draws index 2 at 0.4 of each.
					float w = size.x * adjustment;
					float h = size.y * adjustment;
					float opacity = baseOpacity * adjustment;
					DrawCollectible(obtainedTex, opacity, x, y, w, h, 
						overlayStars, i);
				}
			}
		}
	}

	private void DrawBackground(Texture2D tex, float w, float h) {
		// Centres a w by h panel on the 480x320 reference canvas before Rez maps it to the screen.
		float x = 480f/2 - w/2;
		float y = 320f/2 - h/2;
		Rect r = Rez.RectFrom480x320Bordered(x, y, w, h);
		GUI.DrawTexture(r, tex);
	}

	private void DrawCollectible(Texture2D tex, float opacity, 
	                             float x, float y, float w, float h,
	                             bool overlayStars, int starIndex) {
		// During the last collectDuration before the fade-out, each new star moves from its slot
		// toward the level's badge position and shrinks to half size.
		float collectTime = this.displayTimer - this.collectDelay;
		float normalizedTime = Mathf.Clamp01(collectTime / this.collectDuration);
		Vector2 startPos = new Vector2(x, y);
		Vector2 endPos = LevelSelector.BadgePosition(this.levelId);
		Vector2 currentPos = Vector2.Lerp(startPos, endPos, normalizedTime);
		Vector2 currentSize = new Vector2(w, h);
		Vector2 finalSize = currentSize / 2f;
		Vector2 adjustedSize = Vector2.Lerp(currentSize, finalSize, normalizedTime);

		DrawCentered(tex, opacity, currentPos.x, currentPos.y, adjustedSize.x, adjustedSize.y);
		
		if (overlayStars) {
			Texture2D starTex = this.starsTexes[starIndex];
			DrawCentered(starTex, opacity, currentPos.x, currentPos.y, adjustedSize.x, adjustedSize.y);
		}
	}

	private void DrawCentered(Texture2D tex, float opacity, float x, float y, float w, float h) {
		Rect r = Rez.RectFrom480x320Bordered(x, y, w, h);
		// Shifting by half the mapped size makes (x, y) the centre of the drawn rect rather than
		// its corner.
		r.x -= r.width / 2f;
		r.y -= r.height / 2f;
		Color oldColor = GUI.color;
		GUI.color = new Color(1f, 1f, 1f, opacity);
		GUI.DrawTexture(r, tex);
		GUI.color = oldColor;
	}
	
	public static string DisplayedWorldTourTitle() {
		int value = Persistent.GetDisplayedRating(0);
		return worldTourTitles[value];
	}
	
	public static int ComputeRatingContinent(int levelId) {
		int maxStars = levelMaxStars[levelId];
		float levelRatio = Mathf.Clamp01(LevelScoreRatio(levelId));
		// Adding 0.5 lets a full score reach maxStars and nudges ratios upward. For example, with
		// 5 stars, a ratio of 0.9 gives floor(4.95) = 4, while 0.91 gives floor(5.005) = 5.
		int ratingObtained = Mathf.FloorToInt((maxStars + 0.5f) * levelRatio);
		return Mathf.Clamp(ratingObtained, 0, maxStars);
	}
	
	public static int ComputeRatingWorldTour() {
		int levelId = Game.levelIdMultilane;
		int maxStars = levelMaxStars[levelId];
		float levelRatio = Mathf.Clamp01(LevelScoreRatio(levelId));
		// The square root awards stars sooner. A ratio of 0.25 becomes 0.5, giving floor(20.5 ×
		// 0.5) = 10 of 20.
		levelRatio = Mathf.Pow(levelRatio, 0.5f);
		int ratingObtained = Mathf.FloorToInt((maxStars + 0.5f) * levelRatio);
		return Mathf.Clamp(ratingObtained, 0, maxStars);
	}
	
	public static float LevelScoreRatio(int levelId) {
		int levelScore = Persistent.GetHighscore(levelId);
		int maxScore = Game.GetLevelMaxScore(levelId);
		return ((float) levelScore) / ((float) maxScore);
	}
}
