/*
 * Stores game progress and settings in Unity PlayerPrefs through static get, set, report and reset
 * methods, where each group shares one key. Per-level keys index levelInternalNames with the level
 * id and append a suffix, so those ids must be valid indices into that array; other keys are fixed
 * strings or an id in brackets. Flags are stored as 0 or 1, counters are read, incremented and
 * written back, and best values are written only when they match or beat the stored one. Some
 * unlock checks derive their answer from other levels or from the pro version rather than from
 * their own key.
 */
using UnityEngine;

public class Persistent {

   // THESE MUST MATCH Game.LevelId!!!
   static string[] levelInternalNames = {"Multilane", "NorthAmerica", "SouthAmerica", "Africa", "Asia", "Australia"};
   
   public static bool HasShownIntro()
   {
      // A missing key reads as 0, so on a fresh install the intro counts as not shown.
      return PlayerPrefs.GetInt(introFlagPref, 0) == 1;
   }

   public static void SetShownIntro(bool shown)
   {
      PlayerPrefs.SetInt(introFlagPref, shown ? 1 : 0);
   }
   
   public static bool HasShownStory()
   {
      return PlayerPrefs.GetInt(storyFlagPref, 0) == 1;
   }

   public static void SetShownStory(bool shown)
   {
      PlayerPrefs.SetInt(storyFlagPref, shown ? 1 : 0);
   }
   
   public static void ResetMoney()
   {
      SetMoney(0);
   }

   public static int GetMoney()
   {
      return PlayerPrefs.GetInt(moneyPref, 0);
   }

   public static void SetMoney(int value)
   {
      PlayerPrefs.SetInt(moneyPref, value);
   }
   
   public static void ResetLevelUnlocks()
   {
      // Writes 0 rather than deleting, which IsLevelUnlocked reads the same as never unlocked.
      foreach (int id in Game.AllLevelIds) {
         PlayerPrefs.SetInt(GetUnlockedPref(id), 0);
      }
   }

   public static bool IsLevelUnlocked(int levelId)
   {
      // North America needs no stored flag, so it reports unlocked even after a reset.
      if (levelId == Game.levelIdNorthAmerica) {
         return true;
      }
      else if (levelId == Game.levelIdMultilane) {
         // Multilane has no flag of its own. It is unlocked only when every continent level
         // reports unlocked, checked recursively through this same method.
         foreach(int id in Game.ContinentLevelIds) {
            if(!IsLevelUnlocked(id)) {
               return false;
            }
         }
         return true;
      }
      return PlayerPrefs.GetInt(GetUnlockedPref(levelId), 0) == 1;
   }

   public static void UnlockLevel(int levelId)
   {
      PlayerPrefs.SetInt(GetUnlockedPref(levelId), 1);
   }

   static string GetUnlockedPref(int levelId)
   {
      // An id outside 0 to 5, the six names above, throws IndexOutOfRangeException; for example,
      // id 2 gives the key SouthAmericaUnlocked.
      return levelInternalNames[levelId] + "Unlocked";
   }

   public static void ResetHighscores()
   {
      foreach (int id in Game.AllLevelIds) {
         PlayerPrefs.SetInt(GetHighscorePref(id), 0);
      }
   }

   /// <summary>
   /// Stores only a score no lower than the stored high score, so the best is kept.
   /// </summary>
   public static void ReportHighscore(int score, int levelId)
   {
      string prefName = GetHighscorePref(levelId);
      // An equal score is still written. A level with no stored score reads 0, so any non-negative
      // first score is kept.
      if(score < GetHighscore(levelId)) {
         return;
      }
      PlayerPrefs.SetInt(prefName, score);
   }

   public static string GetHighscorePref(int levelId)
   {
      return levelInternalNames[levelId] + "HighScore";
   }

   public static int GetHighscore(int levelId)
   {
      string prefName = GetHighscorePref(levelId);
      // GetInt without a default returns 0 for a missing key.
      return PlayerPrefs.GetInt(prefName);
   }

