/*
 * Runs one creature encounter: it fades in and out, measures how near the player's touch is to its
 * head, and steps a per-frame state machine from Sleeping through Waiting, Ready and Begun into
 * timed attacks or scares, ending in a bite, a dodge, or a lost retry when the touch is lifted.
 * Update drives everything in a fixed order: opacity and fight-loop volume first, then, only while
 * fully opaque and before combat ends, creature logic, heartbeat and smoothed provokation.
 * Subclasses supply rendering, animations and the fight loop, and must register the animation
 * being waited on through WaitForAnimation, because the state waits and the reaction-delay maths
 * read it. Outcomes go to PlayerControl, and the score comes from the risk value times a
 * multiplier picked by the retries used. Heart plays a two-part heartbeat whose pace and volume
 * follow that risk.
 */
using UnityEngine;

public abstract class Creature : MonoBehaviour
{
	/// <summary>
	/// Counts flees that cost a retry, capped for indexing by GetMultiplierIndex; one flee past the
	/// maximum ends the encounter, so GetRetriesLeft can reach -1.
	/// </summary>
	private int retriesUsed;

	public Transform head;
	public Transform cameraAnchor;

	public Animation snakeAni;
	public PlayerControl player;
	public AudioSource approximationLoop;
	public Heart heart;

	/// <summary>
	/// One multiplier per retry level; with five entries GetMaxRetries is 4, so the fifth costly
	/// flee triggers PlayerEscaped.
	/// </summary>
	public float[] multipliers = new float[]{ 2, 1.5f, 1, 0.5f, 0.1f };

	public int riskPointBonus = 100;
	public int typeid = -1;

	private RiskType riskType = RiskType.SmoothedProvokation;
	public float scareProbability = 0.5f;

	public float scareThreshold = 0.3f;
	public float attackDurationMin = 0.25f;
	public float attackDurationMax = 1f;

	private static float annoyanceInitial = 0f;
	private float annoyance;
	protected float provokation;
	protected float attackDuration;

	protected float awakeTime;
	protected float survivalTime;
	/// <summary>
	/// Negative infinity marks an event that has not happened; adding deltaTime in Update leaves it
	/// unchanged, so these timers only run after being set to 0.
	/// </summary>
	private float bittenTimer = float.NegativeInfinity;
	private float reachedTimer = float.NegativeInfinity;
	private float approachedTimer = float.NegativeInfinity;

	/// <summary>
	/// Annoyance grows by 0.1 * provokation^2 + 0.05 per second and never drops below 0.1; at
	/// provokation 1 that is 0.15 per second.
	/// </summary>
	private static float annoyanceGrowthProvokationDegree = 2;
	private static float annoyanceGrowthProvokationCoefficient = 0.1f;
	private static float annoyanceGrowthBaseRate = 0.05f;
	private static float annoyanceFadeDuration = 0.5f;
	private static float annoyanceMinimum = 0.1f;

	public bool debug;
	public bool checkRelease;
	private bool pressed;
	private Vector2 touchPos = Vector2.zero;

	/// <summary>
	/// Thresholds act as fractions of the waited animation's length, as ComputeReactionDelay shows;
	/// 1 means the attack animation's end.
	/// </summary>
	private static float attackThreshold = 1;
	/// <summary>
	/// The tenth action is always an attack, whatever the scare chance.
	/// </summary>
	private static int maxNumActions = 10;

	private static float initialActionDelay = 2.5f;
	private static float punishmentDelay = 0.25f;
	private static float actionDelayMin = 3;
	private static float actionDelayMax = 5;

	private static float smoothProvokationScalingUp = 0.75f;
	private static float smoothProvokationScalingDown = 0.5f;
	private static float aggravasionDelay = 1.5f;

	/// <summary>
	/// Touch distances, as fractions of the screen's shorter side, that map to accuracy 1 and 0.
	/// </summary>
	private static float accuracyDistMin = 0.25f;
	private static float accuracyDistMax = 0.6f;

	private State curState = State.Sleeping;
	protected AnimationState waitingAnimation;

	private float opacity = 1f;
	private bool touched;
	protected bool combatEnded;
	protected bool destroyAfterFade;
	private float opacitySpeed;

