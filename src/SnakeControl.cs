/*
 * Drives one snake creature's animation, mouth, tongue and sounds on top of the Creature state
 * machine. Spawn must run first: it copies the media, collects renderers, initialises animation
 * states and poses, and starts the sleep clip. The Creature base calls the overrides for each
 * phase: wakeup, idle behaviour, aggravation, attack or scare, and return to the standard pose.
 * Mouth timing is shared through mouthOpen and mouthCooldown, which alternate random open and
 * closed intervals.
 */
using UnityEngine;

public class SnakeControl : Creature {

	public SnakeMedia media;
	/// <summary>
	/// Per-snake copy of media, parented to the snake; sounds play from it, while the shader swaps
	/// read the media itself.
	/// </summary>
	protected SnakeMedia mediaInstance;
	
	protected Renderer[] renders;
	protected DynamicPose poses;
	
	public string idleSleepAniName = "Sleep";
	
	//so that we can choose from a selection of wakeup animations.
	public string[] wakeupAniNames = new string[]{"WakeupGroundA", "WakeupGroundB"};
	public string[] idleAwakeAniNames = new string[]{"Idle"};

	public string standardPoseAniName = "StandardPose";
	
	public string toungeAniName = "Tounge";
	public string mouthAniName = "Open";
	
	private AnimationState idleAni;
	
	private bool hasPlayedEndAttack;
	private bool hasPlayedEndScareEffect;
	
	private float toungeCooldown;
	
	static float mouthOpenedDurationMin = 0.1f;
	static float mouthOpenedDurationMax = 0.3f;
	
	
	static float mouthClosedDurationMin = 1f;
	static float mouthClosedDurationMax = 3f;
	private bool mouthOpen = false;
	/// <summary>
	/// Seconds until the mouth next toggles; it is added to rather than reset, so overshoot carries
	/// into the next interval.
	/// </summary>
	private float mouthCooldown;
	
	public override void Spawn (){
		// A snake without its own media falls back to the player's default set.
		if(media == null) media = player.defaultSnakeMedia;
		CreateMediaInstance();
		
		LocateReplacedRenders();
		SnakeAnimations.InitializeAnimations(this, snakeAni);
		poses = snakeAni.GetComponent<DynamicPose>();
		poses.Initialize();
		
		// Gives half a second before the first mouth movement.
		mouthCooldown = 0.5f;
		PlaySleepAnimation();
		base.Spawn();
	}
	
	public override string GetCreatureBaseTypeName(){
		return "Snake";
	}
	
	private void LocateReplacedRenders(){
		renders = GetComponentsInChildren<Renderer>();
	}
	
	protected override void AggravationIncreased(){
		mouthCooldown = 0;
		// Zeroing the cooldown first makes the following close come only after OpenMouth's random
		// 0.1 to 0.3 s interval.
		OpenMouth(0.15f);
	}
	
	protected void Action(float duration){
		// The mouth closes over the full attack duration while the attack clip plays.
		CloseMouth(duration);
		// Resetting these lets SimulateAttack play each end sound once per attack.
		hasPlayedEndAttack = false;
		hasPlayedEndScareEffect = false;
		
		TryPlaySound(mediaInstance.attackStartSound);
		TryPlaySound(mediaInstance.openMouth);
		
		string[] defaultAttackAni = poses.GetDefaultAttackNames();
		string attackAni = AnimationUtil.ScaledAnimation(snakeAni, defaultAttackAni, duration);
		WaitForAnimation(snakeAni[attackAni]);
		snakeAni.CrossFade(attackAni);
		
		if(debug){
			Debug.Log("Normal attack! Attack-Duration: "+attackDuration);
		}
	}
	
	protected override void Attack(){
		base.Attack();
		Action(attackDuration);
	}
	protected override void Scare(){
		base.Scare();
		Action(attackDuration);
	}

	public override void Wakeup(){
		base.Wakeup();
		
		TryPlaySound(mediaInstance.wakeupSound);
		
		mediaInstance.scareEffectSoundWakeup.Play(22050);
		
		PlayWakeupAnimation();
	}
	