   public static void ResetBestReactionDelay()
   {
      // Infinity stands for no delay recorded yet, so any finite first report is stored as the
      // best.
      PlayerPrefs.SetFloat (REACTION_KEY, Mathf.Infinity);
   }

   public static float GetBestReactionDelay()
   {
      return PlayerPrefs.GetFloat (REACTION_KEY, Mathf.Infinity);
   }

   public static void ReportReactionDelay(float delay)
   {
      // Lower delays are better: a delay equal to the best is still written, and a larger one is
      // ignored.
      if(delay > GetBestReactionDelay()) {
         return;
      }
      PlayerPrefs.SetFloat (REACTION_KEY, delay);
   }

   public static void ResetPerfectPlays()
   {
      foreach (int id in Game.AllLevelIds) {
         PlayerPrefs.SetInt(GetPerfectPlayKey(id), 0);
      }
   }

   public static bool GetPerfectPlay(int levelId)
   {
      string key = GetPerfectPlayKey(levelId);
      return PlayerPrefs.GetInt(key, 0) != 0;
   }

   public static void ReportPerfectPlay(int levelId)
   {
      string key = GetPerfectPlayKey(levelId);
      // The flag is set, not counted; ResetPerfectPlays clears it back to 0.
      PlayerPrefs.SetInt(key, 1);
   }

   static string GetPerfectPlayKey(int levelId)
   {
      return levelInternalNames[levelId] + "PerfectPlay";
   }

   public static void ResetCompletedPlays()
   {
      foreach (int id in Game.AllLevelIds) {
         PlayerPrefs.SetInt(GetLevelCompletedKey(id), 0);
      }
   }

   public static bool GetCompletedPlay(int levelId)
   {
      string key = GetLevelCompletedKey(levelId);
      return PlayerPrefs.GetInt(key, 0) != 0;
   }

   public static void ReportCompletedPlay(int levelId)
   {
      string key = GetLevelCompletedKey(levelId);
      PlayerPrefs.SetInt(key, 1);
   }

   public static string GetLevelCompletedKey(int levelId)
   {
      return levelInternalNames[levelId] + "Completed";
   }
   
   public static void ResetSnakeTypesCaught() {
      // The loop counter 0 to NumSnakeTypes-1 is shifted down by one. This clears keys
      // SnakeTypeCaught[-1] through SnakeTypeCaught[NumSnakeTypes-2], the same range that
      // GetSnakeTypeCaughtKey accepts.
      for(int type = 0; type < Game.NumSnakeTypes; type++) {
         PlayerPrefs.SetInt(GetSnakeTypeCaughtKey(type - 1), 0);
      }
   }
   
   public static void ReportSnakeTypeCaught(int type) {
      int before = GetSnakeTypeCaught(type);
      // Read then write: a type's count starts from 0 when its key is missing.
      PlayerPrefs.SetInt(GetSnakeTypeCaughtKey(type), before + 1);
   }
   
   public static int GetSnakeTypeCaught(int type) {
      return PlayerPrefs.GetInt(GetSnakeTypeCaughtKey(type), 0);
   }
   
   static string GetSnakeTypeCaughtKey(int type) {
      // Accepted types run from -1 to NumSnakeTypes-2. An id outside that range only logs an
      // error, and the key is still built and used.
      if(type < -1 || type >= Game.NumSnakeTypes - 1) {
         Debug.LogError ("Unknwon snake type: " + type);
      }
      return "SnakeTypeCaught[" + type + "]";
   }
   
   public static void ResetSnakeBites() {
      PlayerPrefs.SetInt(GetSnakeBiteCountKey(), 0);
   }
   
   public static void ReportSnakeBite() {
      int before = GetSnakeBiteCount();
      PlayerPrefs.SetInt(GetSnakeBiteCountKey(), before + 1);
   }
   
   public static int GetSnakeBiteCount() {
      return PlayerPrefs.GetInt(GetSnakeBiteCountKey(), 0);
   }
   
