/*
 * Runs a treasure quest cycle whose state lives in PlayerPrefs. QuestMapFound picks a quest for
 * the current level without saving anything. BeginQuest stores the quest id, a target level, a
 * location and an award. CompleteQuest bumps that quest's completion counter, clears the state and
 * stores a new origin level. While a quest is active the state is not StateNone, and QuestMapFound
 * refuses new quests. The two basic quests come first; once both are done, random quests are
 * offered at the stored origin, or elsewhere on a 10 percent roll.
 */
using UnityEngine;

public class TreasureQuests
{
    public static int DigPrice = 50;

    public static int BasicAward = 50;
    public static int RandomAwardMin = 25;
    public static int RandomAwardAvg = 50;
    /// <summary>
    /// Shapes the random award curve in ComputeRandomAward. A higher power makes small awards more
    /// common while the mean stays at RandomAwardAvg.
    /// </summary>
    public static float RandomAwardPower = 3.0f;

    /// <summary>
    /// Quest ids run contiguously from 0 to IdMax, which the loops over completion counters rely
    /// on.
    /// </summary>
    public static int IdBasicAfrica = 0;
    public static int IdBasicAustralia = 1;
    public static int IdRandomNorthAmerica = 2;
    public static int IdRandomSouthAmerica = 3;
    public static int IdRandomAfrica = 4;
    public static int IdRandomAsia = 5;
    public static int IdRandomAustralia = 6;
    public static int IdMax = 6; // used for loops
    public static int IdNone = -1;

    public static int StateNone = -1;

    /// <summary>
    /// Each random quest's candidate targets are the four continents other than its own, so a quest
    /// never sends the player to the level it was found on.
    /// </summary>
    static int[] LevelIdsRandomNorthAmerica = new int[]
    {
        Game.levelIdSouthAmerica,
        Game.levelIdAfrica,
        Game.levelIdAsia,
        Game.levelIdAustralia
    };

    static int[] LevelIdsRandomSouthAmerica = new int[]
    {
        Game.levelIdNorthAmerica,
        Game.levelIdAfrica,
        Game.levelIdAsia,
        Game.levelIdAustralia
    };

    static int[] LevelIdsRandomAfrica = new int[]
    {
        Game.levelIdNorthAmerica,
        Game.levelIdSouthAmerica,
        Game.levelIdAsia,
        Game.levelIdAustralia
    };

    static int[] LevelIdsRandomAsia = new int[]
    {
        Game.levelIdNorthAmerica,
        Game.levelIdSouthAmerica,
        Game.levelIdAfrica,
        Game.levelIdAustralia
    };

    static int[] LevelIdsRandomAustralia = new int[]
    {
        Game.levelIdNorthAmerica,
        Game.levelIdSouthAmerica,
        Game.levelIdAfrica,
        Game.levelIdAsia
    };

    /// <summary>
    /// PlayerPrefs keys for the active quest, each of which ResetQuests deletes.
    /// </summary>
    static string idKey = "TreasureQuestId";
    static string originKey = "TreasureQuestOrigin";
    static string stateKey = "TreasureQuestState";
    static string locationKey = "TreasureQuestLocation";
    static string awardKey = "TreasureQuestAward";
    static string levelIdKey = "TreasureQuestLevelId";

    public static int GetQuestLevelId()
    {
        return PlayerPrefs.GetInt(levelIdKey, Game.levelIdNone);
    }

    public static float GetQuestLocation()
    {
        return PlayerPrefs.GetFloat(locationKey, -1.0f);
    }

    public static int GetQuestAward()
    {
        return PlayerPrefs.GetInt(awardKey, -1);
    }

    /// <summary>
    /// Basic quests have fixed targets, random quests draw one of four levels, and an unknown id
    /// throws.
    /// </summary>
    static int ComputeQuestLevelId(int questId)
    {
        if (questId == IdBasicAfrica) { return Game.levelIdAfrica; }
        if (questId == IdBasicAustralia) { return Game.levelIdAustralia; }
        if (questId == IdRandomNorthAmerica) { return RandomLevelId(LevelIdsRandomNorthAmerica); }
        if (questId == IdRandomSouthAmerica) { return RandomLevelId(LevelIdsRandomSouthAmerica); }
        if (questId == IdRandomAfrica) { return RandomLevelId(LevelIdsRandomAfrica); }
        if (questId == IdRandomAsia) { return RandomLevelId(LevelIdsRandomAsia); }
        if (questId == IdRandomAustralia) { return RandomLevelId(LevelIdsRandomAustralia); }

        throw new UnityException("No levelId defined for quest with id: " + questId);
    }