	protected override void SimulateReady(){
		SimulateTounge();
	}
	
	protected override void SimulateBehaviour(){
		SimulateIdle();
		SimulateMouth();
	}
	
	protected override void SimulateAttack(){
		AnimationState animState = waitingAnimation;
		// Real playback time; a clip 1 s long at speed 1 gives finish fraction 0.8 and scare
		// fraction 0.72, so the bite sound starts before the end sound.
		float actualAnimationDuration = animState.length/animState.speed;
		
		float secondsBeforeEnd = 0.2f;
		float finishFraction = 1 - secondsBeforeEnd/actualAnimationDuration;
		
		if(!IsWaitingForAnimation(finishFraction))
			if(!hasPlayedEndAttack){
				TryPlaySound(mediaInstance.attackEndSound);
				
				hasPlayedEndAttack = true;
		}
		
		
		float secondsBeforeScare = 0.28f;
		float scaringFraction = 1 - secondsBeforeScare/actualAnimationDuration;
		
		if(!IsWaitingForAnimation(scaringFraction))
			if(!hasPlayedEndScareEffect){
				TryPlaySound(mediaInstance.scareEffectSoundBite);
				
				hasPlayedEndScareEffect = true;
		}
		
	}
	
	protected override void StopScare(){
		base.StopScare();
		snakeAni.CrossFade(idleAni.name); //this might be racy!
	}
	
	private void SimulateIdle(){
		if(idleAni && AnimationIsPlaying(idleAni,1f))
			return;
		
		string nextIdleAni = AnimationUtil.RandomAnimation(idleAwakeAniNames);
		
		// True only when an idle clip was already set and a different one is picked; the new clip
		// then starts at a random point.
		bool wasStarted = idleAni && !idleAni.name.Equals(nextIdleAni);
		
		idleAni = snakeAni[nextIdleAni];
		
		snakeAni.CrossFade(nextIdleAni,0.5f);
		
		if(wasStarted) {
			idleAni.normalizedTime = Random.Range(0, 1f);
			Debug.Log("Idle animation updated: "+idleAni.normalizedTime);
		}
	}
	
	protected override void SimulateScare(){ 
	}
	
	protected override void ReturnCreatureState(){
		base.ReturnCreatureState();
		CrossFadeToStandardPoseAnimation();
		
		CloseMouth(0.15f);
	}
	
	protected override void CombatEnded(){
		base.CombatEnded();
		
		if(snakeAni[toungeAniName] != null)
			snakeAni[toungeAniName].speed = 0;
	}
	
	protected override void SimulateAggravation(){
		if(snakeAni[mouthAniName] != null){
			// Aggravation is skipped while the mouth clip is between its ends, so it never
			// interrupts a mouth movement.
			float time = snakeAni[mouthAniName].normalizedTime;
			
			bool midMotion = time > 0 && time < 1;
			
			if(midMotion) return;
		}
		
		base.SimulateAggravation();
	}
	
	private void SimulateTounge(){
		if(snakeAni[toungeAniName] == null)
			return;
		
		AnimationState state = snakeAni[toungeAniName];
		
		if(AnimationIsPlaying(state, 2))
			return;
		
		// Rewound and disabled every frame the tongue is not playing, so the next Play starts from
		// the beginning.
		state.normalizedTime = 0; //we don't know default offset.
		state.enabled = false;
		
		toungeCooldown -= Time.deltaTime;
		if(toungeCooldown > 0)
			return;
		
		// Adds a random 0 to 1.5 s pause before the next flick.
		toungeCooldown += Random.Range(0f, 1.5f);
		
		snakeAni.Play(toungeAniName);
	}
	
