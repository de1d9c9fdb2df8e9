/*
 * Draws the in-level HUD and the modal result overlays with Unity's immediate-mode GUI. Game code
 * calls SnakeWon, LevelWon and similar entry points, which go through Show to set curOverlay and
 * reset the shared timers. Each draw routine shows a shoutout for overlayDelay seconds, then the
 * box, and marks itself complete once its lines are revealed. Update then runs the coin count and
 * any queued achievements before Continue and Retry fade in. A click leads through ContinueOverlay
 * to a fade-out and RemoveOverlay, which hands control back to the player. Timers use
 * NegativeInfinity for not started and PositiveInfinity for finished or skipped.
 */
using System;
using UnityEngine;

public class OverlayScreen : MenuScreen
{
	public Texture2D levelLostOverlay;
	
	public Texture2D levelWonOverlay;

	public Texture2D outcomeEscapedOverlay;
	public Texture2D outcomeWonOverlay;
	public Texture2D outcomeBittenOverlay;
	
	public Texture2D outcomeSpiderEscapedOverlay;
	public Texture2D outcomeSpiderWonOverlay;
	public Texture2D outcomeSpiderBittenOverlay;
	
	public Texture2D treasureFoundBasicAfricaOverlay;
	public Texture2D treasureFoundBasicAustraliaOverlay;
	public Texture2D treasureFoundRandomOverlay;
	public Texture2D treasureElsewhereOverlay;
	
	public Texture2D treasureMapOverlay;
	public Texture2D treasureMarkingCross;
	public Texture2D treasureMarkingChest;
	
	public Texture2D digButton_normal;
	public Texture2D digButton_pressed;
	
	public Texture2D mapButton_normal;
	public Texture2D mapButton_pressed;

	public Texture2D exit_normal;
	public Texture2D exit_pressed;
	
	public Texture2D stay_normal;
	public Texture2D stay_pressed;
	
	public Texture2D restart_normal;
	public Texture2D restart_pressed;
	
	public Texture2D back_normal;
	public Texture2D back_pressed;
	
	public Texture2D continue_normal;
	public Texture2D continue_pressed;
	
	public Texture2D retry_normal;
	public Texture2D retry_pressed;
	
	public Texture2D backConfirmTex;
	
	public AudioSource audioOutcomeChicken;
	public AudioSource audioOutcomeBitten;
	
	public SoundSource audioOutcomeWon;
	
	public AudioSource audioLevelWon;
	public AudioSource audioLevelLost;
	
	public AudioSource audioChickenPaused;
	
	public AudioSource audioMapFound;
	public AudioSource audioTreasureFound;
	public AudioSource audioTreasureElsewhere;
	
	public AudioSource audioAchievementAnnounce1;
	public AudioSource audioAchievementAnnounce2;
	
	public Texture snakeIconTextureEmpty;
	public Texture snakeIconTextureCheck;
	public Texture snakeIconTextureCross;
	public Texture snakeBarBack;
	public Texture snakeBarFront;
	public Texture snakeBarIndicator;
	
	public Texture dangerTex;
	public Texture serumTex;
	public Texture placeFingerArrowsTexture;
	
	/// <summary>
	/// Selects which overlay TryDrawOverlays draws and what RemoveOverlay hands back. None means
	/// the plain combat HUD, and ChickenPaused is drawn without a box.
	/// </summary>
	OverlayType curOverlay = OverlayType.None;
	
	public ProlongedLoadingScreen loadingScreen;
	public CameraControl camControl;
	public PlayerControl player;
	public ShopOverlay shop;
	
	TextRenderer text;
	
	/// <summary>
	/// Seconds since the last Show. Below overlayDelay the shoutout is drawn, and above it the box.
	/// ClickedOverlay sets it to PositiveInfinity so every timed line counts as already revealed.
	/// </summary>
	float overlayFadeInTimer = 0;
	/// <summary>
	/// Holds NegativeInfinity until the current draw routine calls
	/// EnsureOverlayDrawCompletedStarted. From 0, Update advances it only once the coin count and
	/// achievements are done. The buttons need it above 0 and fade in over its first 0.25 s.
	/// </summary>
	float overlayDrawCompletedTimer = float.NegativeInfinity;
	
	/// <summary>
	/// Cleared by Show each time an overlay opens.
	/// </summary>
	public bool overlayReleased = false;
	
	enum OverlayType {
		None,
		LevelWon,
		LevelLost,
		ChickenPaused,
		OutcomeWon,
		OutcomeBitten,
		OutcomeEscaped,
		MapFound,
		MapShown,
		TreasureFoundBasicAfrica,
		TreasureFoundBasicAustralia,
		TreasureFoundRandom,
		TreasureElsewhere,
	}
	
	enum TargetScene {
		Menu,
		Next,
		Same,
		Unset,
	}
	/// <summary>
	/// With Unset, the scene switch in Update does nothing even after the fade-out finishes.
	/// </summary>
	TargetScene fadeToScene = TargetScene.Unset;
	
	/// <summary>
	/// NegativeInfinity means no fade-out is running. StartOverlayFadeout stores minus the delay,
	/// so the value reaches overlayFadeoutDuration after the delay plus 0.5 s, and Update then
	/// calls RemoveOverlay.
	/// </summary>
	float overlayFadeoutTimer = float.NegativeInfinity;
	
	public Camera[] cameras;
	
	AchievementOverlay achievements;
	public Color achievementsBackgroundColor;
	
	float overlayFadeoutDuration = 0.5f;
	float multiplierFadeDuration = 0.5f;
	/// <summary>
	/// PositiveInfinity keeps the multiplier animation at its end state. StartMultiplierFade(0)
	/// replays the 0.5 s crossfade from the previous multiplier to the current one.
	/// </summary>
	float multiplierFadeTimer = float.PositiveInfinity;
	
	/// <summary>
	/// Vertical offset unit in 480x320 points. The score sits a full unit below the shared anchor
	/// and the multiplier half a unit below it.
	/// </summary>
	int multHeight = 32;
	
	public Texture2D[] coinTexes;
	
	float moneyAdditionDuration = 1.5f;
	/// <summary>
	/// Holds NegativeInfinity until DisplayMoneyAddition sets it to 0. Update advances it only
	/// while an overlay has completed its draw, so the coin count waits for the overlay.
	/// PositiveInfinity marks a skipped count.
	/// </summary>
	float moneyAdditionTimer = float.NegativeInfinity;
	
	/// <summary>
	/// reachedMoneyCount is the coin number DrawOverlayMoneyAward has shown so far.
	/// CheckPlayMoneyCount plays one tick per frame until playedMoneyCount catches up, so a jump of
	/// 5 coins sounds over 5 frames.
	/// </summary>
	int playedMoneyCount = 0;
	int reachedMoneyCount = 0;
	
	public AudioSource audioCoinShower;
	
	public AudioSource audioPostCountBig;
	public AudioSource audioPostCountMedium;
	public AudioSource audioPostCountSmall;
	
	/// <summary>
	/// Ticks cycle through this array by playedMoneyCount modulo its length. For example, with 3
	/// sources the seventh tick, played count 6, uses index 0.
	/// </summary>
	public AudioSource[] audioPreCounts;
	
	public Texture2D coinTex;
	
	/// <summary>
	/// Built in Start over a strip at the right edge. TryDrawCoinWaterfall animates it from
	/// moneyAdditionTimer.
	/// </summary>
	CoinWaterfall coins;

	/// <summary>
	/// Camera field of view blended by danger. AdjustFov(0.5) gives 26.25, halfway between these
	/// two values.
	/// </summary>
	public float fovBase = 28.5f;
	public float fovDanger = 24f;

	/// <summary>
	/// A treasure sound waits here until overlayFadeInTimer reaches the stored delay, so it plays
	/// as the box replaces the shoutout.
	/// </summary>
	AudioSource overlayDelayedAudio;
	float overlayDelayedAudioDelay = 0;
	
	/// <summary>
	/// Set by the first press of the map button. The dig button is only available and enabled after
	/// that.
	/// </summary>
	bool hasShownMap = false;
	
	/// <summary>
	/// Both are eased in Update. They rise at 2 per second (0.5 s to full) while the back button is
	/// enabled and the screen is untouched, and fall at 4 per second (0.25 s) otherwise.
	/// </summary>
	float backButtonAlpha;
	float questButtonAlpha;
	
	/// <summary>
	/// Exactly one of these grows each frame while the other is held at 0, so each measures how
	/// long the current touch or release has lasted.
	/// </summary>
	float touchedTimer;
	float releasedTimer;
	
	/// <summary>
	/// Advances only after the loading screen starts fading out, so the level title timing counts
	/// from then.
	/// </summary>
	float levelTitleTimer;
	
	public bool disableSnakeBar;
	
	/// <summary>
	/// Next free slot in snakeIconState. Snake outcomes write 1 for won or 2 for lost there and
	/// advance it. UndoEncounter steps back and clears the slot to 0, which draws as empty.
	/// </summary>
	int curSnakeState;
	int[] snakeIconState;
	
	static string diggingShoutoutText = "Digging...";
	/// <summary>
	/// Formats with thousands grouping and no decimals, e.g. 12345 as 12,345 under an English
	/// culture.
	/// </summary>
	static string pointFmt = "{0:#,##0}";
	
	protected override void Start()
	{
		// base.Start runs first. The coin area, buttons, icon slots and text renderer are then set
		// up here, before OnGUI draws with them.
		base.Start();
		
		achievements = new AchievementOverlay(this);
		
		// The coin waterfall area spans from 48 to 8 scaled points inside the right screen edge,
		// over the lower half of the screen. For example, a width of 960 with scale 2 gives x from
		// 864 to 944.
		float leftMargin = Screen.width - 48  * Rez.BorderedScale();
		float rightMargin = Screen.width - 8 * Rez.BorderedScale();
		
		float topMargin = Screen.height/2f;
		float bottomMargin = Screen.height;
		Rect area = new Rect(leftMargin, topMargin, rightMargin-leftMargin, bottomMargin-topMargin);
		coins = new CoinWaterfall(coinTexes, area);
		
		CreateGUIRects();
		
		// One icon slot per allowed encounter. Every slot starts at 0, which draws as empty.
		snakeIconState = new int[PlayerControl.EncountersLimit];
		text = Game.GetInstance().text;
		
		// Assigned after base.Start, so it replaces any value the base class left in this
		// inherited timer.
		sceneFadeInTimer = float.PositiveInfinity;
		
		Cfg.TryDetectResolution();
	}
	
	/// <summary>
	/// Indexed by continentId - 1, as is the colour table below, so continent ids 1 to 5 map onto
	/// these five entries.
	/// </summary>
	public static string[] difficultyTexts = { "Very Easy", "Easy", "Medium", "Hard", "Very Hard" };
	
	public static Color[] difficultyFontColors = { 
		new Color(38/255f, 190/255f, 0/255f, 255/255f), 
		new Color(132/255f, 218/255f, 0/255f, 255/255f), 
		new Color(238/255f, 189/255f, 0/255f, 255/255f), 
		new Color(255/255f, 93/255f, 00/255f, 255/255f), 
		new Color(255/255f, 33/255f, 00/255f, 255/255f) 
	};
	
	static string placeYourFingerText = "Place your finger - drag to navigate";
	
	/// <summary>
	/// Returns null when there is no encounter or the encounter has no snake.
	/// </summary>
	Creature GetCreature()
	{
		SnakeEvent encounter = player.GetEncounter();
		if (encounter == null)
			return null;
		return encounter.snake;
	}
	
	/// <summary>
	/// Resources.Load returns null for a missing asset, and the as cast also yields null if the
	/// asset is not a Texture2D.
	/// </summary>
	static Texture2D LoadOverlayTexture(string baseName)
	{
		UnityEngine.Object obj = Resources.Load(baseName);
		return obj as Texture2D;
	}
	
	/// <summary>
	/// Uses the default 1 s shoutout delay.
	/// </summary>
	void Show(OverlayType type)
	{
		Show(type, overlayDefaultDelay);
	}
	
	/// <summary>
	/// Makes type the current overlay and restarts its shoutout, reveal, coin ticks and sounds.
	/// Calling it while another overlay is up simply replaces that overlay; RemoveOverlay relies on
	/// this to chain MapFound after LevelWon.
	/// </summary>
	void Show(OverlayType type, float delay)
	{
		// A delay of PositiveInfinity stores NegativeInfinity. This cancels any fade-out in
		// progress, so Update cannot remove the overlay just opened.
		StartOverlayFadeout(float.PositiveInfinity);
		
		overlayDelay = delay;
		curOverlay = type;
		overlayReleased = false;
		// The new overlay starts incomplete with its shoutout at time 0, so its buttons stay
		// disabled until its draw routine finishes again.
		overlayDrawCompletedTimer = float.NegativeInfinity;
		overlayFadeInTimer = 0;
		
		// Coin ticks restart from zero for the new overlay's count.
		reachedMoneyCount = 0;
		playedMoneyCount = 0;
		
		// Every overlay except ChickenPaused prepares the player's path.
		if (type != OverlayType.ChickenPaused) {
			player.PreparePath();
		}

		// Start serum fade before calculating any hud
		if (type == OverlayType.OutcomeBitten) {
			// PositiveInfinity stores NegativeInfinity in serumFadeTimer, which TryDrawSerumCount
			// reads as 0. The extra vial, one slot past the remaining count, is therefore held at
			// full size and opacity until Continue starts its fade.
			StartSerumFade(float.PositiveInfinity);
		}
		
		overlayDelayedAudio = null;
		overlayDelayedAudioDelay = 0;
		
		// These sounds play at once, while the shoutout is still on screen.
		if (type == OverlayType.LevelLost) {
			TryPlay(audioLevelLost);
		}
		if (type == OverlayType.LevelWon) {
			TryPlay(audioLevelWon);
		}
		if (type == OverlayType.ChickenPaused) {
			TryPlay(audioChickenPaused);
		}
		if (type == OverlayType.OutcomeBitten) {
			TryPlay(audioOutcomeBitten);
		}
		if (type == OverlayType.OutcomeEscaped) {
			TryPlay(audioOutcomeChicken);
		}
		if (type == OverlayType.OutcomeWon) {
			TryPlay(audioOutcomeWon);
		}
		if (type == OverlayType.MapFound) {
			TryPlay(audioMapFound);
		}
		// Treasure results play their sound after the shoutout instead. TryPlayDelayedOverlay
		// fires it once overlayFadeInTimer reaches the delay.
		if (IsTreasureFoundOverlay(type)) {
			overlayDelayedAudio = audioTreasureFound;
			overlayDelayedAudioDelay = delay;
		}
		if (type == OverlayType.TreasureElsewhere) {
			overlayDelayedAudio = audioTreasureElsewhere;
			overlayDelayedAudioDelay = delay;
		}
		// Restarts the multiplier crossfade so the change of multiplier animates under the chicken
		// text.
		if (type == OverlayType.ChickenPaused) {
			StartMultiplierFade(0f);
		}
	}
	
