/*
 * Tracks the player's side of a level: input gating, snake encounter outcomes, the ambient audio
 * volume and when to move on along the path. Outcome methods such as SnakeWin report the result to
 * the Game singleton, show it on the overlays, add a money award and log it to ServerLog.
 * ContinueSnakeOverlay then decides between ending the level as lost, ending it as won, or
 * resuming the walk. Update ties these together each frame: it advances the encounter fade timer,
 * updates audio volumes, reads input and runs any pending path continuation.
 */
using UnityEngine;

public class PlayerControl : MonoBehaviour {
	public Walker feet;
	public OverlayScreen overlays;
	
	public AudioSource heartbeatSoundFst;
	public AudioSource heartbeatSoundSnd;
	
	public AudioSource ambientMusic;
	public SoundSource ambientEffect;
	public AudioSource ambientLoop;
	
	public SnakeMedia defaultSnakeMedia;
	
	public static int EncountersLimit = 5;
	public static int LossesLimit = 100;
	public static int ChickensLimit = 100;
	public static int BitesLimit = 3;
	
	public int GetSerumLeft(){
		return Game.GetInstance().GetSerumLeft(this);
	}
	
	/// <summary>
	/// Award from the most recent snake outcome, readable through GetCachedSnakeAward; escape and
	/// bite set it to zero so a previous win's amount is not reported again.
	/// </summary>
	private int cachedSnakeAward;
	public int GetCachedSnakeAward(){
		return cachedSnakeAward;
	}
	
	private int SnakeMoneyAward(Creature snake){
		int max = Game.GetInstance().SnakeMaxMoneyAward();
		return snake.ComputeMoneyAward(max);
	}
	
	/// <summary>
	/// The award is computed from the Game's maximum snake award and cached before the overlays add
	/// it and check achievements.
	/// </summary>
	public void SnakeWin(Creature snake){
		Game.GetInstance().SnakeWon(snake);
		overlays.SnakeWon();
		cachedSnakeAward = SnakeMoneyAward(snake);
		overlays.AddMoneyAward(cachedSnakeAward);
		overlays.CheckAchievements();
		ServerLog.LogSnakeWin(cachedSnakeAward, Persistent.GetMoney());
	}
	public void SnakeEscaped(Creature snake){
		Game.GetInstance().SnakeEscaped(snake);
		overlays.SnakeEscaped();
		cachedSnakeAward = 0;
		overlays.AddMoneyAward(cachedSnakeAward);
		overlays.CheckAchievements();		
		ServerLog.LogSnakeEscaped(Persistent.GetMoney());
	}
	public void SnakeBitten(Creature snake){
		Game.GetInstance().SnakeBitten(snake);
		overlays.SnakeBitten();
		cachedSnakeAward = 0;
		overlays.AddMoneyAward(cachedSnakeAward);
		overlays.CheckAchievements();		
		ServerLog.LogSnakeBitten(Persistent.GetMoney());
	}
	public void SnakeChicken(){
		overlays.SnakeChicken();
		overlays.AddMoneyAward(0);
		overlays.CheckAchievements();
		ServerLog.LogSnakeChicken(Persistent.GetMoney());
	}
	
	/// <summary>
	/// Negative means no continuation is pending; DelayedContinuePath sets it to zero and Update
	/// counts it down.
	/// </summary>
	private float continueDelay = -1;
	
	
	
	private bool IsComplete(){
		// Running out of paths counts as complete even if the Game does not yet report the level
		// complete.
		if(!feet.HasMorePaths())
			return true;
		return Game.GetInstance().IsLevelComplete(this);
	}
	
	private bool HasLost(){
		return Game.GetInstance().HasLost(this);
	}
	
	private bool touched;
	private Vector2 touchPos;
	
	public void UpdateInput(){
		// Cleared first so that a pressed overlay button or a modal overlay leaves the player
		// untouched for this frame; touchPos then keeps its previous value.
		touched = false;
		overlays.TryCheckButtons();
		if(overlays.IsPressingButton())
			return;
		if(overlays.IsModal())
			return;
		
		Game game = Game.GetInstance();
		
		touched = game.IsTouched();
		touchPos = game.TouchPosition();
	}
	
	public bool IsTouched(){
		return touched;
	}
	
	public Vector2 TouchPosition(){
		return touchPos;
	}
	
