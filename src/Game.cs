/*
 * Keeps one persistent game controller that tracks a play session, scores it and routes scene
 * changes, leaderboards, achievements and store setup. Awake keeps the first instance alive across
 * scene loads and destroys later copies, then starts social authentication, price fetching and
 * Monii authorization, whose callbacks chain further requests. During play, SnakeEscaped,
 * SnakeBitten or SnakeWon update the counters at once and record a pending outcome; UndoEncounter
 * then reverses it, or TryCommitOutcome turns it into points and a committed combo. currentSceneId
 * is the state most methods read: negative values mark menus, and 0..4 index continents, which
 * GetLevelId maps to level ids. Scores, money, prices and highscores are stored through
 * Persistent, and improved highscores also go to Social leaderboards.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Ionic.Zlib;
using UnityEngine.SocialPlatforms;

public class Game : MonoBehaviour
{
	/// <summary>
	/// Result of the most recent encounter, held until it is committed or undone; Unset means
	/// nothing is pending.
	/// </summary>
	enum Outcome {
		Escaped = 0,
		Bitten = 1,
		Caught = 2,
		Unset = 3
	}

	public static bool dynamicSnakes = false;
	public static String versionName = "1.07";
	public static bool proVersion = true;
	
	/// <summary>
	/// Level ids index every per-level table below, such as the leaderboard names and the max-score
	/// cache: 0 is the World Tour, which plays all continents in a row, and 1..5 are single
	/// continents.
	/// </summary>
	public static int levelIdNone = -1;
	public static int levelIdMultilane = 0;
	public static int levelIdNorthAmerica = 1;
	public static int levelIdSouthAmerica = 2;
	public static int levelIdAfrica = 3;
	public static int levelIdAsia = 4;
	public static int levelIdAustralia = 5;

	/// <summary>
	/// Highest 0-based continent index: the last value of currentSceneId in the World Tour and the
	/// last line read from the price list.
	/// </summary>
	public static int maxContinentId = 4;
	public static int[] ContinentLevelIds = new int[] {
		levelIdNorthAmerica,
		levelIdSouthAmerica,
		levelIdAfrica,
		levelIdAsia,
		levelIdAustralia
	};
	public static int[] AllLevelIds = new int[] {
		levelIdMultilane,
		levelIdNorthAmerica,
		levelIdSouthAmerica,
		levelIdAfrica,
		levelIdAsia,
		levelIdAustralia
	};
	/// <summary>
	/// These name tables are indexed by level id, so their order must follow AllLevelIds.
	/// </summary>
	static private String[] levelLeaderboardNames = new String[] {
		"WorldTour", "NorthAmerica", "SouthAmerica", "Africa", "Asia", "Australia"
	};
	static private String[] levelAchievemntNames = new String[] {
		"WorldTour", "NorthAmerica", "SouthAmerica", "Africa", "Asia", "Australia"
	};
	static public String[] levelPresentationNames = new String[] {
		"World Tour", "North America", "South America", "Africa", "Asia", "Australia"
	};
	
	/// <summary>
	/// Lazily filled cache of GetLevelMaxScore results, indexed by level id.
	/// </summary>
	static int[] levelMaxScores = null;

	/// <summary>
	/// Negative markers for currentSceneId while in menus; continent scenes use 0..4.
	/// </summary>
	static int levelIdMainMenu = -2;
	static int levelIdLevelSelect = -1;
	/// <summary>
	/// Index 0 is the any-creature slot and index t+1 holds creature type t, the offset used by
	/// GetSnakeTypeName and by the per-creature quotas in CreateAchievements.
	/// </summary>
	private static string[] creatureNames = new string[] {
		"Any creature", "Western Rattlesnake", "Eastern Rattlesnake", "Jararacussu",
		"Tommygoff", "Green Mamba", "Black Mamba", "King Cobra", "Naja Naja Cobra",
		"Taipan", "Tiger Snake", "Black Widow", "Widow Spider", "Tredecimguttas", "Elegans", "Red Back"};
	/// <summary>
	/// Counts the any-creature slot too, so it is 16.
	/// </summary>
	public static int NumSnakeTypes = creatureNames.Length;
	
	public AudioSource buttonPress;
	public AudioSource buttonRelease;
	public AudioSource purchaseSounds;

	/// <summary>
	/// Sizes the friend-score arrays and ends the leaderboard loading chain; it equals the number
	/// of level ids.
	/// </summary>
	public static int NUM_LEVEL_ID = 6;



	public static MenuBackLoop CurrentMenuLoop;

	public AchievementDisplay achievmentDisplay;
	
	/// <summary>
	/// The single surviving controller, set in Awake.
	/// </summary>
	private static Game instance;

	public int currentSceneId = levelIdMainMenu;
	
	public bool multilaneMode;
	/// <summary>
	/// World Tour limits; single-continent play uses the PlayerControl limits instead (see HasLost
	/// and GetSerumLeft).
	/// </summary>
	public int multilaneLossesLimit = 100;
	public int multilaneChickensLimit = 100;
	public int multilaneBitesLimit = 3;
	
	/// <summary>
	/// Choose when World Tour scores are sent to the highscore: on every award, on each lost
	/// continent, or on each won continent before the last.
	/// </summary>
	bool multilaneSubmitScorePerAward = false;
	bool multilaneSubmitScorePerLevelLoss = true;
	bool multilaneSubmitScorePerLevelWin = false;
	
	/// <summary>
	/// Session counters, reset by InitGame. losses counts bites plus escapes. encounters and
	/// continentScore are also reset per continent in GoToNextLevel; the others last the whole
	/// World Tour.
	/// </summary>
	int encounters = 0;
	int gameScore = 0;
	int continentScore = 0;
	int wins = 0;
	int chickens = 0;
	int bites = 0;
	int losses = 0;

	/// <summary>
	/// temporaryCombo is the catch streak including the pending outcome; TryCommitOutcome copies it
	/// into committedCombo.
	/// </summary>
	int committedCombo = 0;
	int temporaryCombo = 0;
	
	Outcome lastOutcome = Outcome.Unset;

	Creature lastCreature = null;
	
	public InAppPurchases purchasesPrefab;
	string nextScene = null;

	/// <summary>
	/// Starts true and is cleared only when the friend list load finishes, so TryUpdateLeaderboards
	/// does nothing until a first load chain has run. If social features are disabled, that chain
	/// never starts.
	/// </summary>
	bool loadingLeaderboards = true;

	/// <summary>
	/// Best friend score and name per level id, filled by UpdateFriend; tmpFriendScore holds the
	/// chosen IScore per level until the friend profiles are loaded.
	/// </summary>
	public int[] friendScoreValues = new int[NUM_LEVEL_ID];
	public string[] friendScoreNames = new string[NUM_LEVEL_ID];
	private IScore[] tmpFriendScore = new IScore[NUM_LEVEL_ID];

	/// <summary>
	/// Turned off when authentication fails or the active social platform is Local; score and
	/// achievement reports are then skipped.
	/// </summary>
	bool isSocialEnabled = true;
	public TextRenderer text;


	public MoniiFacade monii;
	// Prices script folder on the server, ending in "/".
	public string pricesServerAddress = "http://ksserver.example/app/ks.public/";
	/// <summary>
	/// Guards TryFetchUpdatedPrices against overlapping runs.
	/// </summary>
	private bool fetchingContinentPrices = false;
	/// <summary>
	/// Result of the latest ReportToHighscore call.
	/// </summary>
	private bool highscoreImproved = false;
	
	/// <summary>
	/// type is a creature type id, offset by one into creatureNames, so -1 gives the any-creature
	/// entry.
	/// </summary>
	public static string GetSnakeTypeName(int type) {
		return creatureNames[type + 1];
	}


	public void PlayButtonPress() {
		
		if (buttonPress != null) {
			buttonPress.Play();
		}
	}
	
	public void PlayButtonRelease() {
		if (buttonRelease != null) {
			buttonRelease.Play();
		}
	}
	
	public Achievement[] achievements;

	/// <summary>
	/// Fills the cache for every level id on first use, then indexes it; ids outside 0..5 throw.
	/// </summary>
	public static int GetLevelMaxScore(int levelId) {
		if (levelMaxScores == null) {
			levelMaxScores = new int[AllLevelIds.Length];
			foreach (int continentId in AllLevelIds) {
				levelMaxScores[continentId] = ComputeLevelMaxScore(continentId);
			}
		}
		return levelMaxScores[levelId];
	}

	/// <summary>
	/// A continent's maximum is its snake score plus the bonus for a streak covering all its
	/// encounters. The World Tour maximum is the sum of the five continent maxima.
	/// </summary>
	static int ComputeLevelMaxScore(int levelId) {
		if (levelId == levelIdMultilane) {
			int result = 0;
			//Continent compotinents
			foreach (int continentLevelId in ContinentLevelIds) {
				result += ComputeLevelMaxScore(continentLevelId);
			}
			return result;
		}
		int snakeScore = ComputeSnakeScore(levelId);
		int comboBonus = ComputeMaxComboBonus(levelId);
		return snakeScore + comboBonus;
	}

	/// <summary>
	/// Assumes every encounter is caught, at base score times a factor of 2; for example, an
	/// encounter limit of 10 in Africa gives 10 * 400 * 2 = 8000.
	/// </summary>
	static int ComputeSnakeScore(int levelId) {
		float snakeDifficultyFactor = 2.0f;
		int snakeEncounterCount = PlayerControl.EncountersLimit;
		int baseSnakeScore = ContinentBaseSnakeScore(levelId);
		return Mathf.RoundToInt(snakeEncounterCount * baseSnakeScore * snakeDifficultyFactor);
	}

	/// <summary>
	/// Adds the bonus for every streak length from 1 up to the encounter count. GetComboBonus pays
	/// only at multiples of the encounter limit, so a continent yields one base bonus. The World
	/// Tour count of five continents yields 250 * (1+2+3+4+5) = 3750.
	/// </summary>
	static int ComputeMaxComboBonus(int levelId) {
		bool isMultilane = levelId == levelIdMultilane;
		int encountersLimit = PlayerControl.EncountersLimit;
		int TravelCount = encountersLimit * (isMultilane ? ContinentLevelIds.Length : 1);
		int result = 0;
		for (int i = 1; i <= TravelCount; ++i) {
			result += GetComboBonus(i, levelId);
		}
		return result;
	}

	/// <summary>
	/// Takes a 1-based continent id (1..5); 0, the World Tour id, would be out of range.
	/// </summary>
	static int ContinentBaseSnakeScore(int continentId) {
		int[] baseSnakeScores = new int[] { 
			100, //NorthAmerica
			200, //SouthAmerica
			400, //Africa
			800, //Asia
			1600, //Australia
		};
		return baseSnakeScores[continentId - 1];
	}


	public void InitMainMenu() {
		currentSceneId = levelIdMainMenu;
	}
	public void InitLevelSelect() {
		currentSceneId = levelIdLevelSelect;
	}
	public bool IsLevelSelection() {
		return currentSceneId == levelIdLevelSelect;
	}
	public void InitMultilane() {
		// Scene id 0 is the first continent of the tour.
		multilaneMode = true;
		currentSceneId = 0;
		InitGame();
	}
	/// <summary>
	/// continentId is 0-based here; GetLevelId maps it to level id continentId+1.
	/// </summary>
	public void InitSinglelane(int continentId) {
		multilaneMode = false;
		currentSceneId = continentId;
		InitGame();
	}
	
	/// <summary>
	/// temporaryCombo is not touched here; it is rebuilt from committedCombo at the next catch or
	/// zeroed at the next loss.
	/// </summary>
	private void InitGame() {
		//Init values
		gameScore = 0;
		continentScore = 0;
		encounters = 0;
		bites = 0;
		wins = 0;
		losses = 0;
		chickens = 0;
		committedCombo = 0;
	}
	
	

	
	/// <summary>
	/// Takes a 0-based scene id, so 0 maps to LoadingScene1.
	/// </summary>
	public static string GetLoadingLevelName(int levelId) {
		return "LoadingScene" + (levelId+1).ToString();
	}
	
	public static string GetLevelSelectName() {
		return "LevelSelect";
	}
	public static string GetCreditsName() {
		return "ScrollingCredits";
	}
	
	public static string GetMainMenuName() {
		return "MainMenu";
	}
	
	public static string GetIntroName() {
		return "Intro";
	}
	
	public static string GetStoryName() {
		return "Story";
	}
	
	public static string GetStatsName() {
		return "Stats";
	}
	
	/// <summary>
	/// Routes by where the intro was started from: menus return there, and a continent id goes to
	/// that continent's loading scene.
	/// </summary>
	public void IntroSkipped() {
		if (currentSceneId == levelIdLevelSelect) {
			GoToLevelSelect(false);
		}
		else if (currentSceneId == levelIdMainMenu) {
			GoToMainMenu(false);
		}
		else {
			GoToContinent();
		}
	}
	
	/// <summary>
	/// From the main menu the story leads on into the intro; from anywhere else it ends at level
	/// select.
	/// </summary>
	public void StorySkipped() {
		if (currentSceneId == levelIdLevelSelect) {
			GoToLevelSelect(false);
		}
		else if (currentSceneId == levelIdMainMenu) {
			GoToIntro();	
		}
		else {
			GoToLevelSelect(false);
		}
	}
	
	/// <summary>
	/// The World Tour restarts from its first continent: if already there, the current scene
	/// reloads; otherwise the first continent is loaded. reloadLevel is read before InitMultilane
	/// because that call resets currentSceneId to 0.
	/// </summary>
	public void RestartLevel() {
		if (multilaneMode) {
			bool reloadLevel = (currentSceneId == 0);
			InitMultilane();
			
			if (reloadLevel) {
				ReloadScene();
			}
			else {
				GoToContinent();
			}
		}
		else {
			// Re-initialising with the same id keeps the continent and clears the counters.
			InitSinglelane(currentSceneId);
			ReloadScene();
		}
	}
	
	private void ReloadScene() {
		Application.LoadLevel(Application.loadedLevel);
	}

	
	public void GoToIntro() {
		GoToScene(GetIntroName(), false);
	}

	
	/// <summary>
	/// Stops the menu music loop, if one is set, before leaving for the loading scene of
	/// currentSceneId.
	/// </summary>
	public void GoToContinent() {
		if (CurrentMenuLoop != null) {
			CurrentMenuLoop.StopLoop();
		}
		String loadScene = GetLoadingLevelName(currentSceneId);
		Application.LoadLevel(loadScene);
	}
	
	/// <summary>
	/// In the World Tour, bites, losses and chickens carry over, so the tour limits apply across
	/// continents; only the continent score and encounter count restart.
	/// </summary>
	public void GoToNextLevel() {
		if (multilaneMode) {
			if (IsLastContinent()) {
				GoToLevelSelect(true);
			}
			else {
				continentScore = 0;
				currentSceneId = (currentSceneId+1);
				encounters = 0;
				GoToContinent();
			}
		}
		else {
			GoToLevelSelect(true);
		}
	}

	public void GoToMainMenu(bool clean) {
		InitMainMenu();
		GoToScene(GetMainMenuName(), clean);
	}
	
	public void GoToLevelSelect(bool clean) {
		InitLevelSelect();
		GoToScene(GetLevelSelectName(), clean);
	}
	
	/// <summary>
	/// A clean load goes through BlackScene first and keeps the target in nextScene for a later
	/// LoadPreparedScene call; otherwise the target loads directly.
	/// </summary>
	private void GoToScene(String levelName, bool clean) {
		if (clean) {
			PrepareScene(levelName);
			Application.LoadLevel("BlackScene");
		}
		else {
			Application.LoadLevel(levelName);
		}
	}
	
	public void PrepareScene(String levelName) {
		nextScene = levelName;
	}
	
	/// <summary>
	/// Hands the stashed target to Cfg.LoadLevelClean; PrepareScene must have run first or
	/// nextScene is null.
	/// </summary>
	public void LoadPreparedScene() {
		Cfg.LoadLevelClean(nextScene);
	}
	
	
	/// <summary>
	/// Doses left after the current bite count: with a limit of 3, 0 bites leave 2 and 2 bites
	/// leave 0. At 3 bites the result is -1, and HasLost already reports a loss.
	/// </summary>
	public int GetSerumLeft(PlayerControl player) {
		if (multilaneMode) {
			return multilaneBitesLimit - bites - 1;
		}
		else {
			return PlayerControl.BitesLimit - bites - 1;
		}
	}
	
	
	
	/// <summary>
	/// Compares encounters since the last per-continent reset with the per-continent PlayerControl
	/// limit, in both modes.
	/// </summary>
	public bool IsLevelComplete(PlayerControl player) {
		return encounters >= PlayerControl.EncountersLimit;
	}
	
	/// <summary>
	/// Reaching any one limit ends the run; the World Tour uses this controller's limits, and
	/// single continents use those of PlayerControl.
	/// </summary>
	public bool HasLost(PlayerControl player) {
		if (multilaneMode) {
			if (losses >= multilaneLossesLimit) {
				return true;
			}

			if (bites >= multilaneBitesLimit) {
				return true;
			}

			if (chickens >= multilaneChickensLimit) {
				return true;
			}
		}
		else {
			if (losses >= PlayerControl.LossesLimit) {
				return true;
			}

			if (bites >= PlayerControl.BitesLimit) {
				return true;
			}		

			if (chickens >= PlayerControl.ChickensLimit) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// The scene name is appended to the gameObject name so log lines tell instances apart.
	/// Achievements are built before Authenticate, because its callback runs UpdateAchievements
	/// over them.
	/// </summary>
	void Awake() {
		String loadedLevelName = Application.loadedLevelName;
		gameObject.name = gameObject.name + " " + loadedLevelName;
		if (Game.instance == null) {
			Game.instance = this;
			Debug.Log("Assigning GameController instance: " + gameObject.name);
			DontDestroyOnLoad(gameObject);
			achievements = CreateAchievements().ToArray();
			Social.localUser.Authenticate(ProcessAuthentication);
			Instantiate(purchasesPrefab);
			
			AsyncTryFetchContinentPrices();
			
			if (monii != null) {
				monii.Initialize("svr.example/app/store.public/", "ks");
				monii.Authorize("MONII_USER", "MONII_PASSWORD", ProcessMoniiAuthorize);
			}
		}
		else {
			// Each later scene may bring its own copy; only the first survives.
			Debug.Log("Destroying redundant GameController: " + gameObject.name);
			Destroy(gameObject);
		}
	}

	public void AsyncTryFetchContinentPrices() {
		StartCoroutine(TryFetchUpdatedPrices());
	}



	/// <summary>
	/// Runs as a coroutine and yields until the download ends. The body must split on '\n' into
	/// exactly maxContinentId+1 = 5 entries, one integer price per continent index 0..4. Each line
	/// that parses updates its stored price; any other line is logged and keeps the stored value.
	/// </summary>
	private IEnumerator TryFetchUpdatedPrices() {
		if (fetchingContinentPrices) {
			Debug.Log("Already fetching continent prices...");
		}
		else {
			fetchingContinentPrices = true;
			string url = (proVersion) ? pricesServerAddress + "FetchContinentPricesPro.php" : pricesServerAddress + "FetchContinentPrices.php";
			WWW www = new WWW(url);
			
			yield return www;
			
			if (www.error != null)
			{
				string msg = "Fetch updated prices from " + url + " failed with error: " + www.error;
				Debug.LogWarning(msg);
			}
			else
			{
				string[] lines = www.text.Split('\n');
				// Split gives one more entry than the number of newlines, so a trailing newline
				// makes a sixth, empty entry and the whole body is rejected.
				if (lines.Length - 1 == maxContinentId)
				{
					for (int continentId = 0; continentId <= maxContinentId; ++continentId)
					{
						int newPrice;
						if (int.TryParse(lines[continentId], out newPrice))
						{
							Persistent.SetContinentPrice(continentId, newPrice);
						}
						else
						{
							Debug.LogWarning("Failed to parse price of continent with id " + continentId + " from: " + lines[continentId]);			
						}
					}
				}
				else
				{
					Debug.LogWarning("Failed to parse continent prices. Incorrect number of lines!");
				}
			}
			// Cleared on both the error and success paths, so a later call can fetch again.
			fetchingContinentPrices = false;
		}
	}
	
	/// <summary>
	/// First link of the Monii chain started in Awake: a successful authorization requests the
	/// product catalogue, whose callback then starts a purchase.
	/// </summary>
	void ProcessMoniiAuthorize(Monii.ErrorType err) {
		if (err == Monii.ErrorType.OK) {
			Debug.Log("Monii authorization succeeded!");
			Debug.Log("Token received.");
			
			monii.CatalogueProducts(ProcessCatalogueProducts);
		} else {
			Debug.LogError("Monii authorization failed with error: " + err);
		}
	}
	
	/// <summary>
	/// Runs only after a successful authorization; a failure here stops the chain with an error
	/// log.
	/// </summary>
	void ProcessCatalogueProducts(Monii.ErrorType err) {
		if (err == Monii.ErrorType.OK) {
			Debug.Log("Monii product cataloging succeeded!");
			Debug.Log("Products: " + monii.products);
			
			monii.PurchaseProduct("gj8dckk3d", ProcessPurchase);
		} else {
			Debug.LogError("Monii product cataloging failed with error: " + err);
		}
	}
	
	/// <summary>
	/// Last link of the chain; it only logs the result.
	/// </summary>
	void ProcessPurchase(Monii.ErrorType err) {
		if (err == Monii.ErrorType.OK) {
			Debug.Log("Monii purchase succeeded!");
		} else {
			Debug.LogError("Monii purchase failed with error: " + err);
		}
	}
	
		
	
	
	
	/// <summary>
	/// Restarts the friend-score chain from level 0; the flag keeps two chains from running at
	/// once.
	/// </summary>
	public void TryUpdateLeaderboards() {
		if (loadingLeaderboards == true) {
			return;
		}

		loadingLeaderboards = true;
		this.TryLoadFriendScore(0);
	}

	
	/// <summary>
	/// On a non-Local platform, success starts the friend-score chain. Achievement ratios are
	/// refreshed in both branches, but TryReportProgress sends nothing once isSocialEnabled is
	/// false.
	/// </summary>
	void ProcessAuthentication (bool success) {
		if (success) {
			Debug.Log("Authenticated");
			Debug.Log ("Social active: " + Social.Active);

			if (Social.Active is Local) {
				Debug.Log ("Social is local, disabling Social");
				isSocialEnabled = false;
			} else {
				this.TryLoadFriendScore(0);
			}
			
			UpdateAchievements();
		}
		else {
			Debug.LogWarning("Failed to authenticate");
			isSocialEnabled = false;
			UpdateAchievements();
		}
	}



	/// <summary>
	/// Loads leaderboards one level id at a time: the LoadScores callback, or ProcessFriendScores
	/// after it, calls this again with levelId+1, so requests never overlap. Once all NUM_LEVEL_ID
	/// levels are done, the friend list is loaded.
	/// </summary>
	private void TryLoadFriendScore(int levelId) {
		Debug.Log("Requesting loading friends scores for levelId " + levelId);
		if (levelId >= NUM_LEVEL_ID) {
			Debug.Log("Loaded all friends scores loading names.");
			RequestUpdateFriends();
			return;
		}
		
		ILeaderboard lb = Social.CreateLeaderboard();
		
		lb.timeScope = TimeScope.AllTime;
		lb.userScope = UserScope.FriendsOnly;
		
		// Ids are the level name prefixed by grp., the same ids ReportToHighscore reports to.
		lb.id = "grp." + levelLeaderboardNames[levelId];
		
		lb.LoadScores((success) => {
			if (success == false) {
				Debug.LogWarning("Failed to load leaderboard " + lb.id);
				TryLoadFriendScore(levelId+1);
			}
			else {
				
				Debug.Log("Loaded leaderboard " + lb.id);
				ProcessFriendScores(levelId, lb.scores);
			}
		});
	}
	
	
	/// <summary>
	/// Picks the highest score that is not the local user's. score starts at -1, so a zero score
	/// still counts, and on ties the first one stays. An empty result leaves this level's slot as
	/// it was and moves on.
	/// </summary>
	private void ProcessFriendScores(int levelId, IScore[] scores) {
		
		if (scores == null || scores.Length == 0) {
			Debug.LogWarning("No scores loaded for leaderboard " + levelLeaderboardNames[levelId]);
			TryLoadFriendScore(levelId+1);
			return;
		}

		Debug.Log("Loaded " + scores.Length + " scores.");
		IScore selectedFriendScore = null;
		int score = -1;
		foreach (IScore friendScore in scores) {
			if (Social.localUser.id == friendScore.userID) {
				continue;
			}
			if (friendScore.value > score) {
				score = (int)friendScore.value;
				selectedFriendScore = friendScore;
			}
		}
		tmpFriendScore[levelId] = selectedFriendScore;
		TryLoadFriendScore(levelId+1);
	}
	
	/// <summary>
	/// The flag is cleared whether or not the friends load, which lets TryUpdateLeaderboards run
	/// again.
	/// </summary>
	private void RequestUpdateFriends() {
		Social.localUser.LoadFriends(success => {
			if (success) {
				int nFriends = Social.localUser.friends.Length;
				Debug.Log("Loaded " + nFriends + " friends!");
				UpdateFriends();
				
				loadingLeaderboards = false;
			} else {
				Debug.LogWarning("Failed to load friends");
				loadingLeaderboards = false;
			}
		});
	}
	private void UpdateFriends() {
		for (int i = 0; i < NUM_LEVEL_ID; ++i) {
			UpdateFriend(i);
		}
	}

	/// <summary>
	/// Copies the name and value only if the best score belongs to a loaded friend profile;
	/// otherwise the previous entries stay.
	/// </summary>
	private void UpdateFriend(int index) {
		IScore friendScore = tmpFriendScore[index];
		if (friendScore == null) {
			return;
		}
		foreach (IUserProfile profile in Social.localUser.friends) {
			Debug.Log("Inspecting friend " + profile + ""); 
			if (profile.id == friendScore.userID) {
				Debug.Log("Found friend " + profile.userName + " with id " + friendScore.userID);
				friendScoreNames[index] = profile.userName;
				friendScoreValues[index] = (int)friendScore.value;
				return;
			}
		}
	}

	/// <summary>
	/// Indexed by 0-based continent (GetContinentId()-1). Mathf.RoundToInt rounds halves to the
	/// even integer, so the table is 9, 16, 26, 40, 68.
	/// </summary>
	public int SnakeMaxMoneyAward() {
		int[] snakeMoneyAwards = new int[] {
			Mathf.RoundToInt(9.0f),
			Mathf.RoundToInt(16.5f),
			Mathf.RoundToInt(25.5f),
			Mathf.RoundToInt(40.5f),
			Mathf.RoundToInt(67.5f),
		};
		return snakeMoneyAwards[GetContinentId()-1];
	}
	
	
	/// <summary>
	/// Builds the fixed achievement list in groups. Each encounters array has NumSnakeTypes slots,
	/// where slot 0 is any creature and slot t+1 is creature type t; only the target slot gets a
	/// quota. Within each group the parallel arrays are indexed together and must keep equal
	/// lengths. The collection achievements get an icon base name as their fourth argument.
	/// </summary>
	private List<Achievement> CreateAchievements() {
		List<Achievement> achievements = new List<Achievement>();
		
		//The collector
		string[] collectorIconBaseNames = new string[] {
			"caught10",
			"caught20",
			"caught50",
			"caught100",
			"caught500",
			"caught1000",
		};
		int[] collectorCoinAwards = new int[] {
			5, 10, 20, 40, 60, 100
		};
		int[] collectionEncounterCounts = new int[] {
			     10, 20, 50, 100, 500, 1000
		};
		// Quota on the any-creature slot, e.g. TheCollector10 needs 10 catches of any kind.
		for (int i = 0; i < collectionEncounterCounts.Length; ++i) {
			int encounterCount = collectionEncounterCounts[i];
			string codeName = "TheCollector" + encounterCount;
			int[] encounters = new int[Game.NumSnakeTypes];
			encounters[0] = encounterCount;
			int coinAward = collectorCoinAwards[i];
			string description = "Caught " + encounterCount + " snakes";
			string longDescription = collectorIconBaseNames[i];
			achievements.Add(new SnakeCollectionAchievement(codeName, encounters, description, longDescription, coinAward));
		}
		
		//The <SnakeType> Collector: western rattlesnakes quest achievements
		string[] snakespertypeIconBaseNames = {
			null, //Any
			"10WesternRattlesnakes",
			"10EasternRattlesnakes",
			"10Jararacussus",
			"10Tommygoffs",
			"10GreenMambas",
			"10BlackMambas",
			"10KingCobras",
			"10NajaNajaCobras",
			"10Taipans",
			"10Tigersnakes",
		};
		string[] snakespertypeIconRegionsBaseNames = {
			null, //Any
			"10snakesNA",
			"10snakesNA",
			"10snakesSA",
			"10snakesSA",
			"10snakesAF",
			"10snakesAF",
			"10snakesAS",
			"10snakesAS",
			"10snakesAU",
			"10snakesAU",
		};
		int[] snakespertypeQuotas = {
			-1,
			10, 10, 15, 15, 20, 20, 25, 25, 30, 30
		};
		int[] snakespertypeCoinAwards = {
			-1,
			10, 10, 12, 12, 14, 14, 16, 16, 18, 18
		};
		// Starts at 1 to skip the any-creature slot and covers slots 1..10; for example, i = 1
		// needs 10 of creatureNames[1].
		for (int i = 1; i < snakespertypeIconBaseNames.Length; ++i) {
			int quota = snakespertypeQuotas[i];
			string snakeName = creatureNames[i];
			string codeName = snakespertypeIconBaseNames[i];
			int coinAward = snakespertypeCoinAwards[i];
			
			int[] encounters = new int[Game.NumSnakeTypes];
			encounters[i] = quota;
			string description = "" + quota + " " + snakeName + "s";
			string longDescription = snakespertypeIconRegionsBaseNames[i];
			achievements.Add(new SnakeCollectionAchievement(codeName, encounters, description, longDescription, coinAward)); 
		}
		
		string[] continentSpotterIconBaseNames = new string[] {
			"10SpidersNorthAmerica",
			"10SpidersSouthAmerica",
			"10SpidersAfrica",
			"10SpidersAsia",
			"10SpidersAustralia",
		};
		int[] spotterEncounterCounts = {
			10, 10, 10, 10, 10
		};
		int[] spotterCreatureIds = {
			     10, 11, 12, 13, 14
		};
		int[] spotterCoinAwards = {
			10, 12, 14, 16, 18
		};
		string[] regionSnakeIconBaseNames = {
			"10snakesNA", "10snakesSA", "10snakesAF", "10snakesAS", "10snakesAU", 
		};
		for (int i = 0; i < continentSpotterIconBaseNames.Length; ++i) {
			int encounterCount = spotterEncounterCounts[i];
			// Adding 1 turns ids 10..14 into creatureNames slots 11..15, the last five names.
			int creatureId = spotterCreatureIds[i]+1;
			string creatureName = creatureNames[creatureId];
			string codeName = continentSpotterIconBaseNames[i];
			int coinAward = spotterCoinAwards[i];
			
			int[] encounters = new int[Game.NumSnakeTypes];
			encounters[creatureId] = encounterCount;
			
			string description = "" + encounterCount + " " + creatureName + "s";
			string longDescription = regionSnakeIconBaseNames[i];
			
			achievements.Add(new SnakeCollectionAchievement(codeName, encounters, description, longDescription, coinAward));
		}
		
		
		
		//Lightning reflexes; as the name suggests.
		string reactionAchievementIconName = "lightning";
		achievements.Add(
			new ReactionTimeAchievement(
				"LightningReflexes300ms", 0.3f, reactionAchievementIconName, 10
		));
		achievements.Add(
			new ReactionTimeAchievement(
				"LightningReflexes250ms", 0.25f, reactionAchievementIconName, 15
		));
		achievements.Add(
			new ReactionTimeAchievement(
				"LightningReflexes200ms", 0.2f, reactionAchievementIconName, 20 
		));
		achievements.Add(
			new ReactionTimeAchievement(
				"LightningReflexes150ms", 0.15f, reactionAchievementIconName, 25
		));
		achievements.Add(
			new ReactionTimeAchievement(
				"LightningReflexes100ms", 0.1f, reactionAchievementIconName, 30
		));



		//The Treasure hunters: Treasure quest achievemnets
		achievements.Add(
			new TreasuresSpecificAchievement(
				"TreasureBasicAfrica", TreasureQuests.IdBasicAfrica, "Found golden Mamba", "10snakesAF", 15)
		);
		achievements.Add(
			new TreasuresSpecificAchievement(
				"TreasureBasicAustralia", TreasureQuests.IdBasicAustralia, "Found golden Tigersnake", "10snakesAU", 25)
		);

		//Find treasures total.
		achievements.Add(
			new TreasuresTotalAchievement(
				"TreasureTotal10", 10, "Found 10 treasures in total", "caught10", 20)
		);
		
		string[] perfectAchievementIconNames = {
			"perfectWorld",
			"perfectNA",
			"perfectSA",
			"perfectAF",
			"perfectAS",
			"perfectAU"
		};
		int[] perfectCoinAwards = {
			100, 20, 20, 20, 20, 20
		};
		// Runs over AllLevelIds in order, so index 0 is the World Tour with a coin award of 100.
		for (int i = 0; i < AllLevelIds.Length; ++i) {
			string achievementCodeName = "Perfect" + levelAchievemntNames[i];
			int levelId = AllLevelIds[i];
			int levelCoinAward = perfectCoinAwards[i];
			string iconName = perfectAchievementIconNames[i];
			
			achievements.Add(
				new PerfectPlayAchievement(achievementCodeName, levelId, iconName, levelCoinAward)
			);
		}

		string completedPlayAchevementCodeName = "AroundTheWorldTour";
		int completedPlayAchevementLevelId = levelIdMultilane;
		string completedPlayAchevementIcon = "aroundTheWorld";
		int completedPlayAchevementCoinAward = 50;
		achievements.Add(
			new CompletedPlayAchievement(completedPlayAchevementCodeName, completedPlayAchevementLevelId, completedPlayAchevementIcon, completedPlayAchevementCoinAward)
		);
		
		string activePlayProgressCodeName = "auch";
		int[] activePlayProgressCoinAwards = new int[] {5, 10, 20};
		int[] activePlayProgressTarget = new int[] {8, 40, 80};
		// All three tiers share one code name and differ only in target encounter count and coin
		// award.
		for (int i = 0; i < activePlayProgressTarget.Length; ++i) {
			
			int coinAward = activePlayProgressCoinAwards[i];
			int target = activePlayProgressTarget[i];
			
			achievements.Add(
				new SnakeEncounterAchievement(target, activePlayProgressCodeName, coinAward)
			);
		}
		
		return achievements;
	}
	
	/// <summary>
	/// The same price for every level id 0..5, indexed by GetLevelId.
	/// </summary>
	public int GetUndoPrice() {
		int[] costs = new int[] {75, 75, 75, 75, 75, 75};
		return costs[GetLevelId()];
	}
	
	public int GetComboCount() {
		return temporaryCombo;
	}
	
	public int GetComboBonus(int comboCount) {
		return GetComboBonus(comboCount, GetLevelId());
	}

	/// <summary>
	/// Pays only when the streak is a whole multiple of the encounter limit, scaled by the number
	/// of multiples. With a limit of 10 in Africa, streak 10 gives 400, streak 20 gives 800 and
	/// streak 15 gives 0. A streak of 0 passes the modulo test but yields 0.
	/// </summary>
	static public int GetComboBonus(int comboCount, int levelId) {
		
		int encountersLimit = PlayerControl.EncountersLimit;
		int[] comboBonuses = new int[] {
						250, // World Tour
						100, // North America
						200, // South America
						400, // Africa
						800, // Asia
						1600, // Australia
		};
		if ((comboCount % encountersLimit) != 0) {
			return 0;
		}
		else {
			int baseCombo = comboBonuses[levelId];
			
			return (baseCombo * (comboCount / encountersLimit));
		}
	}

	/// <summary>
	/// Reverses the counters of the pending outcome; points and committedCombo stay as they are,
	/// since only TryCommitOutcome changes them.
	/// </summary>
	public void UndoEncounter() {
		if (lastOutcome == Outcome.Bitten) {
			bites--;
			losses--;
			encounters--;
		}
		else if (lastOutcome == Outcome.Escaped) {
			chickens--;
			losses--;
			encounters--;
		}
		else if (lastOutcome == Outcome.Caught) {
			wins--;
			encounters--;
		}
		else {
			Debug.LogError("Cannot commit outcome of type " + lastOutcome);
		}

		lastOutcome = Outcome.Unset;
		lastCreature = null;
	}

	/// <summary>
	/// Applies the pending outcome. A catch awards the creature's points plus the combo bonus for
	/// the streak including this catch. Every outcome then copies temporaryCombo into
	/// committedCombo, which makes it 0 after a loss.
	/// </summary>
	public void TryCommitOutcome() {
		if (lastOutcome == Outcome.Unset) {
			return;
		}
		if (lastOutcome == Outcome.Bitten) {
			committedCombo = temporaryCombo;
		}
		else if (lastOutcome == Outcome.Escaped) {
			committedCombo = temporaryCombo;
		}
		else if (lastOutcome == Outcome.Caught) {
			int points = Mathf.RoundToInt(lastCreature.ComputeFullPointAward());

			int comboCount = GetComboCount();
			int comboBonus = GetComboBonus(comboCount);

			AwardPoints(points + comboBonus);
			committedCombo = temporaryCombo;
		}
		else {
			Debug.LogError("Cannot commit outcome of type " + lastOutcome);
		}
		lastOutcome = Outcome.Unset;
		lastCreature = null;
	}
	
	/// <summary>
	/// Escapes and bites count as losses, break the streak and are reported to Persistent at once,
	/// before any commit or undo.
	/// </summary>
	public void SnakeEscaped(Creature snake) {
		lastCreature = snake;
		lastOutcome = Outcome.Escaped;
		
		chickens++;
		losses++;
		encounters++;

		temporaryCombo = 0;

		Persistent.ReportSnakeEncounter();
	}
	
	
	public void SnakeBitten(Creature snake) {
		lastCreature = snake;
		lastOutcome = Outcome.Bitten;
		
		bites++;
		losses++;
		encounters++;

		temporaryCombo = 0;

		Persistent.ReportSnakeBite();
		Persistent.ReportSnakeEncounter();
	}

	/// <summary>
	/// The streak grows from the committed value, so a catch after an undone catch does not count
	/// twice. The catch is reported under its own type and again under -1, the id GetSnakeTypeName
	/// maps to Any creature.
	/// </summary>
	public void SnakeWon(Creature snake) {
		lastCreature = snake;
		lastOutcome = Outcome.Caught;

		
		wins++;
		encounters++;

		temporaryCombo = committedCombo + 1;

		int typeId = snake.GetCreatureTypeId();
		if (typeId >= 0) {
			Persistent.ReportSnakeTypeCaught(typeId);
		}
		else {
			Debug.LogError("Incorrect creature typeid " + typeId);
		}

		Persistent.ReportSnakeTypeCaught(-1);

		Persistent.ReportReactionDelay(snake.GetReactionDelay());
		Persistent.ReportSnakeEncounter();
	}
	
	/// <summary>
	/// Compares the 0-based scene id with 4, the last continent of the tour.
	/// </summary>
	public bool IsLastContinent() {
		return currentSceneId == maxContinentId;
	}

	/// <summary>
	/// Pays a share of the continent's base award, in proportion to continentScore over 95% of the
	/// continent's full score. For example, with an encounter limit of 10 in single-lane Africa:
	/// snake score 8000, combo bonus 400, full score 8400, 95% is 7980. A continentScore of 3990
	/// gives floor(0.5 * 36) = 18, and scores above 7980 give more than 36.
	/// </summary>
	public int LevelCompletedMoneyAward() {
		int levelId = GetLevelId();

		int continentId = GetContinentId();
		int[] levelCompleteMoneyAwards = new int[] {
			Mathf.RoundToInt(13.5f), //Score 100
			Mathf.RoundToInt(24.0f), //Score 200
			Mathf.RoundToInt(36.0f), //Score 400
			Mathf.RoundToInt(57.0f), //Score 800
			Mathf.RoundToInt(96.0f), //Score 1600
		};
		int levelCompleteBaseAward = levelCompleteMoneyAwards[continentId-1];

		// In the World Tour the combo runs on across continents; a single level holds one run of
		// encounters.
		int encounterCount = (multilaneMode ? continentId : 1) * PlayerControl.EncountersLimit;
		int snakeScore = ComputeSnakeScore(continentId);
		int comboBonus = GetComboBonus(encounterCount, levelId);
		int fullSnakeScore = snakeScore + comboBonus;
		float percentCompleted = continentScore / (0.95f*fullSnakeScore);

		return Mathf.FloorToInt(percentCompleted * levelCompleteBaseAward);
	}
	
	/// <summary>
	/// Perfect play and completion are checked for a single continent, or for the last tour
	/// continent only. The perfect check uses losses and chickens since InitGame, so in the tour it
	/// spans all continents.
	/// </summary>
	public void EndLevelWin() {
		int continentId = currentSceneId;
		int levelId = GetLevelId();

		if (multilaneMode == false) {
			Debug.Log("Check perfect single lane");
			CheckPerfectPlay(levelId);
			Persistent.ReportCompletedPlay(levelId);
		}
		else if (continentId == maxContinentId) {
			Debug.Log("Check perfect multi lane");
			CheckPerfectPlay(levelIdMultilane);
			Persistent.ReportCompletedPlay(levelIdMultilane);
		}
		
		if (multilaneMode == false) {
			ReportScore(levelId);
		}
		else if (continentId == maxContinentId) {
			ReportScore(levelIdMultilane);
		}
		else if (multilaneSubmitScorePerLevelWin) {
			ReportScore(levelIdMultilane);
		}


	}
	/// <summary>
	/// Submits the accumulated tour score when a tour continent is lost, if
	/// multilaneSubmitScorePerLevelLoss is set.
	/// </summary>
	public void EndLevelLose() {
		
		if (multilaneMode && multilaneSubmitScorePerLevelLoss) {
			ReportScore(levelIdMultilane);
		}
	}
	
	/// <summary>
	/// 1-based continent id (1..5) in both modes.
	/// </summary>
	public int GetContinentId() {
		return currentSceneId+1;
	}
	/// <summary>
	/// 0 for the World Tour, 1..5 for a single continent.
	/// </summary>
	public int GetLevelId() {
		if (multilaneMode) {
			return levelIdMultilane;
		}
		else {
			return currentSceneId+1;
		}
	}
	
	public int GetCurrentLevelHighscore() {
		//continentId = 0 is whole world. 
		//Others are ensued id 1..nContinentsTotal
		int levelId = GetLevelId();
		return Persistent.GetHighscore(levelId);
	}
	
	/// <summary>
	/// gameScore accumulates across the tour, while continentScore restarts per continent; in
	/// single-continent play the two match.
	/// </summary>
	public void AwardPoints(int points) {
		gameScore += points;
		continentScore += points;
		if (this.multilaneMode && multilaneSubmitScorePerAward) {
			ReportScore(Game.levelIdMultilane);
		}
	}
	
	public void SpendMoney(int money) {
		if (purchaseSounds != null) {
			purchaseSounds.Play();
		}
		else {
			Debug.LogWarning("Missing audio source");
		}

		Persistent.SetMoney(Persistent.GetMoney() - money);
	}

	public void AwardMoney(int money) {
		Persistent.SetMoney(Persistent.GetMoney() + money);
	}

	public int GetAccumulatedScore() {
		return gameScore;
	}
	public int GetContinentScore() {
		return continentScore;
	}


	/// <summary>
	/// Perfect means no bites or escapes since InitGame; losses already includes bites.
	/// </summary>
	private void CheckPerfectPlay(int levelId) {
		if (losses != 0) {
			return;
		}
		if (chickens != 0) {
			return;
		}

		Persistent.ReportPerfectPlay(levelId);
	}

	
	/// <summary>
	/// Reports gameScore, the running total, under the given level id.
	/// </summary>
	void ReportScore(int levelId) {
		ReportToHighscore(gameScore, levelId);
	}
	
	public bool WasHighscoreImproved() {
		return highscoreImproved;
	}
	
	/// <summary>
	/// Only a score higher than the stored one is sent to the leaderboard (when social is on) and
	/// stored. highscoreImproved is overwritten on every call, so it reflects the latest report
	/// only.
	/// </summary>
	void ReportToHighscore(int score, int levelId) {
		int oldHighscore = Persistent.GetHighscore(levelId);
		
		highscoreImproved = (score > oldHighscore);
		
		if (highscoreImproved) {
			if (isSocialEnabled) {
				string leaderboard = "grp." + levelLeaderboardNames[levelId];
				Social.ReportScore(score, leaderboard, (success) => {
					if (success) {
						Debug.Log ("Reported score successfully");
					} else {
						Debug.LogError ("Failed to report score");
					}
				});
			}
			
			Persistent.ReportHighscore(score, levelId);
		}
	}
	
	
	/// <summary>
	/// Refreshes every achievement's cached ratio and reports only those that changed, comparing
	/// the floats exactly.
	/// </summary>
	public void UpdateAchievements() {
		
		foreach (Achievement achive in achievements) {
			
			float cached = achive.GetCachedRatio();
			float updated = achive.UpdateCachedRatio();

			if (cached == updated) {
				continue;
			}

			TryReportProgress(achive, updated);
			
		}
	}
	
	public void ShowAchievements() {
		Social.ShowAchievementsUI();
	}
	public void ShowHighscores() {
		Social.ShowLeaderboardUI();
	}
	
	/// <summary>
	/// Progress is sent as a percentage, so a ratio of 0.5 becomes 50.
	/// </summary>
	public void TryReportProgress(Achievement a, float ratio) {
		if (isSocialEnabled == false) {
			return;
		}
		
		Social.ReportProgress("grp." + a.internalName, 100.0f*ratio, (success) => {
			if (success) {
				Debug.Log ("Reported achievement successfully");
			} else {
				Debug.LogError ("Failed to report achievement");
			}
		});
	}
	/// <summary>
	/// Logs an error when no controller exists yet, but still returns null in that case.
	/// </summary>
	public static Game GetInstance() {
		if(Game.instance == null) {
			Debug.LogError("No GameController found!");
		}
		return Game.instance;
	}
	
	
	/// <summary>
	/// Input.anyKey is true while any key or mouse button is held.
	/// </summary>
	public bool IsTouched() {
		return Input.anyKey;
	}
	
	/// <summary>
	/// The mouse position's z is dropped in the conversion to Vector2.
	/// </summary>
	public Vector2 TouchPosition() {
		return Input.mousePosition;
	}
}
