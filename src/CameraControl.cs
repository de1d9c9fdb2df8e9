/*
 * Moves a camera along a looping walk animation in response to touch, and brings it to a stop at
 * encounters placed on that loop. Each frame, Update reads the touch from player and turns it into
 * a speed using one of the SpeedControl schemes. It then plays the animation at that speed, lets
 * it coast to a halt, or eases it onto an encounter that came within eventRange while the walk was
 * slow. ContinuePath restores the camera, removes the earlier critters and spawns successors drawn
 * from the current encounter's snake and spider links. TryDrawCompas draws the crosshair from the
 * same shared touch, speed and tangent fields.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Implements the Walker members HasMorePaths, PreparePath and ContinuePath.
/// </summary>
public class CameraControl : PlayerControl.Walker
{
	// References
	public PlayerControl player;		// references touch input

	// State
	private Vector3 tang = new Vector3(1f,0f,0f);
	/// <summary>
	/// Its normalizedTime is the walk position and keeps growing past 1 under looping, so code
	/// wraps it with Repeat wherever a 0..1 value is needed.
	/// </summary>
	private AnimationState state;
	
	// Tests speed-based animations
	public SpeedControl speedCtrl;

	// Configure sequence
	public bool skipFirst;
	public bool snapToFirst;

	// Setup the speed properties
	public float maxSpeed = 0.05f;
	/// <summary>
	/// Except in Hold mode, DetectEncounter only fires while |speed| is at or below this.
	/// </summary>
	public float stopSpeed = 0.01f;
	/// <summary>
	/// Largest cyclic distance, in normalized animation time, at which an encounter triggers.
	/// </summary>
	public float eventRange = 0.01f;
	/// <summary>
	/// Upper bound in seconds on a Bezier slowdown, also used when the entry velocity is zero.
	/// </summary>
	public float slowDownDuration = 2.5f;
	/// <summary>
	/// Seconds over which SlowDown ramps the speed linearly to zero after release.
	/// </summary>
	public float pauseDuration = 1f;

	// Internal
	private float lastWalkTime = float.NaN;
	private float speed;
	private bool touched;
	
	// Touch Position
	private Vector3 touchPos = Vector3.zero;
	
	// set walk animation
	public Animation walkAnim;
	
	// Path knots
	public Transform curveSamplesRoot;
	/// <summary>
	/// One unit direction per child of curveSamplesRoot, in child order, treated as a closed loop.
	/// </summary>
	private Vector3[] tangents;
	
	// Position of the animation
	public float startPosition;
	
	// Encounters during the walk
	public SnakeEvent encounter;
	
	// Crosshair related
	public Texture2D crosshairRingTex;
	public Texture2D crosshairPrintTex;
	public Texture2D crosshairArrowTex;
	public float crosshairBaseRotation;
	public Color crosshairTintPrint = Color.white;
	public Color crosshairTintNormal = Color.white;
	public Color crosshairTintWarn = Color.red;	
	public Color crosshairTintDanger;

	// Multi Encounters
	public int concurrentEncounters;
	/// <summary>
	/// Null until Start or ContinuePath fills it; Update only detects encounters while it is set.
	/// </summary>
	private SnakeEvent[] encounters;

	// Scary effects
	public OverlayScreen overlays;
	public SoundSource walkSound;
	private float walkSoundCooldown;

	// Keep finger still
	public bool lockFingerPos;

	public bool pauseFingerPrintAnimation;

	/// <summary>
	/// Probability in 0..1 that a draw picks a snake link over a spider link.
	/// </summary>
	public float snakeChance; // for customleven
	private float releasedTime; // for customleven
	private float pressedTime;  // for customleven

	// Approaching Encounter
	private bool encountering;
	/// <summary>
	/// While true, ContinuePath picks one successor whose hangPos is false instead of
	/// concurrentEncounters of them.
	/// </summary>
	private bool firstPath = true;
	private float encounterDst;
	private float encounterAcc;
	private float encounterPos;
	private float encounterVel;
	private float encounterDur;
	private bool encounterReached;
	private LinePath.BezierCurve encounterCurve;
	/// <summary>
	/// Stays None until the first encounter; ContinuePath checks for BezierSpace to restore the
	/// camera.
	/// </summary>
	private SlowdownMode encounterMode = SlowdownMode.None;

	// Cahced Camera Panning Values
	private Transform camParent;
	private Vector3 camLocPos;
	private Vector3 camLocRot;
	private Vector3 camLocScl;

	// Space Bezier
	private Vector3 oldPosition;
	/// <summary>
	/// World movement since the previous Update, used as the entry velocity for a space slowdown.
	/// </summary>
	private Vector3 displacement;
	public bool useBezierSpace;

	void Start() {
		if (curveSamplesRoot != null) {
			GenerateTangents();
		}


		lastWalkTime = Time.time;
		state = walkAnim [walkAnim.clip.name];
		state.wrapMode = WrapMode.Loop;
		// snapToFirst reads encounter before the null check below, so encounter must be assigned
		// when it is set.
		state.normalizedTime = snapToFirst ? encounter.location : startPosition;
		// Enabling, zeroing speed, sampling and disabling again poses the object at that time
		// without letting it play on.
		state.enabled = true;
		state.speed = 0;
		walkAnim.Sample();
		state.enabled = false;

		float screenWidth = Screen.width;
		float screenHeight = Screen.height;
		// A centred touch gives a compass magnitude of zero, so nothing moves until a real touch
		// arrives.
		touchPos = new Vector2(screenWidth/2f, screenHeight/2f);

		if (encounter == null) {
			return;
		}

		// ContinuePath then spawns a successor of encounter instead of encounter itself; firstPath
		// is still true, so it spawns exactly one.
		if (skipFirst && HasMorePaths()) {
			ContinuePath();
			return;
		}

		encounters = new SnakeEvent[] { encounter };
		firstPath = false;
		Spawn(encounter);
	}

	/// <summary>
	/// Each tangent is the central difference of its two neighbours, wrapped with Repeat; with 4
	/// points, point 0 uses points 3 and 1.
	/// </summary>
	private void GenerateTangents() {
		var snapPoints = new List<Transform>();
		foreach (Transform t in curveSamplesRoot)
		{
			snapPoints.Add(t);
		}
		var snapPointArray = snapPoints.ToArray();
		var n = snapPointArray.Length;
		if (n <= 0) {
			Debug.LogError("Find no tangents in root!");
			return;
		}
		tangents = new Vector3[n];
		for (var i = 0; i < n; i++) {
			int behind = (int) Mathf.Repeat(i-1, n);
			int ahead = (int) Mathf.Repeat(i+1, n);
			var prev = snapPointArray[behind].transform.position;
			var next = snapPointArray[ahead].transform.position;
			tangents[i] = (next-prev).normalized;
		}
	}

	/// <summary>
	/// Draws without replacement from copies of the link arrays. A candidate is kept only if every
	/// event already chosen links to it, so an empty list accepts the first draw. The result can be
	/// shorter than max once both pools are exhausted.
	/// </summary>
	private SnakeEvent[] SelectRandomSuccessors(SnakeEvent c, int max) {
		var levelId = Game.GetInstance().GetLevelId();
		var spiderUnlocked = Persistent.IsSpiderUnlocked(levelId);
        
		var snakelinks = c.snakeLinks.Length;
		var spiderlinks = c.spiderLinks.Length;
		if (!spiderUnlocked) {
			spiderlinks = 0;
		}
		var snakes = new SnakeEvent[snakelinks];
		var spiders = new SnakeEvent[spiderlinks];
		for (int i=0;i<snakelinks;i++) {
			snakes[i] = c.snakeLinks[i];
		}
		for (int i=0;i<spiderlinks;i++) {
			spiders[i] = c.spiderLinks[i];
		}
		
		var list = new List<SnakeEvent>();
		// Redrawn only after a candidate is accepted, not after a rejection.
		bool snakeLuck = UnityEngine.Random.Range(0f, 1f) < snakeChance;
		Debug.Log("Snake luck: " + snakeLuck);
		if (spiderlinks == 0) {
			Debug.Log("Out of spiders, force snake selection");
		}
		for (;;) {
			if (list.Count >= max) {
				Debug.Log("Found sufficient successors");
				break;
			}
			if (snakelinks <= 0 && !spiderUnlocked) {
				Debug.LogWarning("No more snakes, and spiders are locked. Stopping successor search with: " + list.Count);
				break;
			}
			if (snakelinks <= 0 && spiderlinks <= 0) {
				Debug.LogWarning("No more snakes and spiders. Stopping successor search with: " + list.Count);
				break;
			}
			// Takes a snake when luck holds and snakes remain, or when spiders are gone; otherwise
			// it takes a spider.
			if ((snakeLuck && snakelinks > 0) || spiderlinks == 0 ) {
				// Pick a snake
				int rndidx = UnityEngine.Random.Range(0, snakelinks);
				SnakeEvent s = snakes[rndidx];
				// Swap-remove: with snakes [A,B,C] and index 0, the array becomes [C,B,..] and the
				// count drops to 2.
				snakes[rndidx] = snakes[--snakelinks];
				if (IsLinkOfAll(s, list)) {
					list.Add(s);
					snakeLuck = UnityEngine.Random.Range(0f, 1f) < snakeChance;
					Debug.Log("Selected Snake, new snake luck: " + snakeLuck);
				}
				if (snakelinks == 0) {
					Debug.Log("Ran out of snakes");
				}
			} else {
				// Pick a spider
				int rndidx = UnityEngine.Random.Range(0, spiderlinks);
				SnakeEvent s = spiders[rndidx];
				spiders[rndidx] = spiders[--spiderlinks];
				if (IsLinkOfAll(s, list)) {
					list.Add(s);
					snakeLuck = UnityEngine.Random.Range(0f, 1f) < snakeChance;
					Debug.Log("Selected Spider, new snake luck: " + snakeLuck);
				}
				if (spiderlinks == 0) {
					Debug.Log("Ran out of spiders");
				}
			}
		}
		return list.ToArray();
	}

	private bool IsLinkOfAll(SnakeEvent e, List<SnakeEvent> srcs) {
		foreach (SnakeEvent src in srcs) {
			if (!IsLinkOf(e, src)) {
				return false;
			}
		}
		return true;
	}

	private bool IsLinkOf(SnakeEvent e, SnakeEvent src) {
		foreach (SnakeEvent link in src.snakeLinks) {
			if (link == e) {
				return true;
			}
		}
		foreach (SnakeEvent link in src.spiderLinks) {
			if (link == e) {
				return true;
			}
		}
		return false;
	}

	// Invokes an encounter: Spawns and presents the critter to the player
	private void Spawn(SnakeEvent e) {
		e.Spawn();
		var crit = e.snake;
		// SnakeEncountered turns checkRelease back on once the camera arrives.
		crit.SetCheckRelease(false);
	}
	
	// Computes the tangent at a given point on the path along the snake
	private Vector3 TangentAt(float nTime) {
		// Slider uses a fixed axis: +x in the first and last quarter of the loop and -x in the
		// middle half; for example, nTime 1.3 gives f 0.3 and -x.
		if (speedCtrl == SpeedControl.Slider) {
			float f = Mathf.Repeat(nTime, 1);

			if (f < 0f) Debug.LogError("shite! < 0");
			if (f > 1f) Debug.LogError("shite! > 1");
			return (f < 0.25 || f > 0.75) ? new Vector3(+1,0,0) : new Vector3(-1,0,0);
		}
		// Blends neighbouring sample tangents linearly and needs tangents to be built. With 4
		// samples and nTime 0.6, floor(2.4) is 2, so it blends tangents 2 and 3 at 0.4. The blend
		// is not renormalized.
		var numSamples = tangents.Length;
		var snapProgress = Mathf.Floor(nTime * numSamples);
		var snapPreviousIndex = (int) Mathf.Repeat(snapProgress, numSamples);
		var snapNextIndex = (int) Mathf.Repeat(snapProgress+1, numSamples);
		var lerpTime = (nTime - (snapProgress / numSamples)) * numSamples;
		Vector3 tang_A = tangents[snapPreviousIndex];
		Vector3 tang_B = tangents[snapNextIndex];
		Vector3 tang_L = Vector3.Lerp(tang_A,tang_B,lerpTime);
		return tang_L;
	}

	// Update is called once per frame
	void Update() {
		player.UpdateInput();
		touched = player.IsTouched();
		if (touched) {
			touchPos = player.TouchPosition();
		}
		// Measured before this frame moves anything, so it covers the previous frame's motion.
		displacement = transform.position - oldPosition;  // for space slowdown
		oldPosition = transform.position;  // for space slowdown
		float nTime = state.normalizedTime;
		if (speedCtrl == SpeedControl.Compas) {
			tang = TangentAt(nTime);
		}
		// In Slider mode the tangent is frozen while the finger is down.
		if ((speedCtrl == SpeedControl.Slider) && !touched) {
			tang = TangentAt(nTime);
		}
		if (touched) {
			pressedTime += Time.deltaTime;		// for custom leven
			releasedTime = 0;					// for custom leven
			float m = 0;
			if (speedCtrl == SpeedControl.Compas) {
				m = ComputeCompasMagnitude();
			}
			if (speedCtrl == SpeedControl.Slider) {
				m = ComputeSliderMagnitude();
			}
			if (speedCtrl == SpeedControl.Hold) {
				m = ComputeHoldMagnitude();
			}
			// speed only changes while touched; after release it keeps its last value, which
			// SlowDown scales toward zero.
			speed = m * maxSpeed;
		} else {
			releasedTime += Time.deltaTime;		// for custom leven
			pressedTime = 0;					// for custom leven
		}

		// While encountering, SlowToEncounter owns the animation. Without encounters, walking only
		// happens while touched and there is no slowdown.
		if (encounters != null) {
			if (encountering) {
				SlowToEncounter();
			} else {
				if (!touched) {
					SlowDown();
				} else {
					ContinueWalking();
				}
				DetectEncounter();
			}
		} else {
			if (touched) {
				ContinueWalking();
			}
		}
	}

	private void goBackForReal() {
		Application.LoadLevel("BlackScene");
	}

	private void SimulateWalkSound() {
		// The cooldown drains in proportion to speed. At full speed a step plays every 0.35–0.4 s,
		// and at half speed the gap doubles. The volume equals the speed ratio.
		float speedRatio = Mathf.Abs(speed)/maxSpeed;
		walkSoundCooldown -= Time.deltaTime * speedRatio;
		if (walkSoundCooldown > 0) {
			return;
		}
		walkSoundCooldown += UnityEngine.Random.Range(0.35f, 0.4f);
		if (walkSound == null) {
			return;
		}
		walkSound.minVolume = speedRatio;
		walkSound.maxVolume = speedRatio;
		walkSound.PlayAudio();
	}

	private void SlowToEncounter() {
		// It's time to discontinue normal operation
		// and start slowing down, until we come to a stop.

		if (encounterReached) {
			return;
		}

		// Clamping to encounterDur makes the last frame land exactly on phy 1, so the equality
		// test below holds once.
		float dif = Mathf.Min(Time.time - lastWalkTime, encounterDur);
		float phy = dif / encounterDur;
		float smt = Mathf.SmoothStep(0f, 1f, phy);

		// The encounter alpha fades from 1 to 0 along the smoothstep.
		player.SetEncounterAlpha(1- smt);

		if (encounterMode == SlowdownMode.SimpleTime) {
			float pos = encounterPos;
			float acc = encounterAcc;
			float vel = encounterVel;
			SampleAnimation(pos + vel * dif + 0.5f * acc * dif * dif);
		}
		if (encounterMode == SlowdownMode.BezierTime) {
			// The curve's x component is used directly as the normalized animation time.
			SampleAnimation(encounterCurve.SamplePosition(phy).x);
		}
		if (encounterMode == SlowdownMode.BezierSpace) {
			LinePath.BezierCurve cur = encounterCurve;
			Vector3 pos = cur.SamplePosition(phy);
			Vector3 srot = cur.c1.rot;
			Vector3 drot = cur.c2.rot;
			// The orientation is eased with smt, the short way round, while the position follows phy
			// along the curve.
			Quaternion rot = Quaternion.Slerp(Quaternion.Euler(srot), Quaternion.Euler(drot), smt);
			// The camera is driven in world space; the walk animation was disabled when this mode
			// was chosen.
			Camera.main.transform.position = pos;
			Camera.main.transform.rotation = rot;
		} 

		// Check if we arrived yet
		if (dif == encounterDur) {
			SnakeEncountered();
		}
	}

	/// <summary>
	/// Poses the animation at an absolute normalized time without advancing it.
	/// </summary>
	void SampleAnimation(float time) {
		state.enabled = true;
		state.normalizedTime = time;
		state.speed = 0;
		walkAnim.Sample();
		state.enabled = false;
	}

	/// <summary>
	/// Wraps the looping time, so 2.3 gives 0.3.
	/// </summary>
	public float GetPosition() {
		float t = state.normalizedTime;
		return Mathf.Repeat(t, 1f);
	}

	private void SnakeEncountered() {
		// We are now at the place of encounter; Time to reset the control to
		// signal the animation that we are now ready for it
		encounter.snake.checkRelease = true;
		encounter.snake.Reached();
		encounterReached = true;
	}

	private void ContinueWalking() {
		// normal operation
		state.enabled = true;
		// Re-stamping lastWalkTime every touched frame restarts SlowDown's ramp from full speed on
		// release.
		state.normalizedSpeed = speed;
		lastWalkTime = Time.time;
		SimulateWalkSound();
	}

	private void SlowDown() {
		// slow down, but white medium finger print anim timeout
		float timeDif = Time.time - lastWalkTime;
		float slowDownProg = Mathf.Clamp01(timeDif/pauseDuration);
		// With speed 0.05 and pauseDuration 1, half a second after release this gives 0.025.
		float slowDownSpeed = speed*(1-slowDownProg);
		state.normalizedSpeed = slowDownSpeed;
	}


	/// <summary>
	/// Returns |tt|·cos of the angle between the touch offset and the reversed tangent in the x,z
	/// plane. With tangent +x, a touch at the left-edge midpoint gives 1, the right edge gives -1
	/// (walking backwards), and a corner can reach √2.
	/// </summary>
	private float ComputeCompasMagnitude() {
		// Extract an access vector in the engine view space from the local space
		Vector2 tc = new Vector2(tang.x,tang.z);
				
		// use the screen resolution, as the screen size may vary.
		float screenWidth = Screen.width;
		float screenHeight = Screen.height;

		// Retrieve the touch direction from the center of the screen
		// (in normalized coordinates)
		float normTouchX = (touchPos.x - 0.5f * screenWidth) / screenWidth * 2f;
		// Touch offsets map to -1..1 per axis.
		float normTouchY = (touchPos.y - 0.5f * screenHeight) / screenHeight * 2f;
		Vector2 tt = new Vector2(normTouchX, normTouchY);
		
		// Compute the Angle to the spider
		float dT = Vector2.Angle(-tc,tt);
		
		// the more aligned we are towards the snake path, the faster we wander
		float m = Mathf.Cos(Mathf.Deg2Rad*dT);
		
		return (tt.magnitude) * m;		
	}
	
	/// <summary>
	/// Same as Compas; the only difference is Update freezing the tangent while touched.
	/// </summary>
	private float ComputeSliderMagnitude() {
		return ComputeCompasMagnitude();
	}

	/// <summary>
	/// Ramps from 0 to 1 over the first second of a press and is never negative.
	/// </summary>
	private float ComputeHoldMagnitude() {
		float s = Mathf.Min(1, pressedTime/1f);
		return 1f * s;
	}

	/// <summary>
	/// The first entry of encounters within eventRange wins. A cyclic distance of exactly zero is
	/// skipped.
	/// </summary>
	private void DetectEncounter() {
		if (speedCtrl != SpeedControl.Hold) {
	        if (Mathf.Abs(speed) > stopSpeed) {
				return;
			}
		}
		float timeVel = state.normalizedSpeed;
		float timePos = state.normalizedTime;
		float offsetPos = Mathf.Repeat(timePos, 1);
		for (var i = 0; i < encounters.Length; i++) {
			var e = encounters[i];
			var timeDst = e.location;
			var timeDif = CyclicDisplacement(offsetPos, timeDst);
        	if (Mathf.Abs(timeDif) > eventRange) {
        		continue;
        	}
			if (timeDif == 0) {
				// Something's wrong...
				continue;
			}
			Debug.Log("Snake Encounter: " + e);
			EncounterSnake(e);
			e.snake.Wakeup();
			// Uses the wrapped position and the animation's current normalizedSpeed as the entry
			// velocity.
			ComputeEncounterSlowdown(e, offsetPos, timeDst, timeVel);
			return;
		}
	}

	private void EncounterSnake(SnakeEvent e) {
		player.Encounter(e);
		encounter = e;
		encountering = true;

		// The other critters fade out and their snake is cleared, so CleanupEncounters later
		// removes only the chosen one.
		foreach (var s in encounters) {
			if (s == e) {
				continue;
			}
			s.snake.FadeAway(true);
			s.snake = null;
		}
	}

	private void ComputeEncounterSlowdown(SnakeEvent e, float timePos, float timeDst, float timeVel) {
		// BezierSpace needs both the flag and a camera anchor on the critter; otherwise the
		// slowdown runs in animation time.
		if (useBezierSpace && e.snake.cameraAnchor != null) {
			encounterMode = SlowdownMode.BezierSpace;
		} else {
			encounterMode = SlowdownMode.BezierTime;
		}
		if (encounterMode == SlowdownMode.BezierSpace) {
			Transform cam = Camera.main.transform;
			Transform anchor = e.snake.cameraAnchor;
			// The local transform is saved so ResetCameraPanning can put the camera back after it
			// is driven in world space.
			camParent = cam.parent;
			camLocPos = cam.localPosition;
			camLocRot = cam.localEulerAngles;
			camLocScl = cam.localScale;
			Vector3 camPos = cam.transform.position;
			Vector3 anchorPos = anchor.transform.position;
			Vector3 camRot = cam.transform.eulerAngles;
			Vector3 anchorRot = anchor.transform.eulerAngles;
			Vector3 travelVel = displacement / Time.deltaTime;
			// Limits the start tangent to three times the straight distance to the anchor.
			float travelMax = 3 * (anchorPos - camPos).magnitude;

			ScaledBezier bm = ComputeBezierSlowdown(camPos, camRot, anchorPos, anchorRot, travelVel, travelMax);
			encounterCurve = bm.curve;
			encounterDur = bm.duration;
			state.enabled = false;
			Debug.Log("Bezier space slowdown over: " + encounterDur + " seconds.");
		}
		if (encounterMode == SlowdownMode.SimpleTime) {
			ComputeSimpleSlowdown(timePos, timeDst, timeVel);
			Debug.Log("Simple time slowdown over: " + encounterDur + " seconds.");
		}
		if (encounterMode == SlowdownMode.BezierTime) {
			// The target is timePos plus the signed distance, left unwrapped: from 0.98 to 0.02
			// the target is 1.02, which the looping wrap mode handles.
			float difp = CyclicDisplacement(timePos, timeDst);
			ScaledBezier bm = ComputeBezierSlowdown(timePos, timePos + difp, timeVel, difp);
			encounterCurve = bm.curve;
			encounterDur = bm.duration;
		}
	}

	/// <summary>
	/// Shortest signed distance on the unit loop, in -0.5..0.5; from 0.9 to 0.1 the raw difference
	/// is -0.8, which becomes +0.2.
	/// </summary>
	public static float CyclicDisplacement(float pos, float dst) {
		if (Mathf.Clamp01(pos) != pos) {
			Debug.LogWarning("Unexpected pos: " + pos);
		}
		if (Mathf.Clamp01(dst) != dst) {
			Debug.LogWarning("Unexpected dst: " + dst);
		}
		var dif = dst - pos;
		if (dif > +0.5f) dif -= 1;
	    if (dif < -0.5f) dif += 1;
		if (Mathf.Abs(dif) > 0.5) {
			Debug.LogError("Invalid dif: " + dif);
		}
		return dif;
	}

	private void ComputeSimpleSlowdown(float pos, float dst, float vel) {
		float dif = CyclicDisplacement(pos, dst);
		// Constant deceleration chosen so v² = -2·acc·dif, stopping exactly dif away; vel 0.1 and
		// dif 0.01 give acc -0.5.
		float acc = -Mathf.Pow(vel, 2) / (2 * dif);
		float dur = vel / acc;
		encounterDst = dst;
		encounterPos = pos;
		encounterAcc = acc;
		encounterVel = vel;
		encounterDur = dur;
		Debug.Log("Pos: " + encounterPos);
		Debug.Log("Dst: " + encounterDst);
		Debug.Log("Vel: " + encounterVel);
		Debug.Log("Acc: " + encounterAcc);
	}

	/// <summary>
	/// Puts the one-dimensional time slowdown on the x axis with no rotation, capping the tangent
	/// at 3|dif|.
	/// </summary>
	private ScaledBezier ComputeBezierSlowdown(float pos, float dst, float vel, float dif) {
		// Endpoints
		var ep_position = new Vector3(pos, 0, 0);
		var ep_destination = new Vector3(dst, 0, 0);
		// Tangents
		var tan_velocity = new Vector3(vel, 0, 0);
		var tan_max = 3 * Mathf.Abs(dif);
		var noVel = Vector3.zero;
		return ComputeBezierSlowdown(ep_position, noVel, ep_destination, noVel, tan_velocity, tan_max);
	}

	private ScaledBezier ComputeBezierSlowdown(Vector3 pos, Vector3 rot1, Vector3 dst, Vector3 rot2, Vector3 vel, float maxTangLen) {
		var vellen = vel.magnitude;
		var tanlen = vellen / 3;
		if (tanlen > maxTangLen) {
			Debug.LogWarning("Tagent too long, timestretching.");
			tanlen = maxTangLen;
		}
		// scale = 3·tanlen/vellen, so an uncapped curve lasts 1 second and a capped tangent
		// shortens it proportionally. For example, vel 0.06 gives tanlen 0.02; a cap of 0.01
		// halves the duration to 0.5.
		var scale = tanlen * 3 / vellen;
		if (tanlen != 0 && scale > slowDownDuration) {
			Debug.LogWarning("Duration too long, capping duration.");
			scale = slowDownDuration;
		}
		// construct bezier curve
		var tan_velocity = vel.normalized * tanlen;
		// A zero tangent at the destination makes the curve arrive at rest.
		var tan_dst = Vector3.zero;
		var noRot = Vector3.zero;
		// Endpoints
		var ep_position = new LinePath.BezierControl(pos, rot1, tan_velocity, noRot);
		var ep_destination = new LinePath.BezierControl(dst, rot2, tan_dst, noRot);

		var bm = new LinePath.BezierCurve(ep_position, ep_destination);
		if (tanlen != 0) {
			return new ScaledBezier(scale, bm);
		}

		// Zero velocity leaves tanlen 0, so the fixed slowDownDuration is used.
		return new ScaledBezier(slowDownDuration, bm);
	}

	/// <summary>
	/// True whenever an encounter is assigned.
	/// </summary>
	public override bool HasMorePaths() {
		if (encounter == null) {
			return false;
		}
		return true;
	}

	public override void PreparePath() {
		float screenWidth = Screen.width;
		float screenHeight = Screen.height;
		// 55% of the height gives a normalized y of 0.1 instead of 0.
		touchPos = new Vector2(screenWidth/2f, screenHeight*0.55f);
	}

	public override void ContinuePath() {
		Debug.Log("ContinuePath!");
		player.ResetEncounterAlpha();
		// Checked before the encounter state is cleared, while encounterMode still reflects the
		// last slowdown.
		if (encounterMode == SlowdownMode.BezierSpace) {
			ResetCameraPanning();
		}
		encounterReached = false;
		encountering = false;
		// Old critters are removed before any successors are spawned.
		CleanupEncounters();
		if (!firstPath) {
			var successors = concurrentEncounters;
			encounters = SelectRandomSuccessors(encounter, successors);
		} else {
			var firstsnake = SelectRandomSuccessor(encounter);
			// Keeps redrawing, so the current encounter must have at least one reachable link
			// whose hangPos is false.
			while (firstsnake.hangPos) {
				firstsnake = SelectRandomSuccessor(encounter);
			}
			encounters = new SnakeEvent[] { firstsnake };
		}
		foreach (var e in encounters) {
			Spawn(e);
		}
		firstPath = false;
	}

	/// <summary>
	/// A single draw with replacement and no mutual-link check.
	/// </summary>
	private SnakeEvent SelectRandomSuccessor(SnakeEvent e) {
		var levelId = Game.GetInstance().GetLevelId();
		var spiderUnlocked = Persistent.IsSpiderUnlocked(levelId);
		float rndValue = UnityEngine.Random.Range(0f, 1f);
		// When spiders are locked or none is linked, the draw always falls through to snakes.
		if (rndValue < snakeChance || !spiderUnlocked || e.spiderLinks.Length == 0) {
			var snakes = e.snakeLinks;
			int rndIndex = UnityEngine.Random.Range(0, snakes.Length);
			return snakes[rndIndex];
		} else {
			var spiders = e.spiderLinks;
			int rndIndex = UnityEngine.Random.Range(0, spiders.Length);
			return spiders[rndIndex];
		}
	}

	public enum SlowdownMode { SimpleTime, BezierTime, BezierSpace, None }

	/// <summary>
	/// The parent is restored first because the local values are relative to it.
	/// </summary>
	private void ResetCameraPanning() {
		Transform cam = Camera.main.transform;
		cam.parent = camParent;
		cam.localPosition = camLocPos;
		cam.localEulerAngles = camLocRot;
		cam.localScale = camLocScl;
	}

	private void CleanupEncounters() {
		if (encounters == null) {
			return;
		}
		foreach (var e in encounters) {
			if (e.snake != null) {
				e.Remove();
			}
		}
	}

	/// <summary>
	/// Draws the current tangent in green forwards and red backwards from the object.
	/// </summary>
	void OnDrawGizmos() {
		Vector3 pos = transform.position;
		Gizmos.color = Color.green;
		Gizmos.DrawLine(pos, pos+tang);
		Gizmos.color = Color.red;
		Gizmos.DrawLine(pos, pos-tang);
	}

	/// <summary>
	/// Flips y so the touch point matches GUI coordinates, whose origin is the top-left corner.
	/// </summary>
	public Vector2 GetTarget() {
		float screenHeight = Screen.height;
			
		float touchX = touchPos.x;
		float touchY = screenHeight - touchPos.y;
		
		Vector2 aimPos = new Vector2(touchX, touchY);
		
		return aimPos;
	}
	
	/// <summary>
	/// Uses GUI drawing, so it must run during OnGUI. It draws the ring, the fingerprint and two
	/// opposed needles, then resets GUI.color to white.
	/// </summary>
	public void TryDrawCompas(float opacity)
	{
		if (opacity <= 0)
		{
			return;
		}
		Vector2 origin = GetTarget();
		
		float physicalScale = 0.8f * Rez.GetPhysicalScale();
		float w = physicalScale* 370;
		float h = physicalScale* 370;
		Color noFingerTint = new Color(0,0,0,0);
		
		// Setup crosshair fingerprint colored and transparent
		Color ringTint = touched ? crosshairTintNormal : noFingerTint;
		if (!touched) {
			// Blinks in 0.25 s phases: warning tint for 0–0.25 s after release, transparent for
			// 0.25–0.5 s, and so on.
			bool blinkOn = (Mathf.FloorToInt(releasedTime / 0.25f) % 2 == 0);
			if (blinkOn && !pauseFingerPrintAnimation) {
				ringTint = crosshairTintWarn;
			}
		}
		// cA rises as the encounter alpha falls, shifting the ring toward the danger tint in
		// proportion to the critter's risk.
		float cA = 1 - player.GetEncounterAlpha();
		Color c2 = crosshairTintDanger;
		Color c1 = ringTint;
		c1.a *= (1-0.5f*cA);
		if (encounter && encounter.snake) {
			Creature e = encounter.snake;
			float riskTarget = e.GetRiskTarget();
			float riskCurve = OverlayScreen.DangerCurve(e);
			c1 = Color.Lerp(c1, c2, (cA * riskTarget));
			c1.a *= riskCurve;
		}

		c1.a *= opacity;
		GUI.color = c1;
		var rectRing = new Rect(origin.x - w/2, origin.y - h/2, w, h);
		GUI.DrawTexture(rectRing, crosshairRingTex);
		
		Color printTint = crosshairTintPrint;
		// While touched, the print fades out over the first 0.25 s; after release it fades back in
		// over 0.25 s.
		float fadeInT = Mathf.Clamp01(1 - pressedTime / 0.25f);
		float fadeOutT = Mathf.Clamp01(releasedTime / 0.25f);
		printTint.a = touched ? fadeInT : fadeOutT;
		printTint.a *= opacity;
		GUI.color = printTint;
		var rectPrint = new Rect(origin.x - w/2, origin.y - h/2, w, h);
		GUI.DrawTexture(rectPrint, crosshairPrintTex);
		
		// Setup crosshair tint and transparency
		Color ringTinted = ringTint;
		float normalizedSpeed = 1;
		// With normalizedSpeed fixed at 1, this only caps the factor at 1.
		ringTinted.a *= Mathf.Min(player.GetEncounterAlpha(), normalizedSpeed);
		ringTinted.a *= opacity;
		GUI.color = ringTinted;
		
		float r = speed/maxSpeed;
		DrawCompasNeedle(origin, r, crosshairBaseRotation, physicalScale);
		// The back needle gets the negated ratio, so it shrinks to its minimum while walking
		// forwards.
		DrawCompasNeedle(origin, -r, crosshairBaseRotation + 180, physicalScale);
		GUI.color = Color.white;
	}
	
	private void DrawCompasNeedle(Vector2 origin, float speedRatio, float baseRotDeg, float scale) {
		
		Matrix4x4 oldMatrix = GUI.matrix;
		
		// Needle size runs from 0.25 at ratio 0 or below to 1 at full speed; ratio 0.5 gives
		// 0.625.
		float invRatio = Mathf.Lerp(0.25f, 1, Mathf.Max(0, speedRatio));
			
		float baseRotRad = Mathf.Deg2Rad * baseRotDeg;
		// The heading comes from atan2 of the tangent's x and z plus the base rotation; the arrow
		// sits 175·scale pixels from the origin along it.
		float touchRot = Mathf.Atan2(tang.x,tang.z) + baseRotRad;
		float touchRad = Mathf.Rad2Deg * touchRot;
		
		float arrowOffsetX = 175*scale;
		float arrowPosX = origin.x + Mathf.Cos(touchRot) * arrowOffsetX;
		float arrowPosY = origin.y + Mathf.Sin(touchRot) * arrowOffsetX;
		Vector2 arrowTip = new Vector2(arrowPosX, arrowPosY);
		
		GUIUtility.RotateAroundPivot(touchRad, arrowTip);
		
		float arrowImgWidth = 103*scale * invRatio;
		float arrowImgHeight = 290*scale * invRatio;
		var rectArrow = new Rect(
			arrowTip.x - arrowImgWidth/2, 
			arrowTip.y - arrowImgHeight/2, 
			arrowImgWidth, 
			arrowImgHeight
		);
		GUI.DrawTexture(rectArrow, crosshairArrowTex);
		
		// Restores the matrix changed by RotateAroundPivot so later GUI draws are unrotated.
		GUI.matrix = oldMatrix;
	}
	 
	/// <summary>
	/// SlowToEncounter samples the curve at elapsed seconds divided by duration.
	/// </summary>
	public class ScaledBezier {
		public readonly float duration;
		public readonly LinePath.BezierCurve curve;
		public ScaledBezier(float duration, LinePath.BezierCurve curve) {
			this.duration = duration;
			this.curve = curve;
		}
	}

	/// <summary>
	/// Compas and Slider steer by where the touch lies relative to the path tangent; Hold walks
	/// forward however long the finger stays down.
	/// </summary>
	public enum SpeedControl { Compas, Slider, Hold }

}