	/// <summary>
	/// A missing source only logs a warning, so an unassigned inspector slot does not stop the
	/// overlay.
	/// </summary>
	void TryPlay(AudioSource source)
	{
		if (source != null) {
			source.Play();
		} else {
			Debug.LogWarning("Failed to play audio source");
		}
	}
	
	void TryPlay(SoundSource source)
	{
		if (source != null) {
			source.PlayAudio();
		} else {
			Debug.LogWarning("Failed to play sound source");
		}
	}
	
	/// <summary>
	/// Rejects negative amounts before anything changes. The money is awarded first, so
	/// Persistent.GetMoney already includes it while TryDrawCurrentMoney counts up from the old
	/// total.
	/// </summary>
	public void AddMoneyAward(int amount)
	{
		if (amount < 0) {
			throw new UnityException("Negative money award!");
		}
		Game.GetInstance().AwardMoney(amount);
		DisplayMoneyAddition(amount);
	}
	
	/// <summary>
	/// Compares each achievement's cached ratio before and after refreshing it, using exact float
	/// equality. Only changed ratios are reported. Any that reached 1 are queued on the
	/// achievements overlay and logged, and an achievement whose ratio stays at 1 is not queued
	/// again.
	/// </summary>
	public void CheckAchievements()
	{
		Game game = Game.GetInstance();
		
		foreach (Achievement achi in game.achievements) {
			float prefRatio = achi.GetCachedRatio();
			float ratio = achi.UpdateCachedRatio();
			if (prefRatio == ratio) {
				continue;
			}
			// Achievement has made progress
			game.TryReportProgress(achi, ratio);
			if (ratio >= 1f) {
				achievements.AddNewAchievement(achi);
				ServerLog.LogNewAchievement(achi.internalName, achi.coinAward, Persistent.GetMoney());
			}
		}
	}
	
	protected override void MenuUpdate()
	{
	}
	
	/// <summary>
	/// Plays at most one tick per call. For example, with reached at 12 and played at 9, it plays
	/// index 9 modulo the array length and leaves played at 10. A missing source still counts as
	/// played.
	/// </summary>
	void CheckPlayMoneyCount()
	{
		if (reachedMoneyCount <= playedMoneyCount) {
			return;
		}
		int count = audioPreCounts.Length;
		if (count > 0) {
			int index = playedMoneyCount % count;
			AudioSource source = audioPreCounts[index];
			if (source != null) {
				source.Play();
			} else {
				Debug.LogWarning("Missing preCount assignment");
			}
		} else {
			Debug.LogWarning("No preCounts allocated");
		}
		playedMoneyCount ++;
	}
	
	protected override void Update()
	{
		// Timers are advanced unconditionally. One holding NegativeInfinity or PositiveInfinity
		// stays there, since adding deltaTime does not change an infinity.
		sceneFadeOutTimer += Time.deltaTime;
		overlayFadeoutTimer += Time.deltaTime;
		multiplierFadeTimer += Time.deltaTime;
		serumFadeTimer += Time.deltaTime;
		
		snakeIconTimer += Time.deltaTime;
		
		exitDialogFadeInTimer += Time.deltaTime;
		
		overlayFadeInTimer += Time.deltaTime;
		
		CheckPlayMoneyCount();
		
		if (loadingScreen.HasBegunFadingOut()) {
			levelTitleTimer += Time.deltaTime;
		}
		
		// Award money
		if (overlayDrawCompletedTimer != float.NegativeInfinity) { // When overlay's draw has COMPLETED
			// True only on the first frame after the overlay completes, before the timer is
			// advanced below. Amounts up to 4 get the small sound, 5 to 12 the medium one, and
			// above 12 the big one.
			if (moneyAdditionTimer == 0 && moneyAdditionAmount > 0) {
				// Do the sound thing
				if (moneyAdditionAmount <= 4 * 1) {
					TryPlay(audioPostCountSmall);
				} else if (moneyAdditionAmount <= 4 * 3) {
					TryPlay(audioPostCountMedium);
				} else {
					TryPlay(audioPostCountBig);
				}
			}
			// Collect when overlay completed
			moneyAdditionTimer += Time.deltaTime;
			
			// The money count runs first, then achievements one by one. Only after both does the
			// completed timer advance, and that timer is what fades in and enables the overlay
			// buttons.
			bool stillMoney = IsAddingMoney();
			bool stillAchis = achievements.DisplayingItems();
			
			if (!stillMoney) {
				if (stillAchis) {
					achievements.UpdateOverlay();
				} else {
					overlayDrawCompletedTimer += Time.deltaTime;
				}
			}
		}
		
		TryPlayDelayedOverlay();
		
		// Continue fade out after overlay
		if (overlayFadeoutTimer > overlayFadeoutDuration)
			RemoveOverlay();

		// Go to next level when fade completes
		if (sceneFadeOutTimer > sceneFadeOutDuration) {
			Game game = Game.GetInstance();
			switch (fadeToScene) {
			case TargetScene.Next:
				game.GoToNextLevel();
				return;
			case TargetScene.Menu:
				game.GoToLevelSelect(true);
				return;
			case TargetScene.Same:
				game.RestartLevel();
				return;
			}
		}
		
		// Menu buttons
		bool touched = Game.GetInstance().IsTouched();
		
		// One timer counts the current release and the other the current touch.
		if (!touched) {
			releasedTimer += Time.deltaTime;
			touchedTimer = 0;
		} else {
			touchedTimer += Time.deltaTime;
			releasedTimer = 0;
		}
		
		UpdateBackButtonAlpha(touched);
		UpdateQuestButtonAlpha(touched);
	}
	
	/// <summary>
	/// Fires the pending treasure sound once. Skipping the reveal sets overlayFadeInTimer to
	/// PositiveInfinity, which plays it on the next frame.
	/// </summary>
	void TryPlayDelayedOverlay()
	{
		if (overlayDelayedAudio == null) {
			return;
		}
		if (overlayFadeInTimer < overlayDelayedAudioDelay) {
			return;
		}
		TryPlay(overlayDelayedAudio);	
		overlayDelayedAudio = null;
	}
	
	/// <summary>
	/// Example at 60 fps: each enabled frame adds about 0.033, reaching 1 from 0 in 0.5 s, and each
	/// disabled frame subtracts about 0.067.
	/// </summary>
	void UpdateBackButtonAlpha(bool touched)
	{
		bool enabled = !touched && IsBackButtonEnabled();
		
		float rate = enabled ? +2 : -4; 
		float derivative = rate * Time.deltaTime;
		
		backButtonAlpha = Mathf.Clamp01(backButtonAlpha + derivative);
	}
	
	/// <summary>
	/// Uses the same enabled rule as the back button, so both fade together. TryDrawQuestButtons
	/// maps this value onto a 0.5 to 1 range.
	/// </summary>
	void UpdateQuestButtonAlpha(bool touched)
	{
		bool enabled = !touched && IsBackButtonEnabled();
		
		float rate = enabled ? +2 : -4; 
		float derivative = rate * Time.deltaTime;
		
		questButtonAlpha = Mathf.Clamp01(questButtonAlpha + derivative);
	}
	
	/// <summary>
	/// Acts only while a box overlay is up, not fading out, and the screen is touched. It then
	/// jumps the reveal to its end.
	/// </summary>
	void CheckOverlayAnimationSkipping()
	{
		if (!IsShowingOverlayBox())
			return;
		if (overlayFadeoutTimer != float.NegativeInfinity)
			return;
		if (!Game.GetInstance().IsTouched())
			return;
		
		overlayFadeInTimer = float.PositiveInfinity;
		Debug.Log("Skipping!");
	}
	
	/// <summary>
	/// Default shoutout time, box fade-in time, and gap between successively revealed overlay
	/// lines, all in seconds.
	/// </summary>
	static float overlayDefaultDelay = 1f;
	static float overlayFadeinDuration = 0.5f;
	static float defItemDelay = 0.5f;
	
	/// <summary>
	/// Stores minus the delay so the timer crosses 0 after that many seconds. Update removes the
	/// overlay once the timer exceeds overlayFadeoutDuration.
	/// </summary>
	void StartOverlayFadeout(float delay)
	{
		overlayFadeoutTimer = -delay;
	}
	
	/// <summary>
	/// Starts the 0.5 s fade-out right away, and RemoveOverlay follows from Update.
	/// </summary>
	void ContinueOverlay()
	{
		FadeAwayMoneyAddition();
		StartOverlayFadeout(0);
	}
	
	/// <summary>
	/// Runs once the fade-out has finished. Each branch clears curOverlay before handing back, so
	/// later calls do nothing. LevelWon first checks whether this level yields a treasure map; if
	/// so, it opens MapFound and CompleteEndLevelWon is called only when that overlay is removed.
	/// Outcome overlays return to the encounter through ContinueSnakeOverlay.
	/// </summary>
	void RemoveOverlay()
	{
		if (curOverlay == OverlayType.LevelWon) {
			curOverlay = OverlayType.None;
			
			int levelId = Game.GetInstance().GetLevelId();
			int quest = TreasureQuests.QuestMapFound(levelId);
			
			if (quest != TreasureQuests.IdNone) {
				Debug.Log("Treasure quest found: " + quest);
				FindTreasureMap(quest);
			} else {
				player.CompleteEndLevelWon();
			}
		} else if (curOverlay == OverlayType.LevelLost) {
			curOverlay = OverlayType.None;
			player.CompleteEndLevelLost();
		} else if (curOverlay == OverlayType.OutcomeEscaped) {
			curOverlay = OverlayType.None;
			player.ContinueSnakeOverlay();
		} else if (curOverlay == OverlayType.OutcomeWon) {
			curOverlay = OverlayType.None;
			player.ContinueSnakeOverlay();
		} else if (curOverlay == OverlayType.OutcomeBitten) {
			curOverlay = OverlayType.None;
			player.ContinueSnakeOverlay();
		} else if (curOverlay == OverlayType.ChickenPaused) {
			curOverlay = OverlayType.None;
		} else if (curOverlay == OverlayType.MapShown) {
			curOverlay = OverlayType.None;
		} else if (curOverlay == OverlayType.MapFound) {
			curOverlay = OverlayType.None;
			player.CompleteEndLevelWon();
		} else if (IsTreasureFoundOverlay(curOverlay)) {
			curOverlay = OverlayType.None;
		} else if (curOverlay == OverlayType.TreasureElsewhere) {
			curOverlay = OverlayType.None;
		}
	}
	
