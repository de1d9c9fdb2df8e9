/*
 * Tracks achievements whose progress is a ratio from 0 to 1, computed from saved player progress.
 * Each subclass implements ComputeRatio by reading a counter or flag from Persistent,
 * TreasureQuests or Game data and comparing it with its own target, while the base class keeps the
 * last computed value. Callers refresh that value with UpdateCachedRatio, read it back with
 * GetCachedRatio and clear it with Reset; before the first update the cached value is -1. Counter
 * subclasses clamp their result to 1, and flag subclasses return exactly 0 or 1. Several
 * subclasses build their internal name or title from their constructor arguments.
 */
using UnityEngine;

//------------------------------------------------------------------------------
// An achievement is the overarching component of all other types of
// achievements which can all be abstracted before the other classes which
// extend from it as part of a higher level API. An achievement can then have
// a specific ratio of completion based on how the achievement in question
// should be compared with the other properties in the data set.
//------------------------------------------------------------------------------
public abstract class Achievement {
    public string internalName;
	public string title;
	public string badgePath;
	public int coinAward;
	
	/// <summary>
	/// Subclasses return progress where 1 means earned; each implementation rereads saved data, so
	/// the result can change between calls.
	/// </summary>
	public abstract float ComputeRatio();
	/// <summary>
	/// -1 marks a ratio not computed since construction or the last Reset, and cannot be confused
	/// with a real ratio in 0..1.
	/// </summary>
	private float cachedRatio = -1;
	//--------------------------------------------------------------------------
	// constructor (called by: subclasses)
	//--------------------------------------------------------------------------
	public Achievement(string internalName, string title, string badgePath, 
                       int coinAward) 
	{
        this.internalName = internalName;
		this.title = title;
		this.badgePath = badgePath;
		this.coinAward = coinAward;
	}
	
	/// <summary>
	/// Runs the subclass computation, stores the result and returns that same value, so a later
	/// GetCachedRatio gives it without rereading saved data.
	/// </summary>
	public float UpdateCachedRatio () {
        return cachedRatio = ComputeRatio();
    }

    public float GetCachedRatio() {
        return cachedRatio;
    }

    /// <summary>
    /// Restores the -1 sentinel; GetCachedRatio returns -1 until UpdateCachedRatio runs again.
    /// </summary>
    public void Reset() {
        cachedRatio = -1;
    }
};

//------------------------------------------------------------------------------
//  Snake Collection Achievement
//
//  User gets this achievement when they collect a specific percentage of
//  every type of snake by finishing specific levels.
//------------------------------------------------------------------------------
public class SnakeCollectionAchievement : Achievement {
	/// <summary>
	/// Target per slot: slot i is compared with the catch count of snake type i - 1, and a zero
	/// entry leaves that slot out of the average.
	/// </summary>
	public int[] counts;
	//--------------------------------------------------------------------------
	// constructor
	//--------------------------------------------------------------------------
    public SnakeCollectionAchievement(string internalName, int[] counts, 
                                      string title, string badgePath, 
                                      int coinAward)
            : base(internalName, title, badgePath, coinAward) 
	{
		this.counts = counts;
	}
	//--------------------------------------------------------------------------
	// ComputeRatio()
	//--------------------------------------------------------------------------
	public override float ComputeRatio() {
		float accumulator = 0.0f;
		int considered_count = 0;

		for (int i = 0; i < counts.Length; i++){
			if (counts[i] == 0) continue;	
			int value = Persistent.GetSnakeTypeCaught(i - 1);
			// Each slot's share is capped at 1, so surplus catches of one type cannot make up for
			// a shortfall in another.
			accumulator += Mathf.Clamp01((float)value / (float)counts[i]);
			considered_count += 1;
		}

        // Averages over the counted slots only, e.g. counts {0, 5, 10}: slot 0 is skipped, 3
        // caught of type 0 gives 0.6, 20 caught of type 1 clamps to 1, so the result is (0.6 + 1)
        // / 2 = 0.8.
        return Mathf.Clamp01(accumulator / considered_count);
	}
};