   static string GetSnakeBiteCountKey() {
      return "SnakeBiteCount";
   }
   
   public static void ResetDisplayedRating() {
      foreach (int id in Game.AllLevelIds) {
         SetDisplayedRating(id, 0);
      }
   }
   
   public static int GetDisplayedRating(int levelId) {
      return PlayerPrefs.GetInt(GetDisplayedRatingKey(levelId), 0);
   }
   
   public static void SetDisplayedRating(int levelId, int rating) {
      PlayerPrefs.SetInt(GetDisplayedRatingKey(levelId), rating);
   }
   
   static string GetDisplayedRatingKey(int levelId) {
      // Puts the numeric level id in brackets instead of indexing the name table, so this key can
      // be built for any id.
      return "DisplayedRating[" + levelId + "]";
   }
   
   public static void ResetSnakeEncounters() {
      PlayerPrefs.SetInt(GetSnakeEncountersKey(), 0);
   }
   
   static void SetSnakeEncounters(int number) {
      PlayerPrefs.SetInt(GetSnakeEncountersKey(), number);
   }
   public static int GetSnakeEncounters() {
      return PlayerPrefs.GetInt(GetSnakeEncountersKey(), 0);
   }
   public static void ReportSnakeEncounter() {
      SetSnakeEncounters(GetSnakeEncounters() + 1);
   }
   
   static string GetSnakeEncountersKey() {
      return "SnakeEncounters";
   }
   
   // Check whether user has Liked game through like button
   public static bool HasFacebookLiked() {
      return PlayerPrefs.GetInt(facebookLikedKey, 0) != 0;
   }
   
   // Report user has Liked game through like button
   public static void SetFacebookLiked() {
      PlayerPrefs.SetInt (facebookLikedKey, 1);
   }
   
   public static void ResetFacebookLiked() {
      PlayerPrefs.SetInt (facebookLikedKey, 0);
   }
   
   public static void ResetHoldSplashScreen() {
      // The reset value is 1, the same default GetHoldSplashScreen uses for a missing key, so a
      // reset restores holding.
      PlayerPrefs.SetInt (holdSplashScreenKey, 1);
   }
   
   public static void SetHoldSplashScreen(bool hold) {
      PlayerPrefs.SetInt (holdSplashScreenKey, hold ? 1 : 0);
   }
   
   public static bool GetHoldSplashScreen() {
      return PlayerPrefs.GetInt (holdSplashScreenKey, 1) == 1;
   }
   
   static string GetContinentPriceKey(int continentId) {
      // This is a common error we want to catch quickly.
      if(continentId < 0 || continentId > Game.maxContinentId) {
         string msg = "Failed to generate key for continent price of continent with id " + continentId;
         throw new UnityEngine.UnityException(msg);
      }
      return "ContinentPrice[" + continentId + "]";
   }
   
   public static int GetContinentPrice(int continentId, bool proVersion) {
      // The default comes from the pro or the default price table and is returned until
      // SetContinentPrice stores a value. For example, continent 2 starts at 450, or 125 in the
      // pro version.
      int initial = proVersion ? continentPricesPro[continentId] : continentPricesDefault[continentId];
      string key = GetContinentPriceKey(continentId);
      return PlayerPrefs.GetInt(key, initial);
   }
   
   public static void SetContinentPrice(int continentId, int price) {
      string key = GetContinentPriceKey(continentId);
      PlayerPrefs.SetInt(key, price);
   }
   
   public static void ResetContinentPrices() {
      foreach(int id in Game.ContinentLevelIds) {
         // Level ids map to continent ids by subtracting one. Deleting the keys makes
         // GetContinentPrice fall back to its table prices.
         int continentId = id - 1;
         string key = GetContinentPriceKey(continentId);
         PlayerPrefs.DeleteKey(key);
      }
   }
   