	private void SimulateMouth(){
		if(snakeAni[mouthAniName] != null){
			float time = snakeAni[mouthAniName].normalizedTime;
			
			bool midMotion = time > 0 && time < 1;
			
			if(midMotion) return;
		}
		
		// Only the closed interval speeds up with provokation, up to twice as fast; provokation
		// 0.5 gives speedup 1.5 and a 0.1 s movement.
		float speedup = mouthOpen ? 1 : Mathf.Lerp(1, 2, provokation);
		
		mouthCooldown -= speedup * Time.deltaTime;
		if(mouthCooldown > 0)
			return;
		
		if(mouthOpen)
			CloseMouth(0.15f/speedup);
		else
			OpenMouth(0.15f/speedup);
		

	}
	
	private void OpenMouth(float duration){
		if(debug) Debug.Log("Open mouth!");
		
		TryPlaySound(mediaInstance.openMouth);
		
		AnimationState state = snakeAni[mouthAniName];
		
		if(state == null) return;
		
		float prevTime = state.normalizedTime;
		// Clamping at 0 lets an opening play forward from the closed end; a speed of 1/duration
		// covers the clip in duration seconds.
		state.normalizedTime = Mathf.Max(prevTime, 0);
		state.normalizedSpeed = 1/duration;
		state.enabled = true;
		state.weight = 1;
		
		mouthOpen = true;
		
		float lower = mouthOpenedDurationMin;
		float upper = mouthOpenedDurationMax;
		
		float delta = Random.Range(lower, upper);
		mouthCooldown += delta;
	}
	
	private void CloseMouth(float duration){
		if(debug) Debug.Log("Close mouth!");
		
		AnimationState state = snakeAni[mouthAniName];
		
		if(state == null) return;
		
		float prevTime = state.normalizedTime;
		// Negative speed plays the clip backward toward closed, from no further than its open end.
		state.normalizedTime = Mathf.Min(prevTime, 1);
		state.normalizedSpeed = -1/duration;
		state.enabled = true;
		state.weight = 1;
		
		mouthOpen = false;
		
		float lower = mouthClosedDurationMin;
		float upper = mouthClosedDurationMax;
		
		float delta = Random.Range(lower, upper);
		mouthCooldown += delta;
	}
	
	private void CrossFadeToStandardPoseAnimation(){
		if(snakeAni[standardPoseAniName] != null){
			snakeAni.CrossFade(standardPoseAniName);
		} else {
			Debug.LogError("Could not crossfade to standardPoseAniName: "+standardPoseAniName);	
		}
	}
	
	private void PlaySleepAnimation(){
		if(snakeAni[idleSleepAniName] != null){
			if(debug) Debug.Log("Playing idleSleepAniName: " +idleSleepAniName);
			snakeAni[idleSleepAniName].wrapMode = WrapMode.ClampForever;
			
			snakeAni.Play(idleSleepAniName);
			
		} else {
			Debug.LogError("Could not play idleSleepAniName: "+idleSleepAniName);
		}
	}
	
	private void PlayWakeupAnimation(){
		string wakeupAni = AnimationUtil.RandomAnimation(wakeupAniNames);
		if(snakeAni[wakeupAni] != null){
			if(debug) Debug.Log("Crossfading to wakeupAniName: "+wakeupAni);
			
			WaitForAnimation(snakeAni[wakeupAni]);
			snakeAni.CrossFade(wakeupAni);
			
		} else {
			Debug.LogError("Could not crossfade to wakeupAniName: "+wakeupAni);
		}
	}
	
	
	protected override void SetTransparent(Color color){
		foreach(Renderer render in renders){
			// Accessing material gives each renderer its own material, so colour changes do not
			// affect other snakes sharing the asset.
			render.material.shader = media.transparentShader.shader;
			render.material.color = color;
		}
	}
	protected override void SetOpaque(){
		foreach(Renderer render in renders){
			render.material.shader = media.opaqueShader.shader;
			render.material.color = Color.white;
		}
	}
	
	protected override AudioSource GetFightLoop(){
		return mediaInstance.fightLoop;
	}
	
	private void CreateMediaInstance(){
		// Guards against a second copy if Spawn runs again.
		if(mediaInstance != null) return;
		mediaInstance = Object.Instantiate(media);
		mediaInstance.transform.parent = transform;
		mediaInstance.transform.localPosition = Vector3.zero;
	}
}