//------------------------------------------------------------------------------
//  Ouch Achievement
//
//  User gets this achievement when they get bitten a specified number of 
//  times.
//------------------------------------------------------------------------------
public class OuchAchievement : Achievement {
	/// <summary>
	/// Bites needed; the same value forms the internal name and title, e.g. 50 gives "Ouch50" and
	/// "Bitten by snakes 50 times".
	/// </summary>
	public int count;
    //--------------------------------------------------------------------------
    // constructor
    //--------------------------------------------------------------------------
    public OuchAchievement(int count, string badgePath, int coinAward) : 
        base(MakeInternalName(count), MakeTitle(count), badgePath, coinAward)
    {
		this.count = count;
	}
	
	private static string MakeInternalName(int count)
	{
        return string.Format("Ouch{0}", count);
	}

	private static string MakeTitle(int count)
	{
        return string.Format("Bitten by snakes {0} times", count);
	}

    //--------------------------------------------------------------------------
    // ComputeRatio()
    //--------------------------------------------------------------------------
    public override float ComputeRatio() {
		int value = Persistent.GetSnakeBiteCount();
		
		// E.g. 20 saved bites against a count of 50 gives 0.4, while 60 bites clamps to 1.
		return Mathf.Clamp01((float)value/(float)count);
	}
};	

//------------------------------------------------------------------------------
//  Challenge Snakes Achievement
//
//  User gets this achievement when they challenge a specific number of
//  snakes.
//------------------------------------------------------------------------------
public class SnakeEncounterAchievement : Achievement {
	/// <summary>
	/// Encounters needed; also built into the internal name "Challenged{count}" and the title.
	/// </summary>
	public int count;
    //--------------------------------------------------------------------------
    // constructor
    //--------------------------------------------------------------------------
    public SnakeEncounterAchievement(int count, string badgePath, int coinAward) : 
        base(MakeInternalName(count), MakeTitle(count), badgePath, coinAward)
    {
		this.count = count;
	}
	
	private static string MakeInternalName(int count)
	{
        return string.Format("Challenged{0}", count);
	}

	private static string MakeTitle(int count)
	{
        return string.Format("Challenged {0} snakes", count);
	}

    //--------------------------------------------------------------------------
    // ComputeRatio()
    //--------------------------------------------------------------------------
    public override float ComputeRatio() {
		int value = Persistent.GetSnakeEncounters();
		return Mathf.Clamp01((float)value/(float)count);
	}
};	


//------------------------------------------------------------------------------
//  Get Perfect Play Achievement
//
//  User gets this achievement when they get a perfect play on a level.
//------------------------------------------------------------------------------
public class PerfectPlayAchievement : Achievement {
    public int levelId;
    //--------------------------------------------------------------------------
    // constructor
    //--------------------------------------------------------------------------
    public PerfectPlayAchievement(string internalName, int levelId, string badgePath, 
        int coinAward) 
        : base(internalName, MakeTitle(levelId), badgePath, coinAward) 
    {
        this.levelId = levelId;
    }
    
    // Title taken from the level's presentation name
    private static string MakeTitle(int levelId)
    {
        // Indexes the presentation-name table by levelId, so the id must be a valid index at
        // construction time.
        var str = Game.levelPresentationNames[levelId];
        return string.Format("Perfect {0}", str);
    }

    //--------------------------------------------------------------------------
    // ComputeRatio()
    //--------------------------------------------------------------------------
    public override float ComputeRatio() {
        // All-or-nothing: 1 once the saved perfect-play flag for this level is set, otherwise 0.
        return Persistent.GetPerfectPlay(levelId) ? 1 : 0;
    }
};	




//------------------------------------------------------------------------------
//  Reaction Time Achievement
//
//------------------------------------------------------------------------------
public class ReactionTimeAchievement : Achievement {
    /// <summary>
    /// Best reaction delay to reach, in seconds, since the title multiplies it by 1000 to show
    /// milliseconds; e.g. 0.25 gives "Lightning reflexes (250ms)".
    /// </summary>
    public float threshold;
    //--------------------------------------------------------------------------
    // constructor
    //--------------------------------------------------------------------------
    public ReactionTimeAchievement(string internalName, float threshold, string badgePath, 
        int coinAward)
        : base(internalName, MakeTitle(threshold), badgePath, coinAward)
    {
        this.threshold = threshold;
    }

    private static string MakeTitle(float threshold)
    {
        return string.Format("Lightning reflexes ({0}ms)", (1000f * threshold));
    }