	private float smoothedProvokation;
	private float oldAggravation;
	private float aggravationCooldown;

	private float actionCooldown;
	protected int numActions;
	/// <summary>
	/// NaN means no reaction has been measured yet; it is reset on entering Ready.
	/// </summary>
	private float reactionDelay;

	public int GetRetriesLeft()
	{
		return GetMaxRetries() - retriesUsed;
	}

	private int GetMaxRetries()
	{
		return multipliers.Length - 1;
	}

	/// <summary>
	/// Resets all per-encounter state and leaves the creature Sleeping until Wakeup; the player is
	/// found in the scene when not assigned, and Heart takes its sounds from it.
	/// </summary>
	public virtual void Spawn()
	{
		if(debug)
			Debug.Log("Spawn: " + gameObject.name);

		gameObject.SetActiveRecursively(true);
		destroyAfterFade = false;

		Reveal();

		if(player == null)
			player = FindObjectOfType(typeof(PlayerControl)) as PlayerControl;
		
		if(player == null)
			Debug.LogError("No player found!");

		heart = new Heart(player);

		if(approximationLoop != null)
			approximationLoop.enabled = true;

		combatEnded = false;
		curState = State.Sleeping;
		waitingAnimation = null;

		numActions = 0;
		awakeTime = 0;
		survivalTime = 0;
		// The first action also waits for initialActionDelay of awake time, so it comes after
		// whichever is later.
		actionCooldown = Random.Range(actionDelayMin, actionDelayMax);

		retriesUsed = 0;
		provokation = 0;
		annoyance = annoyanceInitial;
		smoothedProvokation = 0;
		oldAggravation = 0;
		reachedTimer = float.NegativeInfinity;

		pressed = false;
	}

	public void Remove()
	{
		Debug.Log("Removing creature: " + this);

		gameObject.SetActiveRecursively(false);

		if(approximationLoop != null)
			approximationLoop.enabled = false;
	}

	/// <summary>
	/// Fades at 1 per second once retries are exhausted, else 2, so 1 s or 0.5 s from full opacity;
	/// UpdateOpacity then destroys or deactivates.
	/// </summary>
	public void FadeAway(bool destroy)
	{
		if(debug)
			Debug.Log("Fade away creature: " + this);

		opacitySpeed = retriesUsed > GetMaxRetries() ? -1 : -2;
		destroyAfterFade = destroy;
	}

	public void Reveal()
	{
		opacitySpeed = 0;
		opacity = 1;
		SetOpaque();
	}

	/// <summary>
	/// Zero speed means no fade is running; Reveal is what stops a fade, as opacity is never
	/// clamped back.
	/// </summary>
	private void UpdateOpacity()
	{
		if(opacitySpeed == 0)
			return;

		opacity += opacitySpeed * Time.deltaTime;

		if(opacity >= 1)
			SetOpaque();
		else
			SetTransparent(new Color(1, 1, 1, Mathf.Clamp01(opacity)));

		// Reaching zero removes or destroys the object, and an inactive object gets no further
		// Update calls.
		if(opacity <= 0)
		{
			if(approximationLoop != null)
				approximationLoop.enabled = false;

			if(destroyAfterFade)
				Destroy();
			else
				Remove();
		}
	}

	private void Destroy()
	{
		transform.parent = null;		
		GameObject.DestroyObject(gameObject);
	}

	/// <summary>
	/// Timers, opacity and volume update even while fading, but touch input and all simulation need
	/// opacity exactly 1, which Reveal sets.
	/// </summary>
	void Update()
	{
		approachedTimer += Time.deltaTime;
		reachedTimer += Time.deltaTime;

		UpdateOpacity();
		AdjustFightloopVolume();

		if(opacity != 1)
			return;

		touched = player.IsTouched();
		touchPos = player.TouchPosition();

		if(curState == State.Bitten)
			bittenTimer += Time.deltaTime;

		// Records the reaction delay once, on the first frame after a bite with the finger lifted;
		// the NaN check keeps it from being overwritten.
		if(curState == State.Bitten && float.IsNaN(reactionDelay) && !touched)
			reactionDelay = ComputeReactionDelay();

		// After combat ends the bite timer and reaction capture above keep running, but the
		// creature logic stops.
		if(combatEnded)
			return;

		SimulateCreature();
		SimulateHeartbeat();
		UpdateSmoothedProvokation();
	}