    static int RandomLevelId(int[] levelIds)
    {
        // Unity's integer Range excludes the upper bound, so the index always stays inside the
        // array.
        int index = UnityEngine.Random.Range(0, levelIds.Length);
        return levelIds[index];
    }

    static int ComputeQuestAward(int questId)
    {
        if (questId == IdBasicAfrica) { return BasicAward; }
        if (questId == IdBasicAustralia) { return BasicAward; }

        return ComputeRandomAward(RandomAwardMin, RandomAwardAvg, RandomAwardPower);
    }

    /// <summary>
    /// The location ignores the quest id and is a uniform value from 0 to 1.
    /// </summary>
    static float ComputeQuestLocation(int questId)
    {
        return UnityEngine.Random.Range(0.0f, 1.0f);
    }

    /// <summary>
    /// Returns IdNone while a quest is active or when no quest applies; otherwise it returns the
    /// new quest id, which is not stored until BeginQuest is called with it.
    /// </summary>
    public static int QuestMapFound(int levelId)
    {
        if (GetQuestState() != StateNone)
        {
            Debug.Log("Already in quest!");
            return IdNone;
        }

        int questId = ComputeQuestId(levelId);
        if (questId == IdNone)
        {
            Debug.Log("No quest computed");
            return IdNone;
        }

        Debug.Log("New quest: " + questId);
        return questId;
    }

    static bool HasCompletedQuest(int questId)
    {
        return GetQuestsCompleted(questId) > 0;
    }

    static string GetQuestsCompletedKey(int questId)
    {
        return "TreasureQuestsCompleted[" + questId + "]";
    }