    //--------------------------------------------------------------------------
    // ComputeRatio()
    //--------------------------------------------------------------------------
    public override float ComputeRatio() {
        var reac_time = Persistent.GetBestReactionDelay();
        // Earned outright once the best saved delay is at or below the threshold; no partial
        // progress is reported.
        return reac_time <= threshold ? 1 : 0;
    }
};	



//------------------------------------------------------------------------------
//  Completed Play Achievement
//
//  User gets this achievement when they complete a play on a specific level. 
//------------------------------------------------------------------------------
public class CompletedPlayAchievement : Achievement {
	public int levelId;
	//--------------------------------------------------------------------------
	// constructor
	//--------------------------------------------------------------------------
	public CompletedPlayAchievement(string internalName, int levelId,
			string badgePath, int coinAward) 
                : base(internalName, MakeTitle(levelId), badgePath, coinAward) 
	{
		this.levelId = levelId;
	}

    // Title taken from the level's presentation name
    private static string MakeTitle(int levelId)
    {
        var str = Game.levelPresentationNames[levelId];
        return string.Format("Completed {0}", str);
    }

	//--------------------------------------------------------------------------
	// ComputeRatio()
	//--------------------------------------------------------------------------
	public override float ComputeRatio() {
		// Reads the saved completion flag for the level, so progress is 1 or 0 with nothing in
		// between.
		return Persistent.GetCompletedPlay(levelId) ? 1 : 0;
	}
};	

//------------------------------------------------------------------------------
// Highscore Percentage Achievement
//
//  User gets this achievement when they get a specified highscore on a
//  given level.
//------------------------------------------------------------------------------
public class HighscorePercentage : Achievement {
	public int levelId;
	/// <summary>
	/// Fraction of the level's maximum score to reach, e.g. 0.8 for 80%; the title shows it
	/// multiplied by 100.
	/// </summary>
	public float percentage;
	//--------------------------------------------------------------------------
	// constructor
	//--------------------------------------------------------------------------
    public HighscorePercentage(string internalName, int levelId, float percentage, 
		string badgePath, int coinAward) 
            : base (internalName, MakeTitle(levelId, percentage), badgePath, coinAward) 
    {
        this.levelId = levelId;
        this.percentage = percentage;
    }

	//--------------------------------------------------------------------------
	// ComputeRatio()
	//--------------------------------------------------------------------------
	public override float ComputeRatio() {
        var current = Persistent.GetHighscore(levelId);
        var max = Game.GetLevelMaxScore(levelId);
        // With percentage 0.8 and a level maximum of 1000 the target is 800, so a highscore of 400
        // yields 0.5 and any score from 800 up yields 1.
        var target = percentage * max;
        return Mathf.Clamp01(current / target);
	}

    private static string MakeTitle(int levelId, float percentage)
    {
        var levelStr = Game.levelPresentationNames[levelId];
        return string.Format("Completed {0} on more than {1}%", levelStr, 100*percentage);
    }
};

//------------------------------------------------------------------------------
//  TreasuresAchievement
//
//------------------------------------------------------------------------------
public class TreasuresSpecificAchievement : Achievement {
	/// <summary>
	/// Id of one treasure quest; the achievement counts as earned once that quest has been
	/// completed at least once.
	/// </summary>
	public int questId;
    public TreasuresSpecificAchievement(string internalName, int questId, string title, 
		string badgePath, int coinAward) 
            : base(internalName, title, badgePath, coinAward) 
    {
        this.questId = questId;
    }

	//--------------------------------------------------------------------------
	// ComputeRatio()
	//--------------------------------------------------------------------------
	public override float ComputeRatio() {
        return TreasureQuests.GetQuestsCompleted (questId)>0? 1:0;
	}
};

//------------------------------------------------------------------------------
//  TreasuresAchievement
//
//------------------------------------------------------------------------------
public class TreasuresTotalAchievement : Achievement {
	/// <summary>
	/// Completed treasure quests required, counted across all quests.
	/// </summary>
	private int number;
    public TreasuresTotalAchievement(string internalName, int number,
		string title, string badgePath, int coinAward) 
            : base(internalName, title, badgePath, coinAward) 
    {
        this.number = number;
    }

	//--------------------------------------------------------------------------
	// ComputeRatio()
	//--------------------------------------------------------------------------
	public override float ComputeRatio()
	{
        // Capped at 1, like the other counters, so quests beyond number change nothing.
        return Mathf.Clamp01((float)TreasureQuests.GetQuestsCompletedTotal() / (float)number);
	}
};