	private void SimulateHeartbeat()
	{
		// awakeTime only grows once the creature has left Sleeping, so the heart stays silent
		// before Wakeup.
		if(awakeTime <= 0)
			return;
		heart.Simulate(GetRiskAlpha());
	}
	
	public float GetTimeBitten()
	{
		return bittenTimer;
	}

	public float GetTimeReached()
	{
		return reachedTimer;
	}

	public float GetTimeApproached()
	{
		return approachedTimer;
	}

	/// <summary>
	/// Volume is (0.2 + 0.8 * (1 - scareChance)) * reached ramp * opacity; with scare chance 0.5,
	/// reached over 1/3 s ago and fully opaque, that gives 0.6. Before Reached the
	/// negative-infinite timer clamps the ramp to 0.
	/// </summary>
	private void AdjustFightloopVolume()
	{		
		if(GetFightLoop() == null)
			return;

		float scareChance = ScareChance();
		float scareAlpha = Mathf.Clamp01(1f - scareChance);
		float reachedAlpha = Mathf.Clamp01(reachedTimer * 3);
		float openness = Mathf.Clamp01(opacity);

		float baseVolume = 0.2f;
		float scaleFactor = baseVolume + (1f - baseVolume) * scareAlpha;
		float intensity = scaleFactor * reachedAlpha * openness;

		GetFightLoop().volume = intensity;
	}

	/// <summary>
	/// Each WaitForState check ends the frame while its state holds, so later steps run only in
	/// later states. Release is checked first so lifting the finger overrides everything.
	/// Provokation, annoyance and survivalTime advance only after Ready gives way to combat.
	/// </summary>
	private void SimulateCreature()
	{
		if(CheckPlayerRelease())
			return;
		
		if(curState == State.Sleeping)
			return;

		awakeTime += Time.deltaTime;

		if(WaitForStateWaiting())
			return;

		SimulateReady();

		if(WaitForStateReady())
			return;

		UpdateProvokation();
		UpdateAnnoyance();

		survivalTime += Time.deltaTime;

		if(WaitForStateAttacking())
			return;

		UpdateAttackDuration();
		SimulateBehaviour();
		SimulateAggravation();

		if(WaitForStateScared())
			return;

		SimulateAction();
	}

	private void UpdateAnnoyance()
	{
		float alpha = annoyanceGrowthProvokationCoefficient;
		float increase = alpha * Mathf.Pow(provokation, annoyanceGrowthProvokationDegree);
		annoyance += increase * Time.deltaTime;

		annoyance += annoyanceGrowthBaseRate * Time.deltaTime;
		annoyance = Mathf.Max(annoyance, annoyanceMinimum);
	}

	private void UpdateProvokation()
	{
		// Provokation is frozen during an attack so the risk shown does not follow the finger
		// while it plays.
		if(curState == State.Attacked)
			return;
		if(curState == State.Waiting)
			return;

		float accuracy = ComputeAccuracy();
        provokation = Mathf.Clamp01(accuracy);
	}