    public static void CompleteQuest(int levelId, int questId)
    {
        string key = GetQuestsCompletedKey(questId);
        // Completion counts accumulate per quest id and outlive later quests, which is what
        // HasCompletedQuest checks.
        PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 0) + 1);

        // Clearing the state lets QuestMapFound offer a new quest.
        PlayerPrefs.SetInt(stateKey, StateNone);

        // After the first basic quest (Africa) the origin is Australia; every path stores a level
        // id, as GetQuestOrigin is compared against level ids.
        int questOrigin = ComputeQuestOrigin(levelId, questId);
        Debug.Log("Quest origin: " + questOrigin);
        PlayerPrefs.SetInt(originKey, questOrigin);
    }

    static int ComputeQuestOrigin(int levelId, int questId)
    {
        if (questId == IdBasicAfrica) { return Game.levelIdAustralia; }
        return ComputeRandomOrigin(levelId);
    }

    static int ComputeRandomOrigin(int levelId)
    {
        if (levelId == Game.levelIdNorthAmerica) { return RandomId(LevelIdsRandomNorthAmerica); }
        if (levelId == Game.levelIdSouthAmerica) { return RandomId(LevelIdsRandomSouthAmerica); }
        if (levelId == Game.levelIdAfrica) { return RandomId(LevelIdsRandomAfrica); }
        if (levelId == Game.levelIdAsia) { return RandomId(LevelIdsRandomAsia); }
        if (levelId == Game.levelIdAustralia) { return RandomId(LevelIdsRandomAustralia); }

        Debug.LogError("Cannot compute random origin for levelId:" + levelId + "\nFallback to North America");
        return Game.levelIdNorthAmerica;
    }

    static int RandomId(int[] possibilities)
    {
        int index = UnityEngine.Random.Range(0, possibilities.Length);
        return possibilities[index];
    }

    public static void BeginQuest(int questId)
    {
        PlayerPrefs.SetInt(idKey, questId);
        // State 0 marks the quest active, and any value other than StateNone blocks QuestMapFound.
        PlayerPrefs.SetInt(stateKey, 0);

        int levelId = ComputeQuestLevelId(questId);
        Debug.Log("Quest levelId: " + levelId);
        PlayerPrefs.SetInt(levelIdKey, levelId);

        float location = ComputeQuestLocation(questId);
        Debug.Log("Quest location: " + location);
        PlayerPrefs.SetFloat(locationKey, location);

        int award = ComputeQuestAward(questId);
        Debug.Log("Quest award: " + award);
        PlayerPrefs.SetInt(awardKey, award);
    }

    public static int GetQuestState()
    {
        return PlayerPrefs.GetInt(stateKey, StateNone);
    }

    public static int GetQuestOrigin()
    {
        // With no origin stored yet, South America counts as the origin.
        int defaultValue = Game.levelIdSouthAmerica;
        return PlayerPrefs.GetInt(originKey, defaultValue);
    }

    public static int GetQuestId()
    {
        return PlayerPrefs.GetInt(idKey, IdNone);
    }

    public static int GetQuestsCompleted(int questId)
    {
        string key = GetQuestsCompletedKey(questId);
        return PlayerPrefs.GetInt(key, 0);
    }

    public static int GetQuestsCompletedTotal()
    {
        int result = 0;
        // Sums the counters for ids 0 through IdMax, seven in all.
        for (int i = 0; i <= IdMax; ++i)
        {
            result += GetQuestsCompleted(i);
        }
        return result;
    }

    /// <summary>
    /// Deletes every quest key, so GetQuestLevelId returns -1 after a reset.
    /// </summary>
    public static void ResetQuests()
    {
        PlayerPrefs.DeleteKey(idKey);
        PlayerPrefs.DeleteKey(levelIdKey);
        PlayerPrefs.DeleteKey(stateKey);
        PlayerPrefs.DeleteKey(awardKey);
        PlayerPrefs.DeleteKey(locationKey);
        PlayerPrefs.DeleteKey(originKey);

        for (int i = 0; i <= IdMax; ++i)
        {
            string key = GetQuestsCompletedKey(i);
            PlayerPrefs.DeleteKey(key);
        }
    }

    static int ComputeQuestId(int levelId)
    {
        bool completedBasicAfrica = HasCompletedQuest(IdBasicAfrica);
        bool completedBasicAustralia = HasCompletedQuest(IdBasicAustralia);
        bool hasPlayerCompletedBasicQuests = completedBasicAfrica && completedBasicAustralia;
        Debug.Log("Basic quests completed: " + hasPlayerCompletedBasicQuests);

        // Before both basic quests are done, only South America (giving Basic Africa) and Africa
        // (giving Basic Australia) start quests. Every other level yields IdNone.
        if (!hasPlayerCompletedBasicQuests)
        {
            if (levelId == Game.levelIdSouthAmerica) { return IdBasicAfrica; }
            if (levelId == Game.levelIdAfrica) { return IdBasicAustralia; }
            return IdNone;
        }

        bool atQuestOrigin = (levelId == GetQuestOrigin());
        Debug.Log("At origin: " + atQuestOrigin);
        // With odds of 0.1, about one roll in ten succeeds, so a level that is not the origin
        // still starts a random quest that often.
        float odds = 0.1f; // [0.0.. 1.0]
        float rand = UnityEngine.Random.Range(0.0f, 1.0f);
        bool lucky = odds > rand;
        Debug.Log("Lucky: " + lucky);

        if (atQuestOrigin || lucky)
        {
            if (levelId == Game.levelIdNorthAmerica) { return IdRandomNorthAmerica; }
            if (levelId == Game.levelIdSouthAmerica) { return IdRandomSouthAmerica; }
            if (levelId == Game.levelIdAfrica) { return IdRandomAfrica; }
            if (levelId == Game.levelIdAsia) { return IdRandomAsia; }
            if (levelId == Game.levelIdAustralia) { return IdRandomAustralia; }
            // The multilane level never gets a quest, even at the origin or on a lucky roll.
            if (levelId == Game.levelIdMultilane) { return IdNone; }

            Debug.LogError("Cannot compute quest for levelId: " + levelId + "\nFallback to North America");
            return Game.levelIdNorthAmerica;
        }

        return IdNone;
    }

    static int ComputeRandomAward(int min, int avg, float power)
    {
        float rand = UnityEngine.Random.Range(0.0f, 1.0f);
        return ComputeRandomAward(min, avg, power, rand);
    }

    static int ComputeRandomAward(int min, int avg, float power, float r)
    {
        // Dividing by 1/(power+1) scales r^power so that its mean over uniform r is 1, which makes
        // the mean award avg; awards span min to min + (avg-min)(power+1). With min 25, avg 50 and
        // power 3: r = 0 gives 25, r = 0.5 gives 25 + 25 * 0.125 * 4 = 37.5, rounded to 38, and r
        // = 1 gives 125.
        float denominator = 1 / (power + 1);
        float numerator = Mathf.Pow(r, power);
            
        return Mathf.RoundToInt(min + (avg - min) * (numerator / denominator));
    }
}