   public static void SetPushTokenSend(string token) {
      PlayerPrefs.SetString (pushTokenSendKey, token);
   }
   public static string GetPushTokenSend() {
      return PlayerPrefs.GetString(pushTokenSendKey, string.Empty);
   }
   
   public static bool HasRemovedAdvertisement()
   {
      // Pro version doesn't have the advertisement.
      if (Game.proVersion)
         return true;

      // Otherwise depends on preference.
      return PlayerPrefs.GetInt (advertisementRemovedKey, 0) != 0;
   }
   
   public static void RemoveAdvertisement()
   {
      PlayerPrefs.SetInt (advertisementRemovedKey, 1);
   }
   
   public static void ResetRemovedAdvertisement()
   {
      // Deleting the key makes the flag read as 0 again, though the pro version still reports
      // advertisements removed.
      PlayerPrefs.DeleteKey (advertisementRemovedKey);
   }
   
   public static void ResetSpiderUnlocks() {
      foreach (int id in Game.AllLevelIds) {
         // Besides each level's flag, this also clears the shared purchase flag stored under
         // levelIdNone.
         PlayerPrefs.DeleteKey(GetSpiderUnlockedPref(id));
      }
      PlayerPrefs.DeleteKey(GetSpiderUnlockedPref(Game.levelIdNone));
   }
   
   public static bool IsSpiderUnlocked(int levelId) {
      if(Game.proVersion) {
         return true;
      }
      
      // Anyone who has bought tarantula has all unlocked.
      string bought = GetSpiderUnlockedPref(Game.levelIdNone);
      bool hasBought = PlayerPrefs.GetInt(bought, 0) == 1;
      if(hasBought) {
         return true;
      }
      
      // Multilane follows the same rule as in IsLevelUnlocked: every continent must have its
      // spider unlocked.
      if (levelId == Game.levelIdMultilane) {
         foreach(int id in Game.ContinentLevelIds) {
            if(!IsSpiderUnlocked(id)) {
               return false;
            }
         }
         return true;
      }
      return PlayerPrefs.GetInt(GetSpiderUnlockedPref(levelId), 0) == 1;
   }

   public static void UnlockSpider(int levelId)
   {
      PlayerPrefs.SetInt(GetSpiderUnlockedPref(levelId), 1);
   }

   static string GetSpiderUnlockedPref(int levelId)
   {
      string postfix = "SpiderUnlocked";
      // levelIdNone maps to the fixed BoughtSpiderUnlocked key instead of indexing the name table,
      // so it needs no valid array index.
      if(levelId == Game.levelIdNone) {
         return "Bought" + postfix;
      }
      return levelInternalNames[levelId] + postfix;
   }

   public static int GetLastShownSpiderInfo()
   {
      return PlayerPrefs.GetInt(spiderInfoShownKey, 0);
   }

   public static void SetLastShownSpiderInfo(int index)
   {
      PlayerPrefs.SetInt(spiderInfoShownKey, index);
   }

   public static void ResetLastShownSpiderInfo()
   {
      PlayerPrefs.DeleteKey(spiderInfoShownKey);
   }
   
   static string introFlagPref = "HasShownIntroFlag";
   static string storyFlagPref = "HasShownStoryFlag";

   static string moneyPref = "Money";
   
   static string REACTION_KEY = "BEST_REACTION_DELAY_KEY";
   
   static string facebookLikedKey = "FacebookLiked";
   
   static string holdSplashScreenKey = "HoldSplashScreen";
   
   /// <summary>
   /// Indexed by continent ids 0 to 4 and used only as defaults when no price has been stored.
   /// </summary>
   static int[] continentPricesDefault = new int[]{0, 250, 450, 700, 1000};
   static int[] continentPricesPro = new int[]{0, 100, 125, 150, 175};
   
   static string pushTokenSendKey = "PushTokenSend";
   
   static string advertisementRemovedKey = "AdvertisementRemoved";
   
   static string spiderInfoShownKey = "SpiderInfoShown";
}