	/// <summary>
	/// Edge detection: pressed follows touched only while checking is on, and a release fires in
	/// any state.
	/// </summary>
	private bool CheckPlayerRelease()
	{
		if(!checkRelease)
			return false;

		bool wasPressed = pressed;
		pressed = touched;
		
		if(wasPressed && !pressed) // detect release
		{
			if(debug)
				Debug.Log("Player release!");

			PlayerRelease();
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Lifting during an attack is a dodge only once the animation has passed the scare threshold
	/// point; earlier, or in any other state, it counts as fleeing.
	/// </summary>
	private void PlayerRelease()
	{
		if(curState == State.Attacked && ComputeReactionDelay() >= 0)
			PlayerDodged();
		else
			PlayerFled();
		provokation = 0;
    }

	/// <summary>
	/// Waiting holds until Reached has set reachedTimer and the waited animation has finished, then
	/// enters Ready with the bite, survival and reaction values reset.
	/// </summary>
	private bool WaitForStateWaiting()
	{
		if(curState != State.Waiting)
			return false;
		
		if(reachedTimer == float.NegativeInfinity)
			return true;
		
		if(IsWaitingForAnimation(1f) == false)
		{
			bittenTimer = 0;
			survivalTime = 0;
			reactionDelay = float.NaN;
			curState = State.Ready;
			waitingAnimation = null;
			return false;
		}

		return true;
	}

	/// <summary>
	/// Ready holds until the player touches, which begins combat in the same frame.
	/// </summary>
	private bool WaitForStateReady()
	{
		if(curState != State.Ready)
			return false;

		if(touched == false)
			return true;
		
		BeginCombat();
		return false;
	}

	/// <summary>
	/// If the attack animation reaches attackThreshold without a release, the player is bitten.
	/// </summary>
	private bool WaitForStateAttacking()
	{
		if(curState != State.Attacked)
			return false;
		
		SimulateAttack();
		
		if(IsWaitingForAnimation(attackThreshold) == false)
			PlayerAttacked();

		return true;
	}

	/// <summary>
	/// When the scare animation reaches scareThreshold the creature returns to Begun.
	/// </summary>
	private bool WaitForStateScared()
	{
		if(curState != State.Scared)
			return false;
		
		SimulateScare();
		
		if(IsWaitingForAnimation(scareThreshold) == false)
			StopScare();

		return true;
	}

	protected virtual void StopScare()
	{
		curState = State.Begun;

		// Speed 0 freezes the scare animation where it stopped.
		if(waitingAnimation != null)
			waitingAnimation.speed = 0;
	}

	protected virtual void BeginCombat()
	{
		curState = State.Begun;
	}

	/// <summary>
	/// Starts the fight loop and the reached timer, which WaitForStateWaiting needs before it can
	/// leave Waiting.
	/// </summary>
	public void Reached()
	{
		if(debug)
			Debug.Log("Creature reached!");

		if(GetFightLoop())
			GetFightLoop().Play();

		if(approximationLoop != null)
			approximationLoop.enabled = false;
		
		reachedTimer = 0;
	}

	/// <summary>
	/// An exponential follower of provokation: 0.75 per second when rising, 0.5 when falling,
	/// doubled at awakeTime 0 and easing to 1x by 2 s. At awakeTime 1 the rising rate is 1.125, so
	/// from 0 toward 1 with dt 0.02 it moves to 0.0225.
	/// </summary>
	private void UpdateSmoothedProvokation()
	{
		if(riskType != RiskType.SmoothedProvokation)
			return;

		if(combatEnded)
			return;
		
		float slowDownFactor = 2;
		float curvePos = awakeTime / slowDownFactor;
		float curve = 1f + Mathf.Clamp01(1 - curvePos);
		float scaling =  provokation > smoothedProvokation ? curve * smoothProvokationScalingUp : curve * smoothProvokationScalingDown;
		float dt = Time.deltaTime;
		
		smoothedProvokation *= 1 - scaling * dt;
		smoothedProvokation += provokation * scaling * dt;
	}
	
	/// <summary>
	/// Samples provokation every 1.5 s and calls the hook on a rise; adding the delay rather than
	/// resetting keeps the period steady despite frame overshoot.
	/// </summary>
	protected virtual void SimulateAggravation()
	{
		aggravationCooldown -= Time.deltaTime;

		if(aggravationCooldown > 0)
			return;

		aggravationCooldown += aggravasionDelay;

		float aggravation = provokation;

		if(aggravation > oldAggravation)
			AggravationIncreased();

		oldAggravation = aggravation;
	}

	protected virtual void AggravationIncreased()
	{}

	/// <summary>
	/// After 2.5 s awake, one action per 3 to 5 s; it attacks when a random draw exceeds the scare
	/// chance, so a chance of 0.25 attacks about 75% of the time.
	/// </summary>
	private void SimulateAction()
	{
		if(awakeTime < initialActionDelay)
			return;
		
		actionCooldown -= Time.deltaTime;

		if(actionCooldown <= 0)
		{
			float cooldown = Random.Range(actionDelayMin, actionDelayMax);
			actionCooldown += cooldown;
			numActions++;
			
			bool randomAttack = Random.Range(0f, 1f) > ScareChance();
			bool tooManyActions = numActions >= maxNumActions;
			bool shouldAttack = randomAttack || tooManyActions;

			if(shouldAttack)
			{
				Attack();
			}
			else
				Scare();
		}
	}

	public float GetHeartbeatValue()
	{
		return heart.GetHeartbeatValue();
	}

	public float GetAwakeTime()
	{
		return awakeTime;
	}

	protected virtual void Attack()
	{
		if(debug)
			Debug.Log("Attack!");
			
		curState = State.Attacked;
	}
	
	protected virtual void Scare()
	{
		if(debug)
			Debug.Log("Scare!");

		curState = State.Scared;
	}
	
	#region Simulation

	/// <summary>
	/// Compares in screen pixels: the head is projected by the main camera, and touchPos comes from
	/// PlayerControl.
	/// </summary>
	private float ComputeAccuracy()
	{
		Vector3 headPos = Camera.main.WorldToScreenPoint(head.position);
		return AccuracyOf(headPos, touchPos);
	}

	/// <summary>
	/// Distance is scaled by the screen's shorter side and mapped linearly so 0.25 gives 1 and 0.6
	/// gives 0, going above 1 or below 0 outside that; a 432 px gap on a 1080 px side is 0.4,
	/// giving about 0.571.
	/// </summary>
	private float AccuracyOf(Vector3 origin, Vector2 pos)
	{
		float screenRadius = Mathf.Min(Screen.width, Screen.height);
		float distX = (pos.x - origin.x) / screenRadius;
		float distY = (pos.y - origin.y) / screenRadius;
		float dist = new Vector2(distX, distY).magnitude;

		float distMin = accuracyDistMin;
		float distMax = accuracyDistMax;
		return 1 - (dist - distMin) / (distMax - distMin);
	}

	#endregion

	#region Sound

	protected void TryPlaySound(SoundSource sound)
	{
		if(sound != null)
			sound.PlayAudio();
	}

	protected void TryPlaySound(AudioSource sound)
	{
		if(sound != null)
			sound.Play();
	}

	#endregion

	/// <summary>
	/// Needed before anything runs: Sleeping makes SimulateCreature return at once.
	/// </summary>
	public virtual void Wakeup()
	{
		approachedTimer = 0;
		curState = State.Waiting;
	}
	
	public enum State
	{
		Sleeping, Waiting, Ready, Begun, Attacked, Scared, Bitten, Caught
	}

	public enum RiskType
	{
		Provokation, Annoyance, SmoothedProvokation
	}

	#region Misc

	public int GetMultiplierIndex()
	{
		return Mathf.Min(retriesUsed, GetMaxRetries());
	}
	
	/// <summary>
	/// Resetting reachedTimer drives the fight-loop volume ramp back to 0.
	/// </summary>
	protected virtual void CombatEnded()
	{
		if(debug)
			Debug.Log("Combat ended!");
		
		combatEnded = true;

		if(GetFightLoop())
			GetFightLoop().Stop();
		
		reachedTimer = float.NegativeInfinity;
	}

	private void PlayerWin()
	{
		player.SnakeWin(this);
		CombatEnded();
	}

	private void PlayerEscaped()
	{
		player.SnakeEscaped(this);
		CombatEnded();
	}
	
	private void PlayerBitten()
	{
		player.SnakeBitten(this);
		CombatEnded();
	}
	
	/// <summary>
	/// The Bitten state makes Update start the bite timer and capture the reaction delay.
	/// </summary>
	private void PlayerAttacked()
	{
		curState = State.Bitten;
		PlayerBitten();
	}

	/// <summary>
	/// Always returns the creature to Waiting; a release within 0.25 s of combat starting costs
	/// nothing, otherwise a retry is used and exceeding the maximum ends the encounter.
	/// </summary>
	public void PlayerFled()
	{
		ReturnCreatureState();
		
		if(survivalTime < punishmentDelay)
			return;

		retriesUsed++;
		
		if(retriesUsed > GetMaxRetries())
			PlayerEscaped();
		else
			player.SnakeChicken();
	}

	protected virtual void ReturnCreatureState()
	{
		if(curState != State.Sleeping)
			curState = State.Waiting;
	}
	
	public void SetCheckRelease(bool check)
	{
		checkRelease = check;
	}
	
	public float GetReactionDelay()
	{
		return reactionDelay;
	}

	/// <summary>
	/// Real seconds since the animation passed the scareThreshold point: length 2 s, speed 1,
	/// threshold 0.3 puts it at 0.6 s, so time 0.9 gives 0.3. waitingAnimation must be set, and a
	/// negative result means before that point.
	/// </summary>
	public float ComputeReactionDelay()
	{
		float elapsed = waitingAnimation.time;
		float length = waitingAnimation.length;
		float speed = waitingAnimation.speed;

		float threshold = scareThreshold * length / speed;
		float realTimer = elapsed / speed;

		return realTimer - threshold;
	}

	/// <summary>
	/// The window between the scare and attack points: (1 - 0.3) * 2 s / speed 1 = 1.4 s.
	/// </summary>
	public float MaximumReactionDelay()
	{
		float length = waitingAnimation.length;
		float speed = waitingAnimation.speed;
		
		float scareThres = scareThreshold * length / speed; 
		float attackThres = attackThreshold * length / speed; 
		
		return attackThres - scareThres;
	}

	private void PlayerDodged()
	{
		curState = State.Caught;
		reactionDelay = ComputeReactionDelay();

		PlayerWin();
    }
	
	#region Scores

	public int GetNumberOfMultipliers()
	{
		return multipliers.Length;
	}

	public float GetScoreMultiplier(int index)
	{
		return multipliers[index];
	}

	public float GetScoreMultiplier()
	{
		int index = GetMultiplierIndex();
		return multipliers[index];
	}
	
    /// <summary>
    /// Earned points over the best possible (risk 1, first multiplier), clamped and scaled: bonus
    /// 100, risk 0.5, multiplier 1 gives 50 of 200, so 40 max money yields 10.
    /// </summary>
    public int ComputeMoneyAward(int maxMoneyAward)
    {
        var fullPoints = ComputeFullPointAward();
        var maxAward = ComputeMaxPointAward();
        var totalPointRatio = fullPoints / maxAward;
        var totalPointRatioScaled = Mathf.Clamp01(totalPointRatio);

        return Mathf.FloorToInt(totalPointRatioScaled * maxMoneyAward);
    }

	public float ComputePointAwardRatio()
	{
        return ComputeFullPointAward() / ComputeMaxPointAward();
    }

    private float ComputeMaxPointAward()
    {
		float multiplier = multipliers[0];
        return ComputePointAward(1, multiplier);
    }
    
    public float ComputeFullPointAward()
    {
        float risk = GetRiskAlpha();
		float multiplier = GetScoreMultiplier();

        return ComputePointAward(risk, multiplier);
    }

	/// <summary>
	/// Rounds bonus times risk before multiplying, so fractional multipliers can give fractions,
	/// such as 47 * 0.5 = 23.5.
	/// </summary>
	public float ComputePointAward(float risk, float multiplier)
	{
		return Mathf.RoundToInt(riskPointBonus * risk) * multiplier;
	}

	#endregion

	public int GetCreatureTypeId()
	{
		return typeid;
	}

	/// <summary>
	/// Annoyance lowers the chance: 0.5 / (1 + 0.1) is about 0.455.
	/// </summary>
	private float ScareChance()
	{
		float annoy = FadedAnnoyance();
		return scareProbability / (1 + annoy);
	}

	public float GetRiskAlpha()
	{
		// riskType is only ever set at its declaration, so smoothed provokation is what is
		// returned here.
		if(riskType == RiskType.Provokation)
			return provokation;
		else if(riskType == RiskType.Annoyance)
			return annoyance;
		else if(riskType == RiskType.SmoothedProvokation)
			return smoothedProvokation;
		
		Debug.LogError("Not implemented, using default bar value.");
		return 0.5f;

	}

	/// <summary>
	/// For smoothed risk the target is the raw provokation the smoothed value moves toward.
	/// </summary>
	public float GetRiskTarget()
	{
		if(riskType == RiskType.SmoothedProvokation)
			return provokation;
		return GetRiskAlpha();
	}
	
	/// <summary>
	/// During the first 0.5 s of survival, annoyance blends up from max(0, 0.1) = 0.1, so a new
	/// round starts near the base scare chance.
	/// </summary>
	private float FadedAnnoyance()
	{
		if(annoyanceFadeDuration <= 0)
			return annoyance;
		
		float f = Mathf.Clamp01(survivalTime / annoyanceFadeDuration);
		float initialAnnoyance = Mathf.Max(annoyanceInitial, annoyanceMinimum);
		float fadedAnnoyance = Mathf.Lerp(initialAnnoyance, annoyance, f);

		return fadedAnnoyance;
	}

	private void UpdateAttackDuration()
	{
		// Ranges from 1 s at risk 0 down to 0.25 s at risk 1.
		attackDuration = Mathf.Lerp(attackDurationMax, attackDurationMin, GetRiskAlpha());
	}

	#endregion

	#region Animation
	
	/// <summary>
	/// Sets the animation whose progress gates the Waiting, Attacked and Scared states and the
	/// reaction-delay maths.
	/// </summary>
	protected void WaitForAnimation(AnimationState state)
	{
		waitingAnimation = state;
	}

	protected bool AnimationIsPlaying(AnimationState state, float threshold)
	{
		return AnimationUtil.AnimationIsPlaying(state, threshold);
	}

	protected bool IsWaitingForAnimation(float threshold)
	{
		return AnimationUtil.IsWaitingForAnimation(waitingAnimation, threshold);
	}

	#endregion

	protected abstract void SetTransparent(Color color);
	protected abstract void SetOpaque();

	protected abstract void SimulateReady();
	protected abstract void SimulateBehaviour();
	protected abstract void SimulateAttack();
	protected abstract void SimulateScare();

	protected abstract AudioSource GetFightLoop();

	public abstract string GetCreatureBaseTypeName();
}
/// <summary>
/// Cooldown is counted in beat cycles: the first sound waits the split fraction of a cycle, the
/// second the rest. A cycle lasts 0.78 s at risk 0 (about 0.56 s then 0.22 s) and 0.4 s at risk 1
/// (0.3 s then 0.1 s), with volume rising from 0.8 to 1.
/// </summary>
public class Heart
{
	private float heartbeatThumbElapsed = 0;
	private float heartbeatCooldown = 0;
	private bool heartbeatFst = true;

	private AudioSource beatSoundFst;
	private AudioSource beatSoundSnd;

	private static float beatMinDelay = 0.4f;
	private static float beatMaxDelay = 0.78f;
	private static float beatMinSplit = 0.75f;
	private static float beatMaxSplit = 0.7179487f;
	private static float beatMinVolume = 1;
	private static float beatMaxVolume = 0.8f;

	public Heart(PlayerControl player)
	{
		beatSoundFst = player.heartbeatSoundFst;
		beatSoundSnd = player.heartbeatSoundSnd;
	}

	public float GetHeartbeatValue()
	{
		// 1 at the moment of a beat, falling linearly to 0 within 0.15 s.
		return Mathf.Clamp01(1 - heartbeatThumbElapsed / 0.15f);
	}

	public void Simulate(float ra)
	{
		float min = beatMinDelay;
		float max = beatMaxDelay;
		float lerpedDelay = Mathf.Lerp(max, min, ra);
		float beatFreq = 1f / lerpedDelay;
		heartbeatCooldown -= Time.deltaTime * beatFreq;
		heartbeatThumbElapsed += Time.deltaTime;

		if(heartbeatCooldown > 0)
			return;

		float fstDelay = Mathf.Lerp(beatMaxSplit, beatMinSplit, ra);
		float intensity = Mathf.Lerp(beatMaxVolume, beatMinVolume, ra);

		if(heartbeatFst)
		{
			heartbeatCooldown += fstDelay;
			beatSoundFst.volume = intensity;
			beatSoundFst.Play();
		}
		else 
		{
			heartbeatCooldown += 1 - fstDelay;
			beatSoundSnd.volume = intensity;
			beatSoundSnd.Play();
		}
		
		heartbeatFst = !heartbeatFst;
		heartbeatThumbElapsed = 0;
	}
}