	void Update () {
		encounterResetTimer += Time.deltaTime;
		UpdateSearchAudioVolume();
		UpdateInput();
		
		// A delay of 0 becomes negative after one subtraction, so ContinuePath runs on the next
		// frame rather than inside the call that requested it.
		if(continueDelay < 0)
			return;
		continueDelay -= Time.deltaTime;
		if(continueDelay < 0)
			ContinuePath();
	}
	
	public int GetPoints(){
		return Game.GetInstance().GetAccumulatedScore();
	}
	
	private SnakeEvent encounter;
	public SnakeEvent GetEncounter(){
		return encounter; 
	}
	public void Encounter(SnakeEvent encounter){
		this.encounter = encounter;
		
		//Disable automatic sound effect cycling.
		if(ambientEffect != null) ambientEffect.cycleAutomaticly = false;
	}
	
	/// <summary>
	/// Seconds since ResetEncounterAlpha; SetEncounterAlpha sets it to negative infinity, which
	/// adding deltaTime never changes, so the dimmed value holds until a reset.
	/// </summary>
	private float encounterResetTimer;
	private float encounterAlpha = 1f;
	
	public float GetEncounterAlpha(){
		float kAlpha = 0.25f;
		
		// With the timer at negative infinity this clamps to 0 and returns encounterAlpha; after a
		// reset it reaches 1 in 0.25 s, e.g. 0.125 s after reset with encounterAlpha 0.2 gives
		// 0.6.
		float alpha = Mathf.Clamp01(encounterResetTimer/kAlpha);
		
		return Mathf.Lerp(encounterAlpha, 1, alpha);
	}
	public void SetEncounterAlpha(float alpha){
		encounterResetTimer = float.NegativeInfinity;
		encounterAlpha = alpha;
		UpdateSearchAudioVolume();
	}
	public void ResetEncounterAlpha(){
		encounterResetTimer = 0f;
		UpdateSearchAudioVolume();
	}
	private void UpdateSearchAudioVolume(){
		float kSeconds = 0.5f;
		float alpha = Mathf.Clamp01(encounterResetTimer/kSeconds);
		// Audio recovers over 0.5 s: with encounterAlpha 0.2, 0.25 s after reset alpha is 0.6,
		// giving music volume 0.6 and loop volume 0.52.
		alpha = Mathf.Lerp(encounterAlpha, 1, alpha);

		if(ambientMusic != null) ambientMusic.volume = Mathf.Lerp(0, 1, alpha);
		if(ambientLoop != null) ambientLoop.volume = Mathf.Lerp(0.4f, 0.6f, alpha);
	}
	
	public void ContinueSnakeOverlay(){
		// Loss is checked before completion, so losing on the last path still ends the level as
		// lost.
		if(HasLost()) BeginEndLevelLose();
		else if(IsComplete()) BeginEndLevelWin();
		else DelayedContinuePath();
	}
	private void DelayedContinuePath(){
		continueDelay = 0f;
	}
	
	/// <summary>
	/// Clears the encounter and turns automatic ambient effect cycling back on, undoing what
	/// Encounter switched off.
	/// </summary>
	private void ContinuePath(){
		encounter = null;
		
		feet.ContinuePath();
		
		//Enable automatic sound effect cycling.
		if(ambientEffect != null) ambientEffect.cycleAutomaticly = true;
	}
	public void PreparePath(){
		feet.PreparePath();
	}
	
	public void CompleteEndLevelLost(){
		overlays.FadeToMainMenu();		
	}
	
	public void CompleteEndLevelWon(){
		overlays.FadeToNextLevel();		
	}
	
	private void BeginEndLevelWin(){
		Game.GetInstance().EndLevelWin();
		overlays.LevelWon();
		Game game = Game.GetInstance();			
		int award = game.LevelCompletedMoneyAward();
		overlays.AddMoneyAward(award);
		overlays.CheckAchievements();
		ServerLog.LogLevelWon(award);		
	}
	private void BeginEndLevelLose(){
		Game.GetInstance().EndLevelLose();
		overlays.LevelLost();
		overlays.AddMoneyAward(0);
		overlays.CheckAchievements();		
		ServerLog.LogLevelLost();
	}
	
	/// <summary>
	/// Moves the player along the level's paths; PlayerControl asks it whether paths remain and
	/// tells it to prepare and continue.
	/// </summary>
	public abstract class Walker : MonoBehaviour {
		
		public abstract bool HasMorePaths();
		public abstract void ContinuePath();
		public abstract void PreparePath();
	}
}