	/// <summary>
	/// Groups the three treasure-found variants. TreasureElsewhere is not one of them.
	/// </summary>
	bool IsTreasureFoundOverlay(OverlayType type)
	{
		if (type == OverlayType.TreasureFoundBasicAfrica) {
			return true;
		}
		if (type == OverlayType.TreasureFoundBasicAustralia) {
			return true;
		}
		if (type == OverlayType.TreasureFoundRandom) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Starts the quest before showing MapFound, so the map overlay can read the quest's location
	/// and level.
	/// </summary>
	void FindTreasureMap(int questId)
	{
		TreasureQuests.BeginQuest(questId);
		Show(OverlayType.MapFound);
	}
	
	/// <summary>
	/// ChickenPaused only floats text over the HUD, so it counts as no box. This result drives
	/// button enabling, HUD hiding and the coin waterfall.
	/// </summary>
	public bool IsShowingOverlayBox()
	{
		if (curOverlay == OverlayType.ChickenPaused) {
			return false;
		}
		return curOverlay != OverlayType.None;
	}
	
	/// <summary>
	/// Maps the creature's heartbeat value linearly: 0 gives 0.6 and 1 gives 0.8.
	/// </summary>
	public static float DangerCurve(Creature creature)
	{
		float alpha = creature.GetHeartbeatValue();
		
		return 0.6f + 0.2f * alpha;
	}
	
	/// <summary>
	/// Draws the points the current risk would earn. The x position is pos.x * (2 * appearance -
	/// 1), so as appearance goes from 0 to 1 the text slides from -pos.x to pos.x, crossing 0 at
	/// 0.5. pointsAlpha scales the font size rather than opacity: risk 0 gives half size and risk 1
	/// full size.
	/// </summary>
	void TryDrawScoreCount()
	{
		SnakeEvent encounter = player.GetEncounter();
		if (encounter == null)
			return;
		Creature snake = encounter.snake;
		if (snake == null)
			return;
	
		float textAlpha = 1 - player.GetEncounterAlpha();
				
		float appearance = Mathf.SmoothStep(0, 1, textAlpha);

		float risk = snake.GetRiskAlpha();
		int award = Mathf.RoundToInt(snake.ComputePointAward(risk, 1));
		
		float borderedScale = Rez.BorderedScale(0.5f);
		
		float yOffs = borderedScale * multHeight;
		
		Vector2 pos = Rez.Vector2From480x320(96, 2, true, true, false);
		
		pos.y += yOffs;
		
		string awardText = string.Format(pointFmt, award);
		
		float pointsAlpha = 0.5f + 0.5f * snake.GetRiskAlpha();
		
		text.DrawTextLineLarge(textAlpha, pos.x * (2 * appearance - 1), pos.y,
			0.5f * pointsAlpha * borderedScale, awardText, 0.5f, 0);
	}
	
	/// <summary>
	/// Values stored in snakeIconState; 0 is an empty slot.
	/// </summary>
	static int snakeStateWon = 1;
	static int snakeStateLost = 2;
	
	/// <summary>
	/// As with StartOverlayFadeout, a negative start value acts as the delay.
	/// </summary>
	void StartMultiplierFade(float delay)
	{
		multiplierFadeTimer = -delay;
	}
	
	/// <summary>
	/// Crossfades from the previous multiplier (index - 1) to the current one as animAlpha goes
	/// from 0 to 1. The old one shrinks to nothing and fades out, while the new one shrinks from 3x
	/// to 1x and fades in. Either is skipped when its index is out of range; index 0 has no
	/// previous. With the timer at PositiveInfinity, only the current one shows, at full size.
	/// </summary>
	void TryDrawMultiplier()
	{
		SnakeEvent encounter = player.GetEncounter();
		if (encounter == null)
			return;
		Creature snake = encounter.snake;
		if (snake == null)
			return;
		
		Color tmp = GUI.color;
		
		float textAlpha = 1 - player.GetEncounterAlpha();
				
		float appearance = Mathf.SmoothStep(0, 1, textAlpha);
		
		int index = snake.GetMultiplierIndex();
		
		float animAlpha = Mathf.Clamp01(multiplierFadeTimer / multiplierFadeDuration);
		
		float borderedScale = Rez.BorderedScale(0.5f);
		
		float yOffs = borderedScale * multHeight/2;
		
		Vector2 pos = Rez.Vector2From480x320(96, 2, true, true, false);
				
		pos.y += yOffs;
		
		if (index - 1 >= 0) {
			float sizeScale = 1 - animAlpha;
			
			float multiplier = snake.GetScoreMultiplier(index-1);
			
			string lowerMultBase = "" + multiplier + "x";
			
			float lowerAlpha = textAlpha * (1 - animAlpha);
			
			text.DrawTextLineLarge(lowerAlpha, pos.x * (2 * appearance - 1), pos.y,
				0.25f * borderedScale * sizeScale, lowerMultBase, 0.5f, 0.5f);
		}
		
		if (index <= snake.GetNumberOfMultipliers()-1) {
			float sizeScale = 3 - 2 * animAlpha;
			
			float multiplier = snake.GetScoreMultiplier(index);
			
			string upperMultBase = "" + multiplier + "x";
			
			float upperAlpha = textAlpha * animAlpha;
		
			text.DrawTextLineLarge(upperAlpha, pos.x * (2 * appearance - 1), pos.y,
				0.25f * borderedScale * sizeScale, upperMultBase, 0.5f, 0.5f);
		}
		
		GUI.color = tmp;
	}
	
	public Color dangerOverlayTint;
	
	/// <summary>
	/// Last danger value applied during an encounter. After the creature is gone, the zoom eases
	/// back from it as the encounter alpha moves toward 1.
	/// </summary>
	float lastFovDanger = 0;

	/// <summary>
	/// Zooms the cameras and tints the screen according to risk. Example: risk 0.8 with the bite
	/// ramp at 0.5 gives 0.4, a field of view of 26.7. The tint alpha is risk times DangerCurve; it
	/// is held at 0 when an overlay starts and reaches full strength after 0.15 s.
	/// </summary>
	void TryDrawDanger()
	{
		if (!ShouldDrawDanger())
			return;
		
		Creature creature = GetCreature();
		if (creature != null) {
			float risk = creature.GetRiskAlpha();
			float danger = DangerCurve(creature);
			float bitten = Mathf.Clamp01(creature.GetTimeBitten() / 0.1f);
			
			lastFovDanger = risk * (1 - bitten);
			AdjustFov(lastFovDanger);
			
			if (dangerTex != null) {
				float overlayHide = 1 - Mathf.Clamp01(overlayFadeInTimer / 0.15f);
				float alpha = Mathf.Clamp01(risk * danger);
				alpha *= 1 - overlayHide;
				
				GUI.color = new Color(dangerOverlayTint.r, dangerOverlayTint.g, dangerOverlayTint.b, alpha);
				GUI.DrawTexture(Rez.RectCoveringEntireScreen(), dangerTex);
				GUI.color = Color.white;
			}
		} else {
			// Without a creature, the last danger value is blended toward 0 by the encounter
			// alpha.
			float encounterAlpha = player.GetEncounterAlpha();
			AdjustFov(Mathf.Lerp(lastFovDanger, 0, encounterAlpha));
		}
	}

	/// <summary>
	/// Every camera in the array gets the same blended field of view.
	/// </summary>
	void AdjustFov(float alpha)
	{
		foreach (Camera cam in cameras) {
			cam.fov = (Mathf.Lerp(fovBase, fovDanger, alpha));
		}
	}
	
	Rect overlayRect;
	
	float overlayDelay;
	/// <summary>
	/// Line spacing of overlay text in 480x320 points.
	/// </summary>
	float lineSep = 0.5f * 43f;
	
	bool ShouldDrawHUD()
	{
		return true;
	}
	
	bool ShouldDrawDanger()
	{
		return true;
	}
	
	/// <summary>
	/// Draws only during Repaint events, from back to front. The danger tint comes first, then the
	/// HUD, overlays, achievements, money, titles, loading screen, compass and shop, with the black
	/// overlay and the leave dialog on top.
	/// </summary>
	void OnGUI()
	{
		if (Event.current.type != EventType.Repaint)
			return;
	
		TryDrawDanger();
		
		TryDrawPlaceFingerAndArrows();
		
		TryDrawBackButton();
		
		TryDrawQuestButtons();
		
		TryDrawAccumulatedScore();
		
		TryDrawSerumCount();
		
		TryDrawSnakeIcons();
		
		TryDrawOverlays();
		
		TryDrawAchievements();
		
		TryDrawCoinWaterfall();
		TryDrawCurrentMoney();

		TryDrawLevelTitle();
		
		TryDrawSnakeTitle();

		TryDrawLoadingScreen();
		
		TryDrawCompas();
		
		TryDrawShop();
		
		DrawBlackOverlay();
		
		DrawLeaveGameDialog();
		
		// Show the event
		SnakeEvent encounter = player.GetEncounter();
		// Prints the encounter name across the screen when drawEventName is set.
		if (encounter != null && drawEventName) {
			string name = encounter.name;
			GUI.Label(Rez.RectCoveringEntireScreen(), name);
		}
	}
	
	void TryDrawLoadingScreen()
	{
		if (!ShouldDrawHUD())
			return;
		loadingScreen.TryDrawScreen();
	}
	
	void TryDrawAchievements()
	{
		achievements.TryDrawOverlay();
	}
	
	/// <summary>
	/// Dims the screen to 75% of the shop's opacity before the shop draws on top.
	/// </summary>
	void TryDrawShop()
	{
		float alpha = shop.ComputeOpacity();
		
		TryDrawFadeOverlay(0.75f * alpha, blackTexture);
		shop.TryDrawOverlay();
	}
	
	/// <summary>
	/// With the fade-in timer started, the compass alpha while a box shows is just the fade-out
	/// fraction. The compass vanishes as soon as Show runs and returns during the 0.5 s fade-out.
	/// The shop hides it in proportion to the shop's opacity.
	/// </summary>
	void TryDrawCompas()
	{
		if (!ShouldDrawHUD())
			return;
		if (IsShowingOverlayBox()) {
			bool fadingIn = overlayFadeInTimer != float.NegativeInfinity;
			float overlayFadeOutAlpha = Mathf.Clamp01(overlayFadeoutTimer / overlayFadeoutDuration);
			float overlayAlpha = (fadingIn ? 1 : 0) * (1 - overlayFadeOutAlpha);
			camControl.TryDrawCompas(1 - overlayAlpha);
		} else if (shop.enabled) {
			float shopAlpha = shop.ComputeOpacity();
			camControl.TryDrawCompas(1 - shopAlpha);
		} else {
			camControl.TryDrawCompas(1);
		}
	}
	
	/// <summary>
	/// Amount of the latest award. It is read by the count sound, the waterfall and both money
	/// displays.
	/// </summary>
	int moneyAdditionAmount = 0;
	
	/// <summary>
	/// Restarts the count and the waterfall for this amount. The total shown then counts up from
	/// the old value once the overlay completes.
	/// </summary>
	public void DisplayMoneyAddition(int amount)
	{
		moneyAdditionTimer = 0;
		moneyAdditionAmount = amount;
		coins.Initialize(amount);
	}
	
	public void FadeAwayMoneyAddition()
	{
	}
	
	public bool drawEventName = false;
	
	/// <summary>
	/// Draws a +amount label and the total, each followed by a coin icon. The label fades in over
	/// the first 1 s of moneyAdditionTimer and out over the next 2 s, so at 2 s it is at half
	/// opacity. The total counts from money - amount to money between 0.5 s and 1.5 s; money 150
	/// with 50 added shows 125 at 1 s. Before the timer starts it shows the old total, and a
	/// skipped count shows the new one at once.
	/// </summary>
	void TryDrawCurrentMoney()
	{
		if (!ShouldDrawHUD())
			return;
		
		int money = Persistent.GetMoney();
		int addMoney = moneyAdditionAmount;
		
		float borderedScale = Rez.BorderedScale();
		
		if (addMoney > 0) {
			float delayedMoney = moneyAdditionTimer;
			
			float hideAt = 2f, hideFor = 1f;
			
			float showerAlpha = Mathf.Clamp01(delayedMoney / hideFor);
			float hideAlpha = Mathf.Clamp01((delayedMoney - hideFor) / hideAt);
			float showAddition = showerAlpha * (1 - hideAlpha);
			if (showAddition > 0) {
				float yHeight = Screen.height - Screen.height/2f;
				Vector2 pos = Rez.Vector2From480x320(2, 2, false, false, false);
				string additionTxt = "+" + string.Format("{0:#,##0}", addMoney);
				
				float coinX = 16 * borderedScale;
				float coinY = 16 * borderedScale;
				
				Rect textRect = text.DrawTextLineMedium(showAddition, pos.x - coinX, yHeight, 0.16f * borderedScale, additionTxt, 1, 1);
				float xAt = textRect.x + textRect.width + 1 * borderedScale;
				float yAt = textRect.y + textRect.height / 2 - coinY / 2 + 0.5f * borderedScale;
				
				Color tmp = GUI.color;
				GUI.color = new Color(1, 1, 1, showAddition);
				GUI.DrawTexture(new Rect(xAt, yAt, coinX, coinY), coinTex);
				GUI.color = tmp;
			}
		}
		
		float moneyAdditionPauseDuration = 0.5f;
		float moneyShowDuration = 1f;
		float t = (moneyAdditionTimer - moneyAdditionPauseDuration) / moneyShowDuration;
		
		float showProgress = Mathf.Clamp01(t);
		
		int moneyShow = Mathf.RoundToInt(Mathf.Lerp(money - addMoney, money, showProgress));
	
		Vector2 pos2 = Rez.Vector2From480x320(2, 2, false, false, false);
		string moneyText = string.Format("{0:#,##0}", moneyShow);
		
		float sx2 = 24 * borderedScale;
		float sy2 = 24 * borderedScale;
		
		Rect textRect2 = this.text.DrawTextLineMedium(1, pos2.x - sx2, pos2.y, 0.24f * borderedScale, moneyText, 1, 1);
		
		float xAt2 = textRect2.x + textRect2.width + 1 * borderedScale;
		float yAt2 = textRect2.y + textRect2.height / 2 - sy2 / 2 + 0.5f * borderedScale;
	
		GUI.DrawTexture(new Rect(xAt2, yAt2, sx2, sy2), coinTex);
	}
	
	/// <summary>
	/// Draws only while a box overlay is up with a positive award, no scene fade-out, and the count
	/// not skipped. Before the overlay completes, the waterfall receives an elapsed time of 0.
	/// </summary>
	void TryDrawCoinWaterfall()
	{
		if (sceneFadeOutTimer != float.NegativeInfinity)
			return;

		float overlayElapsed = moneyAdditionTimer;
		
		if (!IsShowingOverlayBox())
			return;
		if (overlayElapsed == float.PositiveInfinity)
			return;
		if (moneyAdditionAmount <= 0)
			return;
		
		float borderedScale = Rez.BorderedScale();
		
		float coinSize = 24 * borderedScale;
		
		coins.DrawWaterfall(overlayElapsed, coinSize);
	}

	/// <summary>
	/// The title holds full opacity for 1.5 s after the loading screen fades, then fades out over
	/// 2.5 s; at 2.75 s it is at half. The name list is indexed by continentId, while the
	/// difficulty arrays use continentId - 1.
	/// </summary>
	void TryDrawLevelTitle()
	{
		if (!ShouldDrawHUD())
			return;
		if (sceneFadeOutTimer != float.NegativeInfinity)
			return;
		
		float levelTitleShowDuration = 2.5f;
		float levelTitleDelay = 1.5f;
		
		if (levelTitleTimer < levelTitleDelay + levelTitleShowDuration) {
			float ratio = Mathf.Clamp01((levelTitleTimer - levelTitleDelay) / levelTitleShowDuration);
			
			float scale = 0.6f * Rez.BorderedScale();
			
			const float lineSpacePts = 36;
			
			Vector2 pos = Rez.Vector2From480x320(240, 8, true, true, false);
			
			int continentId = Game.GetInstance().GetContinentId();
			
			string title = Game.levelPresentationNames[continentId];
			
			string titleLine = "" + title;
			
			float yOffs = 0;
			
			text.DrawTextLineMedium(1 - ratio, pos.x, pos.y + yOffs, 0.2625f * scale,
				titleLine, 0.5f, 0);
			
			string diffLine = "" + difficultyTexts[continentId-1];
			Color diffColor = DifficultyTint(continentId, text.BaseColor());
			diffColor.a *= (1f - ratio);
			
			text.DrawTextLineMedium(diffColor, pos.x, pos.y + lineSpacePts*scale + yOffs, 0.2625f * scale,
				diffLine, 0.5f, 0);
		}
	}
	
	/// <summary>
	/// Dividing a Color halves its alpha as well. With a base alpha of 1, the result has alpha 0.75
	/// before the caller scales it.
	/// </summary>
	public static Color DifficultyTint(int continentId, Color baseColor)
	{
		Color texColor = difficultyFontColors[continentId-1] / 2f;
		// Lerp for a slightly more vibrant color
		return Color.Lerp(texColor, baseColor, 0.5f);
	}
	
	/// <summary>
	/// Draws only when no box overlay is shown. The creature name fades in over 0.5 s from its
	/// approach time, holds until 1 s, then fades over 2 s and is gone at 3 s; at 2 s alpha is 0.5.
	/// The current continent's difficulty line is drawn under it.
	/// </summary>
	void TryDrawSnakeTitle()
	{
		if (!ShouldDrawHUD())
			return;
		if (sceneFadeOutTimer != float.NegativeInfinity)
			return;
		
		Creature creature = GetCreature();
		if (creature == null)
			return;
		
		if (IsShowingOverlayBox())
			return;
		
		float timer = creature.GetTimeApproached();
		
		float snakeShowDuration = 2.0f;
		float snakeDelay = 1f;
		
		float appearDuration = 0.5f;
		if (timer < snakeDelay + snakeShowDuration) {
			float ratio = Mathf.Clamp01((timer - snakeDelay) / snakeShowDuration);
			float appear = Mathf.Clamp01((timer / appearDuration));
			
			float scale = 0.6f * Rez.BorderedScale();
			
			const float lineSpacePts = 36;
			
			Vector2 pos = Rez.Vector2From480x320(240, 8, true, true, false);
			
			int continentId = Game.GetInstance().GetContinentId();
			
			string name = Game.GetSnakeTypeName(creature.GetCreatureTypeId());
			
			string titleLine = "" + name;
			
			float yOffs = 0;
			
			float alpha = appear * (1 - ratio);
			
			text.DrawTextLineMedium(alpha, pos.x, pos.y + yOffs, 0.2625f * scale,
				titleLine, 0.5f, 0);
			
			string diffLine = "" + difficultyTexts[continentId-1];
			Color diffColor = DifficultyTint(continentId, text.BaseColor());
			diffColor.a *= alpha;
			
			text.DrawTextLineMedium(diffColor, pos.x, pos.y + lineSpacePts*scale + yOffs, 0.2625f * scale,
				diffLine, 0.5f, 0);
		}
	}
	
	/// <summary>
	/// Shows the hint only when the screen is untouched and no encounter is running. Since
	/// touchedTimer is 0 whenever untouched, alpha is releasedTimer divided by 2.5 s, e.g. half
	/// after 1.25 s. The arrows centre on the camera control's target and are 360 px square at a
	/// physical scale of 1.
	/// </summary>
	void TryDrawPlaceFingerAndArrows()
	{
		if (!ShouldDrawHUD())
			return;
		
		if (IsModal())
			return;
		
		if (IsShowingOverlayBox())
			return;
		
		bool touched = Game.GetInstance().IsTouched();
		
		bool anyEncounter = player.GetEncounter() != null;

		bool showInput = !touched && !anyEncounter;
		
		if (showInput) {
			float releasedTime = Mathf.Clamp01(touchedTimer / 0.5f);
			float releasedTime2 = Mathf.Clamp01(releasedTimer / 2.5f);
			float alpha = (1 - releasedTime) * releasedTime2;
			
			float scale = Rez.BorderedScale();
			
			Vector2 pos = Rez.Vector2From480x320(240, 84, true, true, false);
			
			this.text.DrawTextLineMedium(alpha, pos.x, pos.y, 0.18f*scale, placeYourFingerText, 0.5f, 0.5f);
			
			if (placeFingerArrowsTexture != null) {
				Vector2 at = camControl.GetTarget();
				
				float physicalScale = 0.8f * Rez.GetPhysicalScale();
				float sx = 450 * physicalScale;
				float sy = 450 * physicalScale;
				
				Rect rect = new Rect(at.x - sx/2, at.y - sy/2, sx, sy);
				
				GUI.DrawTexture(rect, placeFingerArrowsTexture);
			}
		}
	}
	
	/// <summary>
	/// The icon is written after Show. Resetting snakeIconTimer makes this slot, which is
	/// curSnakeState - 1 after the increment, pop in.
	/// </summary>
	public void SnakeWon()
	{
		Show(OverlayType.OutcomeWon);

		snakeIconTimer = 0;
		snakeIconState[curSnakeState] = snakeStateWon;
		curSnakeState++;
	}
	
	/// <summary>
	/// Escapes are recorded as lost, like bites.
	/// </summary>
	public void SnakeEscaped()
	{
		Show(OverlayType.OutcomeEscaped);
		
		snakeIconTimer = 0;
		snakeIconState[curSnakeState] = snakeStateLost;
		curSnakeState++;
	}
	
	public void SnakeBitten()
	{
		Show(OverlayType.OutcomeBitten);
	
		snakeIconTimer = 0;
		snakeIconState[curSnakeState] = snakeStateLost;
		curSnakeState++;
	}
	
	/// <summary>
	/// Records no icon and uses no box.
	/// </summary>
	public void SnakeChicken()
	{
		Show(OverlayType.ChickenPaused);
	}
	
	public void LevelWon()
	{
		Show(OverlayType.LevelWon);
	}
	
	public void LevelLost()
	{
		Show(OverlayType.LevelLost);
	}
	
	float serumFadeDuration = 1f;
	/// <summary>
	/// PositiveInfinity keeps the extra serum vial invisible. Show sets NegativeInfinity to hold
	/// it, and ClickedContinue sets 0 to fade it.
	/// </summary>
	float serumFadeTimer = float.PositiveInfinity;
	
	float defFntSize = 0.5f;
	
	/// <summary>
	/// Reset by each snake outcome to replay the newest icon's pop.
	/// </summary>
	float snakeIconTimer = 0;
	
	/// <summary>
	/// Draws one 32-point slot per allowed encounter down a column level with the back button's
	/// centre. Slot tops sit at (36 * i - 18 * count) scaled points from mid-height, e.g. -90, -54,
	/// -18, 18 and 54 for 5 slots. The newest icon zooms from 5x to 1x and fades in over 0.35 s,
	/// kept centred on its slot; at 0.175 s it is 3x at half opacity.
	/// </summary>
	void TryDrawSnakeIcons()
	{
	 	if (!ShouldDrawHUD())
			return;
		
		const float snakeIconAnimDuration = 0.35f;
		float t = Mathf.Clamp01(snakeIconTimer / snakeIconAnimDuration);
		
		int numIconPlaces = snakeIconState.Length;
		for (int i = 0, l = numIconPlaces; i < l; i++) {
			float bgZoom = 1;
			
			float sx = 32;
			float sy = 32;
			
			float scale = Rez.BorderedScale(0.5f);
			
			Rect rect = Rez.RectFrom480x320Advanced(0, 4, sx, sy * 1, true, true, 0.5f, false);
			rect.x += backRect.x + backRect.width/2;
			rect.y += Rez.BorderedScale() * 320/2;
			rect.x -= bgZoom * sx / 2 * scale;
			rect.y += ((sy+4) * i - (sy+4) * numIconPlaces / 2 - bgZoom * sy / 2 + sy / 2) * scale;
			
			GUI.DrawTexture(rect, snakeIconTextureEmpty);
			
			Color tmp = GUI.color;
			
			// Only the newest slot animates; the others use zoom 1 and full opacity.
			float iconZoom = i != curSnakeState-1 ? 1 : t;
			float wiggledZoom = 5 - 4 * iconZoom; // Large to small
			
			float sx2 = 32;
			float sy2 = 32;
			
			float scale2 = Rez.BorderedScale(0.5f);
			
			Rect rect2 = Rez.RectFrom480x320Advanced(0, 4, wiggledZoom * sx2, wiggledZoom * sy2, true, true, 0.5f, false);
			rect2.x += backRect.x + backRect.width/2;
			rect2.y += Rez.BorderedScale() * 320/2;
			rect2.x -= wiggledZoom * sx2 / 2 * scale2;
			rect2.y += ((sy2+4) * i - (sy2+4) * numIconPlaces / 2 - wiggledZoom * sy2 / 2 + sy2 / 2) * scale2;
			
			GUI.color = new Color(1,1,1, iconZoom);
			
			if (snakeIconState[i] == snakeStateWon) {
				GUI.DrawTexture(rect2, snakeIconTextureCheck);
			} else if (snakeIconState[i] == snakeStateLost) {
				GUI.DrawTexture(rect2, snakeIconTextureCross);
			}
			
			GUI.color = tmp;
		}
	}
	
	public static float defOverlayFontSize = 0.315f;
	
	/// <summary>
	/// Counts a coin award up at 10 coins per second, starting defItemDelay after beginTime, and
	/// returns the time it finishes. Example: 25 coins from time 0 start at 0.5 s, finish at 3.0 s,
	/// and show +12 at 1.75 s. With no award, nothing is drawn and beginTime is returned. The
	/// parameter hides the field of the same name.
	/// </summary>
	float DrawOverlayMoneyAward(float overlayShownTime, float alpha, float beginTime, int moneyAdditionAmount)
	{
		bool award = moneyAdditionAmount > 0;
		
		float preDelay = award ? defItemDelay : 0;
		
		float startAt = beginTime + preDelay;
		float showDuration = award ? moneyAdditionAmount / 10f : 0;
		float doneAt = startAt + showDuration;
		
		// With an award of 0 this branch is skipped, so the division by a zero duration never
		// runs.
		if (overlayShownTime > startAt && award) {
			float lineShowProgress = (overlayShownTime - startAt) / showDuration;
			
			float lineShow = Mathf.Clamp01(lineShowProgress);
			int moneyShowInt = Mathf.FloorToInt(lineShow * moneyAdditionAmount);
			
			// Drives the ticks played by CheckPlayMoneyCount.
			reachedMoneyCount = moneyShowInt;
					
			string moneyShow = "+" + (moneyShowInt);
			
			float borderedScale = Rez.BorderedScale();
			
			const float coinInLineXPts = 85;
			
			Vector2 linePos = Rez.Vector2From480x320(coinInLineXPts, boxY-20, false, true, true);
			
			linePos.y += overlayRect.height;
			
			float coinX = 16 * borderedScale;
			float coinY = 16 * borderedScale;
			
			Rect textRect = text.DrawTextLineMedium(alpha, linePos.x - coinX, linePos.y,
				0.5f * defOverlayFontSize * borderedScale, moneyShow, 1, 1);
				
			float xAt = textRect.x + textRect.width + 1 * borderedScale;
			float yAt = textRect.y + textRect.height / 2 - coinY / 2 + 0.5f * borderedScale;
			
			Color tmp = GUI.color;
			GUI.color = new Color(1, 1, 1, alpha);
			GUI.DrawTexture(new Rect(xAt, yAt, coinX, coinY), coinTex);
			GUI.color = tmp;
		}
		
		return doneAt;
	}
	
	/// <summary>
	/// Draws serumLeft + 1 vials spaced 1.5 widths apart. The last one is scaled by 1 + 2 * timer
	/// and faded by 1 - timer. It is invisible at PositiveInfinity, solid at NegativeInfinity, and
	/// grows to 3x while fading over 1 s after StartSerumFade(0).
	/// </summary>
	void TryDrawSerumCount()
	{
		if (!ShouldDrawHUD())
			return;
	
		Color tmp = GUI.color;
		
		int serumLeft = player.GetSerumLeft();
		
		float texSy = 32;
		float texSx = texSy * 0.5964912f;
	
		float timer = Mathf.Clamp01(serumFadeTimer / serumFadeDuration);
		for (int i = 0; i < serumLeft+1; i++) {
			float zoom = i == serumLeft ? 1 + 2 * timer : 1;
			
			float sx = texSx * zoom;
			float sy = texSy * zoom;
			
			float scale = Rez.BorderedScale();
			
			Rect rect = Rez.RectFrom480x320Advanced(0, 4, 0, 0, true, false, 1, false);
			rect.x += backRect.x + backRect.width/2;
			rect.x += (i * texSx / 2 + i * texSx) * scale;
			rect.x -= scale * sx / 2;
			// Keeps vials of any zoom centred on one line. At zoom 1 the top is 32 scaled points
			// up; at zoom 3 it is 64 up with a height of 96; both are centred 16 up.
			rect.y -= (texSy / 2 + sy / 2) * scale;
			
			rect.width = sx * scale;
			rect.height = sy * scale;
			
			GUI.color = new Color(1,1,1, i == serumLeft ? 1 - timer : 1);
			GUI.DrawTexture(rect, serumTex, ScaleMode.StretchToFill);
		}
		
		GUI.color = tmp;
	}
	
	/// <summary>
	/// Throws on a negative score. "pts." is drawn first so its width is known, and the number then
	/// ends 2 scaled points to its left.
	/// </summary>
	void TryDrawAccumulatedScore()
	{
		if (!ShouldDrawHUD())
			return;
		
		int points = player.GetPoints();
		if (points < 0) {
			throw new UnityException("Invalid score to draw: " + points);
		}
		
		Vector2 pos = Rez.Vector2From480x320(8, 4, false, true, false);
		
		float borderedScale = Rez.BorderedScale();
		
		string text = string.Format(pointFmt, points);
		
		float alpha = 1;
		float anim = 0;

		Rect ptsBase = this.text.DrawTextLineSmall(alpha,
				pos.x, pos.y + 8 * borderedScale,
				0.25f*defFntSize * borderedScale, "pts.", alpha, anim);

		this.text.DrawTextLineLarge(alpha,
				pos.x - ptsBase.width - 2 * borderedScale, pos.y,
				0.5f*defFntSize * borderedScale, text, alpha, anim);
	}
	
	/// <summary>
	/// Animates the shoutout during overlayDelay. As t goes from 0 to 1, the text rises from 1/8 to
	/// 1/4 of the screen height above centre, grows from half to full size, and fades out. With a 1
	/// s delay, at 0.5 s it is 0.1875 of the height up, at 75% size and half opacity.
	/// </summary>
	void DrawOverlayShoutout(string txt)
	{
		float borderedScale = 0.5f * Rez.BorderedScale();
		
		float t = Mathf.Clamp01(overlayFadeInTimer / overlayDelay);
		
		Vector2 pos = Rez.Vector2From480x320(240, 160, true, true, false);
		
		float yPos = -Screen.height * 0.25f * (0.5f + 0.5f * t);
		float scale = 2f * defOverlayFontSize * borderedScale * (0.5f + 0.5f * t);
		
		text.DrawTextLineMedium(1 - t, pos.x, pos.y + yPos, scale, txt, 0.5f, 0.5f);
	}
	
	/// <summary>
	/// Same animation, with the subtitle 128 scaled units under the title.
	/// </summary>
	void DrawOverlayShoutout(string title, string subtitle)
	{
		float borderedScale = 0.5f * Rez.BorderedScale();
		
		float t = Mathf.Clamp01(overlayFadeInTimer / overlayDelay);
		
		Vector2 pos = Rez.Vector2From480x320(240, 160, true, true, false);
		
		float yPos = -Screen.height * 0.25f * (0.5f + 0.5f * t);
		float scale = 2f * defOverlayFontSize * borderedScale * (0.5f + 0.5f * t);
		
		text.DrawTextLineMedium(1 - t, pos.x, pos.y + yPos, scale, title, 0.5f, 0.5f);
		
		text.DrawTextLineMedium(1 - t, pos.x, pos.y + yPos + 128*scale, scale, subtitle, 0.5f, 0.5f);
	}
	
	/// <summary>
	/// Returns the box fade-in over 0.5 s after the shoutout, multiplied by the remaining fade-out.
	/// For example, 0.25 s into the box it is 0.5, and a skipped reveal gives 1 at once.
	/// </summary>
	float OverlayAlpha()
	{
		float delay = overlayDelay;
		
		float t = Mathf.Clamp01((overlayFadeInTimer - delay) / overlayFadeinDuration);
		float at = Mathf.Clamp01(overlayFadeoutTimer / overlayFadeoutDuration); // Fade out modifier
		return t * (1 - at);
	}
	
	/// <summary>
	/// Draws a 50% black backdrop and the box, then the buttons, which fade in over 0.25 s once
	/// Update advances the completed timer. Continue pulses on OutcomeWon. On outcome overlays,
	/// Retry shows the undo price with a coin; it pulses when bitten and affordable, and is toned
	/// toward a dark grey when not bitten. Returns the box alpha for the caller's text.
	/// </summary>
	float DrawOverlayBox(Texture2D tex)
	{
		Color tmp = GUI.color;
		
		float overlayAlpha = OverlayAlpha();
		
		GUI.color = new Color(1,1,1, 0.5f*overlayAlpha);
		GUI.DrawTexture(Rez.RectCoveringEntireScreen(), blackTexture);
		
		GUI.color = new Color(1,1,1, 1*overlayAlpha);
		GUI.DrawTexture(overlayRect, tex);
		
		GUI.color = tmp;
		
		float t2 = Mathf.Clamp01(overlayDrawCompletedTimer / 0.25f);
		GUI.color = new Color(1,1,1, 1*overlayAlpha*t2);
		
		float renderAlpha = overlayAlpha * t2;
		// Nothing here is drawn before the draw completes, since t2 is 0 while the completed timer
		// holds NegativeInfinity.
		if (renderAlpha > 0f) {
			DrawButton(continueBtn, continue_pressed, continue_normal);
			Rect r = continueBtn.GetRect();
			float bordScale = Rez.BorderedScale();
			float cx = r.x + r.width/2;
			float cy = r.y + r.height/2;
			string ct = "Continue";
			bool giveHint = curOverlay == OverlayType.OutcomeWon;
			Color c = ButtonTextColor(giveHint, renderAlpha);
			text.DrawTextLineSmall(c, cx, cy, 0.13f * bordScale, ct, 0.5f, 0.5f);
	
			if (IsShowingOutcomeOverlay()) {
				DrawButton(retryBtn, retry_pressed, retry_normal);
				
				Rect r2 = retryBtn.GetRect();
				float b2 = Rez.BorderedScale();
				float cx2 = r2.x + r2.width/2;
				float cy2 = r2.y + r2.height/2;
				
				string price = Game.GetInstance().GetUndoPrice().ToString();
				int undoPrice = Game.GetInstance().GetUndoPrice();
				int money = Persistent.GetMoney();
				bool canAfford = (money >= undoPrice);
				
				bool bitten = (curOverlay == OverlayType.OutcomeBitten);
				bool flashHintText = bitten && canAfford;
				
				Color hint = Color.Lerp(Color.black, Color.white, 0.25f);
				
				Color c2 = ButtonTextColor(flashHintText, renderAlpha);
				Color cc2 = Color.white;
				if (!bitten) {
					c2 = Color.Lerp(text.BaseColor(), hint/2, 0.25f);
					c2.a = renderAlpha;
					cc2 = Color.Lerp(Color.white, hint, 0.25f);
					cc2.a *= renderAlpha;
				}
				
				float coinX = 12 * b2;
				float coinY = 12 * b2;
				
				Rect textRect = text.DrawTextLineSmall(c2, cx2 - coinX/2, cy2, 0.12f * bordScale, price, 0.5f, 0);
				float xAt = textRect.x + textRect.width + 1 * b2;
				float yAt = textRect.y + textRect.height / 2 - coinY / 2 + 0.5f * b2;
				
				GUI.color = cc2;
				GUI.DrawTexture(new Rect(xAt, yAt, coinX, coinY), coinTex);
				GUI.color = c2;
				
				text.DrawTextLineSmall(c2, cx2, cy2, 0.12f * bordScale, "Retry", 0.5f, 1.1f);
			}
		}
		
		GUI.color = tmp;
		
		return overlayAlpha;
	}
	
	/// <summary>
	/// Pulses every 1.5 s between a darker and a lighter mix of the base colour. It starts at the
	/// lighter end, since the sine is 1 at Time.time 0. The alpha is always replaced by the
	/// argument.
	/// </summary>
	Color ButtonTextColor(bool glow, float alpha)
	{
		Color tx = text.BaseColor();
		if (glow) {
			float t = Mathf.PI * 2 * (Time.time / 1.5f + 0.25f);
			float a = 0.5f + 0.5f * Mathf.Sin(t);
			Color fromColor = Color.Lerp(text.BaseColor(), Color.black/2, 0.5f);
			Color toColor = Color.Lerp(text.BaseColor(), Color.white/2, 0.5f);
			tx = Color.Lerp(fromColor, toColor, a);
		}
		tx.a = alpha;
		return tx;
	}
	
	/// <summary>
	/// If every recorded outcome was lost, which is also true when none were recorded, a distance
	/// tip appears 0.5 s into the box and the draw completes after 1.5 s. Otherwise the draw
	/// completes right after the box appears.
	/// </summary>
	void DrawLevelFailureOverlay()
	{
		if (overlayFadeInTimer < overlayDelay) {
			DrawOverlayShoutout("Game over!");
			return;
		}
		
		float t = overlayFadeInTimer - overlayDelay;
		
		Texture2D tex = levelLostOverlay;
		float overlayAlpha = DrawOverlayBox(tex);
		
		float borderedScale = 0.5f * Rez.BorderedScale();
		
		const int coinInLineXPts = 85;
		
		Game game = Game.GetInstance();
		
		bool improvedByAccumulation = game.WasHighscoreImproved();
		
		// Multilane mode moves the text up one line to fit the score lines.
		float yStart = 195.5f + (game.multilaneMode ? -lineSep : 0) + boxY;
		
		string line1 = "You were bitten and";
		Vector2 linePos1 = Rez.Vector2From480x320(coinInLineXPts, yStart-16 - lineSep * 1.5f, true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos1.x, linePos1.y, defOverlayFontSize*borderedScale, line1, 0, 0.5f);
				
		string line2 = "had no serum!";
		Vector2 linePos2 = Rez.Vector2From480x320(coinInLineXPts, yStart - lineSep*1.5f, true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos2.x, linePos2.y, defOverlayFontSize*borderedScale, line2, 0, 0.5f);
		
		if (game.multilaneMode) {
			string line3 = "You scored " + game.GetAccumulatedScore() + " pts.";
			Vector2 linePos3 = Rez.Vector2From480x320(coinInLineXPts, yStart, true, true, true);
			text.DrawTextLineMedium(overlayAlpha, linePos3.x, linePos3.y, defOverlayFontSize*borderedScale, line3, 0, 0.5f);
		
			string line6 = improvedByAccumulation ? "New highscore!" : "Highscore: " + game.GetCurrentLevelHighscore() + " pts.";
			Vector2 linePos6 = Rez.Vector2From480x320(coinInLineXPts, yStart+lineSep * 1.5f, true, true, true);
			text.DrawTextLineMedium(overlayAlpha, linePos6.x, linePos6.y, defOverlayFontSize*borderedScale, line6, 0, 0.5f);
		} else {
			string noScoreLine1 = "No scoring recorded!";
			Vector2 linePos1Ns = Rez.Vector2From480x320(coinInLineXPts, yStart, true, true, true);
			text.DrawTextLineMedium(overlayAlpha, linePos1Ns.x, linePos1Ns.y, defOverlayFontSize*borderedScale, noScoreLine1, 0, 0.5f);
			
		}
		
		bool allLost = true;
		// Scans only recorded slots, so with none recorded allLost stays true.
		for (int i = 0; i < curSnakeState; i++) {
			if (snakeIconState[i] != snakeStateLost) {
				allLost = false;
				break;
			}
		}
		
		float keepDistance = 0 + (allLost ? 0.5f : 0);
		float finalDur = allLost ? 1f : 0;
		float totalDuration = keepDistance + finalDur;
		if (t > keepDistance && allLost) { // Keep distance if lost all
			string tipText = "Tip: Keep your distance";
			
			Vector2 pos = Rez.Vector2From480x320(coinInLineXPts, 38.5f, false, true, true);
			
			this.text.DrawTextLineSmall(overlayAlpha, pos.x, pos.y, 0.75f * defOverlayFontSize * borderedScale,
				tipText, 1, 0);
		}
		
		float doneAt = totalDuration;
		if (t > doneAt) {
			EnsureOverlayDrawCompletedStarted();
		}
	}
	
	/// <summary>
	/// Completes as soon as the box shows. Lateness is the reaction delay minus the maximum allowed
	/// delay; 0.45 s against 0.3 s reads 150 ms. A NaN stored delay is recomputed first.
	/// </summary>
	void DrawOutcomeBitten()
	{
		if (overlayFadeInTimer < overlayDelay) {
			DrawOverlayShoutout("Ouch!");
			return;
		}
		
		SnakeEvent snakeEvent = player.GetEncounter();
		Creature creature = snakeEvent.snake;
		
		EnsureOverlayDrawCompletedStarted();
		
		Texture2D tex = snakeEvent.isSpiderEvent ? outcomeSpiderBittenOverlay : outcomeBittenOverlay;
		float overlayAlpha = DrawOverlayBox(tex);
		
		const int coinInLineXPts = 85;

		float yStart = 195.5f + boxY;
		float borderedScale = 0.5f * Rez.BorderedScale();
		
		string line1 = "You were bitten!";
		Vector2 linePos1 = Rez.Vector2From480x320(coinInLineXPts, yStart - lineSep*3, true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos1.x, linePos1.y, defOverlayFontSize*borderedScale, line1, 0, 0.5f);
		
		float delay = creature.GetReactionDelay();
		if (float.IsNaN(delay)) {
			delay = creature.ComputeReactionDelay();
		}
		float maximumDelay = creature.MaximumReactionDelay();
		float deviation = delay - maximumDelay;
		
		string line2 = "Too late by " + Mathf.RoundToInt(1000 * deviation) + " ms.";
		Vector2 linePos2 = Rez.Vector2From480x320(coinInLineXPts, yStart - lineSep*1.5f, true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos2.x, linePos2.y, defOverlayFontSize*borderedScale, line2, 0, 0.5f);
		
		string line3 = "Luckily you had serum!";
		if (player.GetSerumLeft() >= 0) {
			Vector2 linePos3 = Rez.Vector2From480x320(coinInLineXPts, yStart, true, true, true);
			text.DrawTextLineMedium(overlayAlpha, linePos3.x, linePos3.y, defOverlayFontSize*borderedScale, line3, 0, 0.5f);
		}
	}
	
	/// <summary>
	/// Builds the creature name before the shoutout branch, since both texts use it. Completes as
	/// soon as the box shows.
	/// </summary>
	void DrawOutcomeEscaped()
	{
		SnakeEvent snakeEvent = player.GetEncounter();
		Creature creature = snakeEvent.snake;
		
		string type = creature.GetCreatureBaseTypeName();
		string escape = type + " escaped!";

		if (overlayFadeInTimer < overlayDelay) {
			DrawOverlayShoutout(escape);
			return;
		}
		
		EnsureOverlayDrawCompletedStarted();
		
		Texture2D tex = snakeEvent.isSpiderEvent ? outcomeSpiderEscapedOverlay : outcomeEscapedOverlay;
		float overlayAlpha = DrawOverlayBox(tex);
	
		float borderedScale = 0.5f * Rez.BorderedScale();
	
		const int coinInLineXPts = 85;
		
		float yStart = 195.5f + boxY;
		
		string line1 = "Sorry! " + type + " escaped!";
		Vector2 linePos1 = Rez.Vector2From480x320(coinInLineXPts, yStart - lineSep*1.5f, true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos1.x, linePos1.y, defOverlayFontSize*borderedScale, line1, 0, 0.5f);
		
		string line2 = "Zero points";
		Vector2 linePos2 = Rez.Vector2From480x320(coinInLineXPts, yStart, true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos2.x, linePos2.y, defOverlayFontSize*borderedScale, line2, 0, 0.5f);
	}
	
	/// <summary>
	/// The text varies with multilane mode and with whether this is the last continent. The level's
	/// coin award counts up from 0.5 s into the box, and the draw completes when the count ends.
	/// </summary>
	void DrawLevelSuccessOverlay()
	{
		float t = overlayFadeInTimer - overlayDelay;
		
		if (overlayFadeInTimer < overlayDelay) {
			DrawOverlayShoutout("Level completed!");
			return;
		}
		
		Texture2D tex = levelWonOverlay;
		float alpha = DrawOverlayBox(tex);
		
		float bordScale = 0.5f * Rez.BorderedScale();
		
		const int coinInLineXPts = 85;
		
		Game game = Game.GetInstance();
		
		bool improvedByAccumulation = game.WasHighscoreImproved();
		
		float yStart = 195.5f + boxY;
		
		if (!game.multilaneMode) {
			string line1 = "You scored " + game.GetAccumulatedScore() + " pts.";
			Vector2 linePos1 = Rez.Vector2From480x320(coinInLineXPts, yStart - lineSep, true, true, true);
			text.DrawTextLineMedium(alpha, linePos1.x, linePos1.y, defOverlayFontSize*bordScale, line1, 0, 0.5f);
			
			string line3 = improvedByAccumulation ? "New highscore!" : "Highscore: " + game.GetCurrentLevelHighscore() + " pts.";
			Vector2 linePos3 = Rez.Vector2From480x320(coinInLineXPts, yStart, true, true, true);
			text.DrawTextLineMedium(alpha, linePos3.x, linePos3.y, defOverlayFontSize*bordScale, line3, 0, 0.5f);
		} else {			
			string line1 = "Level completed!";
			Vector2 linePos1 = Rez.Vector2From480x320(coinInLineXPts, yStart-3.5f * lineSep, true, true, true);
			text.DrawTextLineMedium(alpha, linePos1.x, linePos1.y, defOverlayFontSize*bordScale, line1, 0, 0.5f);
			
			string line2 = "You scored " + game.GetContinentScore() + " pts.";
			Vector2 linePos2 = Rez.Vector2From480x320(coinInLineXPts, yStart-2.0f * lineSep, true, true, true);
			text.DrawTextLineMedium(alpha, linePos2.x, linePos2.y, defOverlayFontSize*bordScale, line2, 0, 0.5f);

			if (!game.IsLastContinent()) {
				string line5 = "Current score " + game.GetAccumulatedScore() + " pts.";
				Vector2 linePos5 = Rez.Vector2From480x320(coinInLineXPts, yStart-1.0f * lineSep, true, true, true);
				text.DrawTextLineMedium(alpha, linePos5.x, linePos5.y, defOverlayFontSize*bordScale, line5, 0, 0.5f);
			} else {			
				string line4 = "Final score " + game.GetAccumulatedScore() + " pts.";
				Vector2 linePos4 = Rez.Vector2From480x320(coinInLineXPts, yStart-1.0f * lineSep, true, true, true);
				text.DrawTextLineMedium(alpha, linePos4.x, linePos4.y, defOverlayFontSize*bordScale, line4, 0, 0.5f);
			
				string line3 = improvedByAccumulation ? "New highscore!" : "Highscore: " + game.GetCurrentLevelHighscore() + " pts.";
				Vector2 linePos3 = Rez.Vector2From480x320(coinInLineXPts, yStart, true, true, true);
				text.DrawTextLineMedium(alpha, linePos3.x, linePos3.y, defOverlayFontSize*bordScale, line3, 0, 0.5f);
			}
		}
		
		int amount = game.LevelCompletedMoneyAward();
		float doneAt = DrawOverlayMoneyAward(t, alpha, 0, amount);
		
		if (t > doneAt) {
			EnsureOverlayDrawCompletedStarted();
		}
	}
	
	void DrawOutcomeSuccess()
	{
		float t = overlayFadeInTimer - overlayDelay;
		
		SnakeEvent snakeEvent = player.GetEncounter();
		Creature creature = snakeEvent.snake;
		Game game = Game.GetInstance();
		
		float bittenPart = creature.GetRiskAlpha();
		
		float bitePointAward = creature.ComputePointAward(bittenPart, 1);
		float multiplier = creature.GetScoreMultiplier();
		float fullPointAward = creature.ComputeFullPointAward();
		float delay = creature.GetReactionDelay();
		
		int comboCount = game.GetComboCount();
		int comboAward = game.GetComboBonus(comboCount);
		
		float ratio = creature.ComputePointAwardRatio();
		// Rounds the percentage to a whole number, e.g. a ratio of 0.876 as 88.
		string percentageText = string.Format("{0:#,##0}", 100 * ratio);
		
		if (overlayFadeInTimer < overlayDelay && ShouldDrawHUD()) {
			string[] shoutouts = new string[] {
				"Okay!", "Well done!", "Excellent!", "Fantastic!", "Awesome!", "Mind-blowing!",
			};
			
			// The risk is rounded to 2 decimals, then floor(risk * 6 - 1) is clamped to 0..5. So
			// 0.5 picks Excellent!, 0.95 Awesome!, 1.0 Mind-blowing!, and anything below 1/3
			// Okay!.
			float floatIndex = Mathf.Round(bittenPart * 100f) / 100f;
			
			int index = Mathf.Clamp(Mathf.FloorToInt(floatIndex * shoutouts.Length - 1), 0, shoutouts.Length - 1);
			
			DrawOverlayShoutout(shoutouts[index], " (" + percentageText + "%)");
			
			return;
		}
		
		Texture2D tex = snakeEvent.isSpiderEvent ? outcomeSpiderWonOverlay : outcomeWonOverlay;
		float overlayAlpha = DrawOverlayBox(tex);
		
		float borderedScale = 0.5f * Rez.BorderedScale();
		
		const int coinInLineXPts = 85;
		
		float mainLine = boxY + 121.5f;
		float stdLineSpace = 1 * lineSep;
		
		string vline = "Venom retrieved!";
		Vector2 vpos = Rez.Vector2From480x320(coinInLineXPts, mainLine - 1 * stdLineSpace, true, true, true);
		text.DrawTextLineMedium(overlayAlpha, vpos.x, vpos.y, defOverlayFontSize*borderedScale, vline, 0, 0.5f);
	
		string type = creature.GetCreatureBaseTypeName();
		
		float timer1 = 0 + defItemDelay;
		if (t > timer1) {
			float yLine1 = mainLine + 0.5f * stdLineSpace;
		
			string line1 = type + " Rage: ";
			
			Vector2 pos1 = Rez.Vector2From480x320(coinInLineXPts, yLine1, true, true, true);
			
			text.DrawTextLineMedium(overlayAlpha, pos1.x, pos1.y, defOverlayFontSize*borderedScale, line1, 0, 0.5f);
			
			string priceText = string.Format(pointFmt, bitePointAward);
			
			// Values are right-aligned at x 85 + 188 points, and labels left-aligned at 85.
			Vector2 pos2 = Rez.Vector2From480x320(coinInLineXPts + 376/2, yLine1, true, true, true);
			
			text.DrawTextLineMedium(overlayAlpha, pos2.x, pos2.y, defOverlayFontSize*borderedScale, priceText, 1.0f, 0.5f);
		}
		
		float timer2 = timer1 + defItemDelay;
		if (t > timer2) {
			float yLine2 = mainLine + 1.5f * stdLineSpace;
		
			string line2 = "Fear Factor: ";
			Vector2 pos2 = Rez.Vector2From480x320(coinInLineXPts, yLine2, true, true, true);
			
			text.DrawTextLineMedium(overlayAlpha, pos2.x, pos2.y, defOverlayFontSize*borderedScale, line2, 0, 0.5f);
			
			// Shows at most one decimal, e.g. 2 as 2 and 1.5 as 1.5.
			string priceText = "" + string.Format("{0:0.#}", multiplier);
			
			Vector2 pos3 = Rez.Vector2From480x320(coinInLineXPts + 376/2, yLine2, true, true, true);
			
			text.DrawTextLineMedium(overlayAlpha, pos3.x, pos3.y, defOverlayFontSize*borderedScale, priceText, 1.0f, 0.5f);
		}
		
		float timer3 = timer2 + defItemDelay;
		if (t > timer3) {
			float yLine4 = mainLine + 2.5f * stdLineSpace;
		
			string line4 = "Score (" + percentageText + "%):";
			Vector2 pos4 = Rez.Vector2From480x320(coinInLineXPts, yLine4, true, true, true);
			
			text.DrawTextLineMedium(overlayAlpha, pos4.x, pos4.y, defOverlayFontSize*borderedScale, line4, 0, 0.5f);
			
			string priceText = string.Format(pointFmt, fullPointAward);
			Vector2 pos5 = Rez.Vector2From480x320(coinInLineXPts + 376/2, yLine4, true, true, true);
			
			Rect numberRect = text.DrawTextLineMedium(overlayAlpha, pos5.x, pos5.y, defOverlayFontSize*borderedScale, priceText, 1.0f, 0.5f);
			
			text.DrawTextLineSmall(overlayAlpha, pos5.x, numberRect.y + numberRect.height, 0.75f * defOverlayFontSize*borderedScale,
				" pts.", 0, 1);
		}
		
		bool showCombo = comboAward != 0;
		float timer4 = timer3 + (showCombo ? defItemDelay : 0);
		if (t > timer4 && showCombo) {
			float yLine6 = mainLine + 4 * stdLineSpace;
		
			string line6 = comboCount + " in a row: ";
			Vector2 pos6 = Rez.Vector2From480x320(coinInLineXPts, yLine6, true, true, true);
			
			text.DrawTextLineMedium(overlayAlpha, pos6.x, pos6.y, defOverlayFontSize*borderedScale, line6, 0, 0.5f);
			
			string priceText = "+" + string.Format("{0:#,##0}", comboAward);
			Vector2 pos7 = Rez.Vector2From480x320(coinInLineXPts + 376/2, yLine6, true, true, true);
			
			text.DrawTextLineMedium(overlayAlpha, pos7.x, pos7.y, defOverlayFontSize*borderedScale, priceText, 1.0f, 0.5f);
		}
		
		float timer5 = timer4 + defItemDelay;
		if (t > timer5) {
			string line1 = "Reaction: " + Mathf.RoundToInt(1000 * delay) + " ms.";
		
			Vector2 pos7 = Rez.Vector2From480x320(coinInLineXPts, boxY + 20, false, true, true);

			text.DrawTextLineMedium(overlayAlpha, pos7.x, pos7.y, defOverlayFontSize*borderedScale,
				line1, 1, 0);
		}
		
		float timer6 = timer5;
		int amount = player.GetCachedSnakeAward();
		float doneAt = DrawOverlayMoneyAward(t, overlayAlpha, timer6, amount);
		
		if (t > doneAt)
			EnsureOverlayDrawCompletedStarted();
	}
	
	/// <summary>
	/// Repeated calls from a draw routine keep the first start, so it can be called every frame.
	/// </summary>
	void EnsureOverlayDrawCompletedStarted()
	{
		if (overlayDrawCompletedTimer != float.NegativeInfinity) {
			return; // Already started
		}
		overlayDrawCompletedTimer = 0;
	}
	
	/// <summary>
	/// Dispatches on curOverlay. With None, the combat score and multiplier are drawn instead.
	/// </summary>
	void TryDrawOverlays()
	{
		switch (curOverlay) {
		case OverlayType.OutcomeBitten:
			DrawOutcomeBitten();
			break;
		case OverlayType.OutcomeWon:
			DrawOutcomeSuccess();
			break;
		case OverlayType.OutcomeEscaped:
			DrawOutcomeEscaped();
			break;
		case OverlayType.LevelWon:
			DrawLevelSuccessOverlay();
			break;
		case OverlayType.LevelLost:
			DrawLevelFailureOverlay();
			break;
		case OverlayType.TreasureFoundBasicAfrica:
			DrawTreasureFoundOverlay(treasureFoundBasicAfricaOverlay);
			break;
		case OverlayType.TreasureFoundBasicAustralia:
			DrawTreasureFoundOverlay(treasureFoundBasicAustraliaOverlay);
			break;
		case OverlayType.TreasureFoundRandom:
			DrawTreasureFoundOverlay(treasureFoundRandomOverlay);
			break;
		case OverlayType.TreasureElsewhere:
			DrawTreasureElsewhereOverlay();
			break;
		case OverlayType.MapFound:
			DrawMapFoundOverlay();
			break;
		case OverlayType.MapShown:
			DrawMapShownOverlay();
			break;
		case OverlayType.ChickenPaused:
			if (ShouldDrawHUD()) {
				DrawChickenPaused();
			}
			break;
		default:
			TryDrawCombatScore();
			break;
		}
	}
	
	/// <summary>
	/// Two lines each rise 80 points over 2.5 s, the second starting 1 s later. Each fades in over
	/// its first 0.25 s, fades out linearly, and vanishes within 0.25 s of a touch. At 1.25 s the
	/// first line is 40 points up at half opacity. The local text string hides the field, hence
	/// this.text.
	/// </summary>
	void DrawChickenPausedFloatingText()
	{
		float textScale = 0.5f * Rez.BorderedScale();
		
		string text;
	
		{
			float yAt = Mathf.Clamp01((overlayFadeInTimer) / 2.5f);
			
			// The open interval skips only the endpoints, where alpha is 0 anyway.
			if (yAt > 0 && yAt < 1) {
				text = "Too early, Chicken!";
				
				float yOff = 80 * (-yAt);

				Vector2 pos = Rez.Vector2From480x320(240, 80 + yOff, true, true, false);
				
				float inputRatio = Mathf.Clamp01(touchedTimer / 0.25f);
				float chickenPausedAppearance = Mathf.Clamp01(yAt / 0.1f);
				float alpha = (1 - inputRatio) * (1 - yAt) * chickenPausedAppearance;
				
				this.text.DrawTextLineMedium(alpha,
						pos.x, pos.y, 0.35f * textScale,
						text, 0.5f, 1);
			}
		}
		
		SnakeEvent encounter = player.GetEncounter();
		if (encounter == null)
			return;
		Creature creature = encounter.snake;
		if (creature == null)
			return;
		
		{
			float yAt2 = Mathf.Clamp01((overlayFadeInTimer - 1.0f) / 2.5f);
			
			if (yAt2 > 0 && yAt2 < 1) {
				float multiplier = creature.GetScoreMultiplier();
				
				text = "Fear Factor reduced to " + multiplier + "x";
				
				const float offFactor = -1;
				
				float yOff = offFactor * 80 * yAt2;

				Vector2 pos = Rez.Vector2From480x320(240, 80 + yOff, true, true, false);
				
				float inputRatio = Mathf.Clamp01(touchedTimer / 0.25f);
				float chickenPausedAppearance = Mathf.Clamp01(yAt2 / 0.1f);
				float alpha = (1 - inputRatio) * (1 - (yAt2)) * chickenPausedAppearance;
				
				this.text.DrawTextLineMedium(alpha,
						pos.x, pos.y, 0.35f * textScale,
						text, 0.5f, 1);
			}
		}
	}
	
	/// <summary>
	/// Marks the draw complete at once so Update can move on to achievements, and keeps the combat
	/// score visible.
	/// </summary>
	void DrawChickenPaused()
	{
		EnsureOverlayDrawCompletedStarted();
		
		DrawChickenPausedFloatingText();
		
		TryDrawCombatScore();
	}
	
	void TryDrawCombatScore()
	{
		if (!ShouldDrawHUD())
			return;
	
		TryDrawScoreCount();
		TryDrawMultiplier();
	}
	
	/// <summary>
	/// Places the cross on an ellipse of 72 by 51 points around the box centre. The angle
	/// 2π(location + 0.25) puts location 0 at the top, 0.25 at the left, 0.5 at the bottom and 0.75
	/// at the right. The extra terms shift the marker by fixed fractions of its size.
	/// </summary>
	float DrawTreasureMap()
	{
		float overlayAlpha = DrawOverlayBox(treasureMapOverlay);
		
		float location = TreasureQuests.GetQuestLocation();
		
		float angle = 2 * Mathf.PI * (location+0.25f);
		float x2 = Mathf.Cos(angle);
		float y2 = -Mathf.Sin(angle);
		
		float offX = boxX + boxW/2 + 26 - 16;
		float offY = boxY + boxH/2 + 16 - 16;
		
		float dX = 72;
		float dY = 51;
		
		float sx = 32;
		float sy = 32;
		
		float extraX = -sx * 471f/1024f;
		float extraY = -sy * 532f/1024f;
		
		float x = offX + x2 * dX + extraX;
		float y = offY + y2 * dY + extraY;
		
		Rect rect = Rez.RectFrom480x320Bordered(x, y, sx, sy, true, true);
		
		Color tmp = GUI.color;
		
		GUI.color = new Color(1, 0.2f, 0, overlayAlpha);
		GUI.DrawTexture(rect, treasureMarkingCross);
		
		GUI.color = tmp;
		
		return overlayAlpha;
	}
	
	/// <summary>
	/// The award was already paid by DigSucceeded; this only counts it up. The draw completes when
	/// the count ends.
	/// </summary>
	void DrawTreasureFoundOverlay(Texture2D overlayTex)
	{
		if (overlayFadeInTimer < overlayDelay) {
			DrawOverlayShoutout(diggingShoutoutText);
			return;
		}
		
		float overlayAlpha = DrawOverlayBox(overlayTex);
		
		float borderedScale = 0.5f * Rez.BorderedScale();
		
		int lineIndex = 1;
		
		const int coinInLineXPts = 85;
		
		float yStart = boxY + boxH/2;
		
		string line1 = "Treasure found!";
		Vector2 linePos1 = Rez.Vector2From480x320(coinInLineXPts,
			yStart  - boxH/2 + lineSep * (lineIndex + 0.5f), true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos1.x, linePos1.y, defOverlayFontSize*borderedScale, line1, 0, 0.5f);
		
		int amount = TreasureQuests.GetQuestAward();
		float t = overlayFadeInTimer - overlayDelay;
		
		float doneAt = DrawOverlayMoneyAward(t, overlayAlpha, 0, amount);
		
		if (t > doneAt) {
			EnsureOverlayDrawCompletedStarted();
		}
	}
	
	/// <summary>
	/// The lines sit 1.5 line spacings inside the top and bottom of the box. Completes as soon as
	/// the box shows.
	/// </summary>
	void DrawTreasureElsewhereOverlay()
	{
		if (overlayFadeInTimer < overlayDelay) {
			DrawOverlayShoutout(diggingShoutoutText);
			return;
		}
		
		Texture2D tex = treasureElsewhereOverlay;
		float overlayAlpha = DrawOverlayBox(tex);
		
		float borderedScale = 0.5f * Rez.BorderedScale();
		
		int lineIndex = 1;
		
		const int coinInLineXPts = 85;
		
		float yStart = boxY + boxH/2;
		
		string line1 = "No treasure here!";
		Vector2 linePos1 = Rez.Vector2From480x320(coinInLineXPts,
			yStart - boxH/2 + lineSep * (lineIndex + 0.5f), true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos1.x, linePos1.y, defOverlayFontSize*borderedScale, line1, 0, 0.5f);
		
		string line2 = "Hint: Use the treasure map";
		Vector2 linePos2 = Rez.Vector2From480x320(coinInLineXPts,
			yStart + boxH/2 - lineSep * (lineIndex + 0.5f), true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos2.x, linePos2.y, defOverlayFontSize*borderedScale, line2, 0, 0.5f);
		
		EnsureOverlayDrawCompletedStarted();
	}
	
	/// <summary>
	/// Places two lines near the top of the box and two near the bottom, around the map. Completes
	/// as soon as the map shows.
	/// </summary>
	void DrawMapFoundOverlay()
	{
		if (overlayFadeInTimer < overlayDelay) {
			DrawOverlayShoutout("Map Found!");
			return;
		}
		
		float overlayAlpha = DrawTreasureMap();
		
		float borderedScale = 0.5f * Rez.BorderedScale();
		
		int lineIndex = 0;
		
		const int coinInLineXPts = 85;
		
		float yStart = boxY + boxH/2;
		
		int continentId = TreasureQuests.GetQuestLevelId();
		string continentName = Game.levelPresentationNames[continentId];
		
		string line1 = "Found a treasure";
		Vector2 linePos1 = Rez.Vector2From480x320(coinInLineXPts,
			yStart  - boxH/2 + lineSep * (lineIndex + 1.0f), true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos1.x, linePos1.y, defOverlayFontSize*borderedScale, line1, 0, 0.5f);
		
		string line2 = "map of " + continentName + "!";
		Vector2 linePos2 = Rez.Vector2From480x320(coinInLineXPts,
			yStart  - boxH/2 + lineSep * (lineIndex + 2.0f), true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos2.x, linePos2.y, defOverlayFontSize*borderedScale, line2, 0, 0.5f);
		
		string line3 = "Travel to " + continentName + " to";
		Vector2 linePos3 = Rez.Vector2From480x320(coinInLineXPts,
			yStart + boxH/2 - lineSep * (lineIndex + 2.0f), true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos3.x, linePos3.y, defOverlayFontSize*borderedScale, line3, 0, 0.5f);
		
		string line4 = "search for the treasure...";
		Vector2 linePos4 = Rez.Vector2From480x320(coinInLineXPts,
			yStart + boxH/2 - lineSep * (lineIndex + 1.0f), true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos4.x, linePos4.y, defOverlayFontSize*borderedScale, line4, 0, 0.5f);
		
		EnsureOverlayDrawCompletedStarted();			
	}

	/// <summary>
	/// Opened with a delay of 0 by the map button, so it has no shoutout branch and draws the map
	/// straight away.
	/// </summary>
	void DrawMapShownOverlay()
	{
		float overlayAlpha = DrawTreasureMap();
		
		float borderedScale = 0.5f * Rez.BorderedScale();
		
		int lineIndex = 0;
		
		const int coinInLineXPts = 85;
		
		float yStart = boxY + boxH/2;
		
		int continentId = TreasureQuests.GetQuestLevelId();
		string continentName = Game.levelPresentationNames[continentId];
		
		string line1 = "Treasure map of " + continentName;
		Vector2 linePos1 = Rez.Vector2From480x320(coinInLineXPts,
			yStart - boxH/2 + lineSep * (lineIndex + 1.0f), true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos1.x, linePos1.y, defOverlayFontSize*borderedScale, line1, 0, 0.5f);
		
		string line3 = "Go to the marked location";
		Vector2 linePos3 = Rez.Vector2From480x320(coinInLineXPts,
			yStart + boxH/2 - lineSep * (lineIndex + 2), true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos3.x, linePos3.y, defOverlayFontSize*borderedScale, line3, 0, 0.5f);
		
		string line4 = "and dig for the treasure...";
		Vector2 linePos4 = Rez.Vector2From480x320(coinInLineXPts,
			yStart + boxH/2 - lineSep * (lineIndex + 1.0f), true, true, true);
		text.DrawTextLineMedium(overlayAlpha, linePos4.x, linePos4.y, defOverlayFontSize*borderedScale, line4, 0, 0.5f);
		
		EnsureOverlayDrawCompletedStarted();			
	}
	
	void StartSerumFade(float delay)
	{
		serumFadeTimer = -delay;
	}

	/// <summary>
	/// Set in CreateGUIRects. It is also the horizontal anchor for the snake icons and serum vials.
	/// </summary>
	Rect backRect;
	
	void TryDrawBackButton()
	{
		if (!ShouldDrawHUD())
			return;
	
		float alpha = backButtonAlpha;
		
		Color tmp = GUI.color;
		GUI.color = new Color(1,1,1, alpha);
		DrawBackButton();
		GUI.color = tmp;
	}
	
	void DrawBackButton()
	{
		DrawButton(backBtn, back_pressed, back_normal);
	}
	
	/// <summary>
	/// Quest buttons are drawn when available and are clickable only when enabled. Alpha runs from
	/// 50% to full with questButtonAlpha and is multiplied by the encounter alpha; nothing is drawn
	/// at 0.
	/// </summary>
	void TryDrawQuestButtons()
	{
		float visibleFactor = 0.5f;
		// Example: questButtonAlpha 0 with an encounter alpha of 1 gives 0.5.
		float alpha = (visibleFactor + (1.0f - visibleFactor) * questButtonAlpha) * player.GetEncounterAlpha();
		
		if (alpha <= 0)
			return;
			
		Color tmp = GUI.color;
			
		if (IsDigButtonAvailable()) {
			DrawDigButton(alpha);
		}
		
		if (IsMapButtonAvailable()) {
			DrawMapButton(alpha);
		}
		
		GUI.color = tmp;
	}
	
	/// <summary>
	/// The price text is shifted left by half a coin width to leave room for the coin drawn after
	/// it.
	/// </summary>
	void DrawDigButton(float alpha)
	{
		GUI.color = new Color(1,1,1,alpha);
		DrawButton(digBtn, digButton_pressed, digButton_normal);
		
		Rect r = digBtn.GetRect();
		float bordScale = Rez.BorderedScale();
		float cx = r.x + r.width/2;
		float cy = r.y + r.height/2;
		
		int price = TreasureQuests.DigPrice;
		
		bool giveHint = false;
		Color c = ButtonTextColor(giveHint, alpha);
		
		float coinX = 16 * bordScale;
		float coinY = 16 * bordScale;
		
		string coins = price.ToString();
				
		Rect textRect = text.DrawTextLineMedium(c, cx - coinX/2, cy, 0.16f * bordScale, coins, 0.5f, 0.5f);
		float xAt = textRect.x + textRect.width + 1 * bordScale;
		float yAt = textRect.y + textRect.height / 2 - coinY / 2 + 0.5f * bordScale;
		
		GUI.color = new Color(1, 1, 1, alpha);
		GUI.DrawTexture(new Rect(xAt, yAt, coinX, coinY), coinTex);
	}
	
	void DrawMapButton(float alpha)
	{
		GUI.color = new Color(1,1,1,alpha);
		DrawButton(mapBtn, mapButton_pressed, mapButton_normal);
	}
	
	Rect exitDialogRect;
	
	float exitDialogFadeInTimer = float.NegativeInfinity;
	
	MenuScreen.Button backBtn;
	MenuScreen.Button continueBtn, retryBtn, shopBtn;
	MenuScreen.Button digBtn, mapBtn;
	
	MenuScreen.Button exitBtn, restartBtn, stayBtn;
	
	MenuScreen.Button overlayBtn;
	
	/// <summary>
	/// True while the exit dialog is open, the shop is open, or the scene is fading out.
	/// </summary>
	public bool IsModal()
	{
		if (exitDialogFadeInTimer != float.NegativeInfinity)
			return true;
		if (shop.enabled)
			return true;
		return sceneFadeOutTimer != float.NegativeInfinity;
	}
	
	public bool IsPressingButton()
	{
		return base.IsPressingButton();
	}
	
	/// <summary>
	/// Runs the base class's default-button checks, which report clicks through ButtonClicked.
	/// </summary>
	public void TryCheckButtons()
	{
		CheckDefaultButtons();
	}
	
	/// <summary>
	/// Enabled only with no overlay, exit dialog or shop up.
	/// </summary>
	bool IsShopButtonEnabled()
	{
		if (curOverlay != OverlayType.None)
			return false;
		if (IsInExitDialog())
			return false;
		if (shop.enabled)
			return false;
		return true;
	}
	
	bool IsDigButtonEnabled()
	{
		return IsQuestButtonsEnabled() && hasShownMap;
	}
	
	bool IsMapButtonEnabled()
	{
		return IsQuestButtonsEnabled();
	}

	/// <summary>
	/// Disabled while a snake encounter, box overlay, exit dialog or shop is active, and whenever
	/// the quest is not on this level.
	/// </summary>
	bool IsQuestButtonsEnabled()
	{
		SnakeEvent encounter = player.GetEncounter();
		if (encounter != null && encounter.snake != null)
			return false; // Disable during encounter
		if (IsShowingOverlayBox())
			return false;
		if (IsInExitDialog())
			return false;
		if (shop.enabled)
			return false;
		return IsQuestButtonsAvailable();
	}
	
	bool IsDigButtonAvailable()
	{
		return IsQuestButtonsAvailable() && hasShownMap;
	}
	
	bool IsMapButtonAvailable()
	{
		return IsQuestButtonsAvailable();
	}
	
	/// <summary>
	/// Requires an active quest whose level is the current one.
	/// </summary>
	bool IsQuestButtonsAvailable()
	{
		int questState = TreasureQuests.GetQuestState();
		if (questState == TreasureQuests.StateNone)
			return false;
	
		int levelId = Game.GetInstance().GetLevelId();
		
		int questLevelId = TreasureQuests.GetQuestLevelId();
		if (questLevelId != levelId)
			return false;
		return true;
	}
	
	/// <summary>
	/// Also sets the quest buttons' fade in UpdateQuestButtonAlpha.
	/// </summary>
	bool IsBackButtonEnabled()
	{
		if (IsShowingOverlayBox())
			return false;
		
		if (IsInExitDialog())
			return false;
		if (shop.enabled)
			return false;
 		return true;
	}
	
	bool IsExitDialogButtonsEnabled()
	{
		return IsInExitDialog() && !shop.enabled;
	}
	
	bool IsInExitDialog()
	{
		return exitDialogFadeInTimer != float.NegativeInfinity;
	}
	
	/// <summary>
	/// Requires the completed timer to be above 0, meaning at least one Update after the coin count
	/// and achievements finished, and no fade-out in progress.
	/// </summary>
	bool IsOverlayButtonsEnabled()
	{
		if (shop.enabled)
			return false;
			
		if (!IsShowingOverlayBox())
			return false;
		if (achievements.DisplayingItems())
			return false;
		if(overlayFadeoutTimer != float.NegativeInfinity)
			return false;
			
		return overlayDrawCompletedTimer > 0;
	}
	
	/// <summary>
	/// Retry shares the Continue rule, but only on outcome overlays.
	/// </summary>
	bool IsRetryButtonEnabled()
	{
		if (!IsShowingOutcomeOverlay())
			return false;
		
		return IsOverlayButtonsEnabled();
	}
	
	bool IsShowingOutcomeOverlay()
	{
		if (curOverlay == OverlayType.OutcomeBitten)
			return true;
		if (curOverlay == OverlayType.OutcomeEscaped)
			return true;
		if (curOverlay == OverlayType.OutcomeWon)
			return true;
		return false;
	}
	
	/// <summary>
	/// Box placement in 480x320 points, set in CreateGUIRects.
	/// </summary>
	float boxX;
	float boxY;
	
	float boxW = 350.5f;
	float boxH = 243;
	
	/// <summary>
	/// Lays out all buttons once, in 480x320 points. The box lands at x 64.75, y 30.5. Continue
	/// sits under it at x 279.625, y 273.5, with Retry 100 points to its left. The exit, restart
	/// and stay buttons sit at x 88, 192 and 296 on y 188.
	/// </summary>
	void CreateGUIRects()
	{
		backRect = Rez.RectFrom480x320(5, 5, 32, 32, true, true);
		backBtn = new Button(backRect, IsBackButtonEnabled);
		
		Rect digRect = Rez.RectFrom480x320(168, 53, 48, 48, true, false);
		digBtn = new Button(digRect, IsDigButtonEnabled);
		
		Rect mapRect = Rez.RectFrom480x320(264, 53, 48, 48, true, false);
		mapBtn = new Button(mapRect, IsMapButtonEnabled);
		
		float exitDialogW = 329;
		float exitDialogH = 108;
		float exitDialogX = 240 - exitDialogW / 2;
		float exitDialogY = 135 + exitDialogH;
		exitDialogRect = Rez.RectFrom480x320Bordered(exitDialogX, exitDialogY, exitDialogW, exitDialogH, true, false);
		
		float exitRestartStayW = 96;
		float exitRestartStayH = 40;
		float exitRestartStayX = 240 - exitRestartStayW / 2;
		float exitRestartStayLineY = 148 + exitRestartStayH;
		float exitRestartStayDist = exitRestartStayW + 8;
		Rect exitRect = Rez.RectFrom480x320Bordered(exitRestartStayX - exitRestartStayDist, exitRestartStayLineY, exitRestartStayW, exitRestartStayH, true, false);
		Rect restartRect = Rez.RectFrom480x320Bordered(exitRestartStayX, exitRestartStayLineY, exitRestartStayW, exitRestartStayH, true, false);
		Rect stayRect = Rez.RectFrom480x320Bordered(exitRestartStayX + exitRestartStayDist, exitRestartStayLineY, exitRestartStayW, exitRestartStayH, true, false);
		
		exitBtn = new Button(exitRect, IsExitDialogButtonsEnabled);
		restartBtn = new Button(restartRect, IsExitDialogButtonsEnabled);
		stayBtn = new Button(stayRect, IsExitDialogButtonsEnabled);
		
		float continueW = 96;
		float continueH = 40;
		float retryHPadding = 4;
		
		boxX = (480-boxW)/2;
		boxY = 320 / 2 - boxH / 2 - continueH/2 + 12;
		
		overlayRect = Rez.RectFrom480x320Bordered(boxX, boxY, boxW, boxH, true, true);
		// A full-screen button, enabled while a box shows, so a tap anywhere goes to
		// ClickedOverlay.
		overlayBtn = new Button(Rez.RectCoveringEntireScreen(), IsShowingOverlayBox);
		
		float width = continueW;
		float height = continueH;
		float xContinue = boxX + 3f * boxW/4f - width/2;
		float yContinue = boxY + boxH;
		Rect continueRect = Rez.RectFrom480x320Bordered(xContinue, yContinue, width, height, true, true);
		continueBtn = new Button(continueRect, IsOverlayButtonsEnabled);
		
		float width2 = continueW;
		float height2 = continueH;
		float xRetry = xContinue - width/2 - retryHPadding - width2/2;
		float yRetry = yContinue;
		Rect retryRect = Rez.RectFrom480x320Bordered(xRetry, yRetry, width2, height2, true, true);
		retryBtn = new Button(retryRect, IsRetryButtonEnabled);
		
		Rect shopRect = Rez.RectFrom480x320(416, 288, 64, 32, true, true);
		shopBtn = new Button(shopRect, IsShopButtonEnabled);

		SetDefaultButtons(overlayBtn, backBtn, digBtn, mapBtn, exitBtn, restartBtn, stayBtn, continueBtn, retryBtn);
	}
	
	/// <summary>
	/// Each branch compares against a distinct button, so only one handler runs.
	/// </summary>
	protected override void ButtonClicked(Button btn)
	{
		// ClickedOverlay plays its own sound, and only when a tap actually advances something;
		// the dig and map buttons play theirs too.
		if (btn != overlayBtn && btn != digBtn && btn != mapBtn) { // Do not play this when user clicks overlay box
			Game.GetInstance().PlayButtonRelease();
		}
		if (btn == backBtn)
			ClickedBack();
		if (btn == overlayBtn)
			ClickedOverlay();
		if (btn == continueBtn)
			ClickedContinue();
		if (btn == retryBtn)
			ClickedRetry();
		if (btn == exitBtn)
			ClickedExit();
		if (btn == restartBtn)
			ClickedRestart();
		if (btn == stayBtn)
			SkipExitDialog();
		if (btn == digBtn)
			ClickedDigButton();
		if (btn == mapBtn)
			ClickedMapButton();
		if (btn == shopBtn)
			ClickedShop();
	}
	
	/// <summary>
	/// Without enough coins, it opens the shop asking for the price. Otherwise it pays first and
	/// then digs.
	/// </summary>
	void ClickedDigButton()
	{	
		Debug.Log("Clicked dig button");
		
		Game game = Game.GetInstance();
		
		int origMoney = Persistent.GetMoney();
		int price = TreasureQuests.DigPrice;
		if (price > origMoney) {
			shop.ShowAndRequestCoins(price);
		} else {
			game.SpendMoney(price);
			PerformDigForTreasure();
		}
		
		game.PlayButtonRelease();
	}
	
	/// <summary>
	/// Succeeds when the camera position is within 0.1 of the quest location; for example, 0.42
	/// against 0.35 is 0.07 apart.
	/// </summary>
	void PerformDigForTreasure()
	{
		float at = camControl.GetPosition();
		float target = TreasureQuests.GetQuestLocation(); // In [0, 1]

		float distance = Mathf.Abs(at - target);
		
		Debug.Log("Position: " + at);
		Debug.Log("Location: " + target);
		Debug.Log("Distance: " + distance);
		
		if (distance < 0.1) {
			DigSucceeded();
		} else {
			DigFailed();
		}
	}
	
	/// <summary>
	/// Completes the quest and pays the award before Show. Because Show resets the completed timer,
	/// the coin count started here waits for the new overlay to finish its reveal.
	/// </summary>
	void DigSucceeded()
	{
		Debug.Log("Treasure found!");
		int levelId = Game.GetInstance().GetLevelId();
		int quest = TreasureQuests.GetQuestId();
		TreasureQuests.CompleteQuest(levelId, quest);
		
		int award = TreasureQuests.GetQuestAward();
		
		AddMoneyAward(award);
		CheckAchievements();
		
		Debug.Log("Award: " + award);
		
		if (quest == TreasureQuests.IdBasicAfrica) {
			Show(OverlayType.TreasureFoundBasicAfrica);
		} else if (quest == TreasureQuests.IdBasicAustralia) {
			Show(OverlayType.TreasureFoundBasicAustralia);
		} else {
			Show(OverlayType.TreasureFoundRandom);
		}
	}
	
	void DigFailed()
	{
		Debug.Log("Treasure elsewhere!");
		Show(OverlayType.TreasureElsewhere);
	}

	/// <summary>
	/// Opens MapShown with no delay, and enables the dig button from now on.
	/// </summary>
	void ClickedMapButton()
	{
		Debug.Log("Clicked map button");
		
		hasShownMap = true;
		
		Show(OverlayType.MapShown, 0);
		Game.GetInstance().PlayButtonRelease();
	}
	
	/// <summary>
	/// True from 0 until 1.5 s. Both NegativeInfinity and a skipped PositiveInfinity give false.
	/// </summary>
	bool IsAddingMoney()
	{
		return moneyAdditionTimer < moneyAdditionDuration && moneyAdditionTimer != float.NegativeInfinity;
	}
	
	/// <summary>
	/// Each tap does one thing, checked in order. During the reveal, after the shoutout, it
	/// completes the draw and shows all lines. During the coin count it ends the count. While
	/// achievements are queued it shows the next one. Taps during the shoutout, or after all three
	/// stages, do nothing here.
	/// </summary>
	void ClickedOverlay()
	{
		if (overlayDrawCompletedTimer == float.NegativeInfinity) {
			// Once the shoutout is over, the fade-in timer jumps to PositiveInfinity, so every
			// timed line and the coin count appear at their final state.
			if (overlayFadeInTimer > overlayDelay) {
				overlayDrawCompletedTimer = 0;
				overlayFadeInTimer = float.PositiveInfinity;
				Game.GetInstance().PlayButtonRelease();
			}
		} else if (IsAddingMoney()) {
			moneyAdditionTimer = float.PositiveInfinity;
			Game.GetInstance().PlayButtonRelease();
		} else if (achievements.DisplayingItems()) {
			achievements.DisplayNext();
			Game.GetInstance().PlayButtonRelease();
		}
	}
	
	/// <summary>
	/// Without enough coins, it opens the shop asking for the undo price. Otherwise it pays and
	/// undoes.
	/// </summary>
	void ClickedRetry()
	{
		Game game = Game.GetInstance();
		
		int undoPrice = game.GetUndoPrice();
		int money = Persistent.GetMoney();
		ServerLog.LogClickedOverlay(undoPrice, money);
		if (undoPrice > money) {
			shop.ShowAndRequestCoins(undoPrice);
		} else {
			game.SpendMoney(undoPrice);
			UndoEncounter();
		}
	}

	/// <summary>
	/// Reachable only from outcome overlays, each of which advanced curSnakeState, so stepping back
	/// clears that outcome's icon. The serum vial is hidden again and the overlay fades out.
	/// </summary>
	void UndoEncounter()
	{
		Game game = Game.GetInstance();
		game.UndoEncounter();
		
		// Requires curSnakeState to be above 0.
		curSnakeState --;
		snakeIconState[curSnakeState] = 0;
		
		serumFadeTimer = float.PositiveInfinity;
		
		ContinueOverlay();
	}
	
	/// <summary>
	/// Commits the outcome before the fade-out. After a bite, the extra serum vial starts its 1 s
	/// grow-and-fade.
	/// </summary>
	void ClickedContinue()
	{
		Game game = Game.GetInstance();
		game.TryCommitOutcome();
		
		if (curOverlay == OverlayType.OutcomeBitten) {
			StartSerumFade(0);
		}
		
		ContinueOverlay();
	}
	
	void ClickedShop()
	{
		shop.Show();
	}
	
	/// <summary>
	/// Setting the timer to 0 opens the dialog. The screen then counts as modal, and the back,
	/// quest and shop buttons are disabled.
	/// </summary>
	void ClickedBack()
	{
		exitDialogFadeInTimer = 0;
	}
	
	void SkipExitDialog()
	{
		RemoveExitDialog();
	}
	
	void ClickedExit()
	{
		RemoveExitDialog();
		FadeToMainMenu();
	}
	
	void ClickedRestart()
	{
		RemoveExitDialog();
		FadeToSameLevel();
	}
	
	void RemoveExitDialog()
	{
		exitDialogFadeInTimer = float.NegativeInfinity;
	}
	
	/// <summary>
	/// Drawn only once the timer is above 0, fading in over 0.25 s.
	/// </summary>
	void DrawLeaveGameDialog()
	{
		if (exitDialogFadeInTimer > 0) {
			float alpha = GetExitDialogAlpha();
		
			Color tempColor = GUI.color;
			GUI.color = new Color(1,1,1,alpha);
			
			GUI.DrawTexture(exitDialogRect, backConfirmTex);
			DrawButton(exitBtn, exit_pressed, exit_normal);
			DrawButton(restartBtn, restart_pressed, restart_normal);
			DrawButton(stayBtn, stay_pressed, stay_normal);
			
			float bordScale = Rez.BorderedScale();
			float cx = exitDialogRect.x + exitDialogRect.width/2;
			float cy = exitDialogRect.y + exitDialogRect.height/2 - 12 * bordScale; // Pos within rounded box ignoring shadow
			string ct1 = "Leave this continent?";
			text.DrawTextLineMedium(alpha, cx, cy, 0.2f * bordScale, ct1, 0.5f, 1.0f);
			
			GUI.color = tempColor;
		}
	}
	
	/// <summary>
	/// Each fade sets its target after starting. Update loads the target once sceneFadeOutTimer
	/// passes sceneFadeOutDuration.
	/// </summary>
	public void FadeToSameLevel()
	{
		StartFadeoutLevel();
		fadeToScene = TargetScene.Same;
	}
	
	public void FadeToNextLevel()
	{
		StartFadeoutLevel();
		fadeToScene = TargetScene.Next;
	}
	
	public void FadeToMainMenu()
	{
		StartFadeoutLevel();
		fadeToScene = TargetScene.Menu;
	}
	
	/// <summary>
	/// Example: 0.125 s after opening gives 0.5.
	/// </summary>
	public float GetExitDialogAlpha()
	{
		return Mathf.Clamp01(exitDialogFadeInTimer / 0.25f);
	}
	
	/// <summary>
	/// Also locks the camera's finger position and pauses its fingerprint animation during the
	/// fade.
	/// </summary>
	public void StartFadeoutLevel()
	{
		sceneFadeOutTimer = 0;
		camControl.pauseFingerPrintAnimation = true;
		camControl.lockFingerPos = true;
	}
}
