/*
 * Moves a spider across a circular web lying in the plane of planeReference. It keeps its own 2D
 * location in plane units and maps it to world space each frame. Update first sets the rotation,
 * then projects the mouse onto the plane as the destination, refreshes a random curiosity point,
 * raises or lowers determination and eases toward a new random speed factor each second. Last, it
 * steers and walks toward a blend of curiosity and destination. An action animation's weight fades
 * out walking and turns the spider toward the camera.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpiderMovement : MonoBehaviour
{
  protected float walkSpeed = 0.35f;
  protected float turnSpeed = 160f;

  protected float slowdownTargetOffset = 0.05f;
  protected float slowdownDistanceMax = 0.5f;
  protected float slowdownDistanceMin = 0.05f;

	private float speedFactorNew = 1f;
	protected float speedFactorMax = 1.5f;
	protected float speedFactorMin = 0.5f;
  protected float speedFactorDuration = 1f;

  protected float webRadius = 0.7f;
  private float determinationRateUp = 0.5f;
  private float determinationRateDown = 1f;

  /// <summary>
  /// Position in plane units, kept within webRadius of the plane origin; ComputePosition scales it
  /// by worldScale into the world.
  /// </summary>
  private Vector2 location = new Vector2();
  private Vector2 destination = new Vector2();
  public Vector2 curiosity = Vector2.zero;

	/// <summary>
	/// Heading in degrees, measured from the plane's right axis toward its forward axis, as Atan2
	/// gives it.
	/// </summary>
	private float walkAngle = 0f;
	private float speedFactor = 1f;
	/// <summary>
	/// 0 means walk toward curiosity and 1 toward the mouse destination; it climbs from 0 to 1 in 2
	/// s and falls back in 1 s.
	/// </summary>
	private float determination;
  protected float tooCloseToFollowDistance = 0.35f;
  private bool destinationOutside;
  protected bool ignoreOutside;
  protected bool followInput = true;
	private bool hunting = true;
	private float curiosityUpdateCooldown;
  protected float curiosityUpdateDelayMin = 0.5f;
  protected float curiosityUpdateDelayMax = 1f;
	
	protected float animationSpeed = 25f;
	protected string walkAnimationName = "SpiderWalkCycle_BW";
	protected string[] actionAnimationNames = { "Attack6" };
	public Animation spiderAnimation;
	private AnimationState walkState;
	private AnimationState actionState;
	
	/// <summary>
	/// Fixed offset applied on top of the camera-facing rotation while an action plays.
	/// </summary>
	private Quaternion actionRotationAdjustment = Quaternion.Euler(0f, 270f, -90f);
	
  public Transform planeReference;
  public Renderer webRoot;
  private bool updateWebTarget = false;
  private float worldScale = 1f;
  
  private float speedFactorTimer;
  private float speedFactorOld;
  
  private float actionAlpha;

  public void StartHunting()
  {
    hunting = true;
  }
  
  public void StopHunting()
  {
    hunting = false;
  }
  
  public string[] GetActionAnimationNames()
  {
    return actionAnimationNames;
  }

	/// <summary>
	/// Action states clamp forever, so they hold their last frame and keep their weight until
	/// another crossfade; they start disabled at time 0.
	/// </summary>
	private void InitializeAnimations()
	{
		walkState = spiderAnimation[walkAnimationName];
		walkState.wrapMode = WrapMode.Loop;
		walkState.layer = 1;

		foreach (string actionAnimationName in actionAnimationNames)
		{
			AnimationState actionState = spiderAnimation[actionAnimationName];
			actionState.wrapMode = WrapMode.ClampForever;
			actionState.normalizedSpeed = 1.25f;
			actionState.enabled = false;
			actionState.layer = 1;
			actionState.time = 0f;
		}
	}
	
  private void UpdateSpeedFactor()
  {
    speedFactorTimer = speedFactorTimer + Time.deltaTime;
    if (speedFactorTimer > speedFactorDuration)
    {
      speedFactorTimer = speedFactorTimer - speedFactorDuration;
      // The last target becomes the start of the next blend; because the old value starts unset at
      // 0, the first second eases from 0 up to 1.
      speedFactorOld = speedFactorNew;
      speedFactorNew = Random.Range(speedFactorMin, speedFactorMax);
    }
    
    float rawSpeedFactorAlpha = Mathf.Clamp01(speedFactorTimer / speedFactorDuration);
    float speedFactorAlpha = Mathf.SmoothStep(0f, 1f, rawSpeedFactorAlpha);
    speedFactor = Mathf.Lerp(speedFactorOld, speedFactorNew, speedFactorAlpha);
  }
  
  private void UpdateDestination()
  {
    if (!hunting) { return; }
    
    Vector3 planePos = planeReference.position;
    Vector3 planeForward = planeReference.forward;
    Vector3 planeRight = planeReference.right;
    Vector3 planeUp = planeReference.up;
    
    // first we determine the ray in world space the mouse points along with ScreenPointToRay...
    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

    // ...and then intersect it with the plane
    Plane plane = new Plane(planeUp, planePos);
    float rayDistance;
    if (!plane.Raycast(ray, out rayDistance))
    {
      Debug.LogWarning("Ray not intersecting plane!");
      return;
    }

		// this is the point we primarily want to use as target destination to compute the spider's relative position. it still
		// needs to be brought into relation to the plane which breaks the problem down to fewer dimensions.
    Vector3 point = ray.GetPoint(rayDistance);

    Vector3 vectorToPoint = point - planePos;
		
    float realWorldSpaceDistance = vectorToPoint.magnitude / worldScale;
    // The length times the cosine of the angle to an axis is the component of the offset along
    // that axis, which gives plane coordinates; dividing by worldScale undoes the scale that
    // ComputePosition applies.
    float yawAdjustingCosine = realWorldSpaceDistance * Mathf.Cos(Vector3.Angle(vectorToPoint, planeRight) * Mathf.Deg2Rad);
    float pitchAdjustingCosine = realWorldSpaceDistance * Mathf.Cos(Vector3.Angle(vectorToPoint, planeForward) * Mathf.Deg2Rad);
    
    // NOTE: this is the destination for the spider movement and needs to be clamped for movement purposes
    Vector2 vectorToPointOnPlane = new Vector2(yawAdjustingCosine, pitchAdjustingCosine);

    // E.g. a hit 1 unit along the right axis at scale 1 gives (1, 0), which is clamped to (0.7, 0)
    // and sets destinationOutside.
    destination = Vector2.ClampMagnitude(vectorToPointOnPlane, webRadius);
    destinationOutside = realWorldSpaceDistance > webRadius;
  }
  
	private void UpdateDetermination()
	{
	  if (!followInput) { return; }
	  
    // Determination drops when the destination is off the web and outside points are ignored, when
    // not hunting, or when the spider already stands within 0.35 of it.
    if ((ignoreOutside && destinationOutside) || !hunting || IsTooClose(destination))
    {
      float determinationDelta = determinationRateDown * Time.deltaTime;
      determination = Mathf.Max(0f, determination - determinationDelta);
    }
    else
    {
      float determinationDelta = determinationRateUp * Time.deltaTime;
      determination = Mathf.Min(1f, determination + determinationDelta);
    }
	}

	private void UpdateMovement()
	{
    Vector2 target = Vector2.Lerp(curiosity, destination, determination);
    Vector2 targetOffset = target - location;
    float targetAngle = Mathf.Atan2(targetOffset.y, targetOffset.x) * Mathf.Rad2Deg;

    float walkRad = Mathf.Deg2Rad * walkAngle;
    Vector2 walkDirection = new Vector2(Mathf.Cos(walkRad), Mathf.Sin(walkRad));
    Vector2 slowdownFocus = location + walkDirection * slowdownTargetOffset; // spider slows getting back on track, looks more interesting

    // ComputeSlowdown maps a distance of 0.05 to 0.5 onto 0 to 1, so at 0.275 walking and turning
    // run at half rate, and a target right ahead stops the spider.
    float slowdownFactor = ComputeSlowdown(target, slowdownFocus);
    // At full action weight this factor is 0, so the spider neither turns nor walks during an
    // action.
    float actionFactor = 1f - Mathf.SmoothStep(0f, 1f, actionAlpha);
    float angleDisplacement = turnSpeed * slowdownFactor * speedFactor * actionFactor * Time.deltaTime;
    walkAngle = Mathf.MoveTowardsAngle(walkAngle, targetAngle, angleDisplacement);
    
    float moveDistance = walkSpeed * slowdownFactor * speedFactor * actionFactor;
    Vector2 moveOffset = walkDirection * moveDistance * Time.deltaTime;
    // Clamping keeps the spider on the web even when its heading points outward.
    location = Vector2.ClampMagnitude(location + moveOffset, webRadius);
    
    transform.position = ComputePosition();
    
    // Walk cycle speed follows actual speed; at full factors 0.35 * 25 gives 8.75.
    walkState.speed = moveDistance * animationSpeed;

    if (webRoot != null && updateWebTarget)
    {
      UpdateWebTarget();
    }
  }
  
  private void UpdateWebTarget()
  {
    Renderer[] webs = webRoot.GetComponentsInChildren<Renderer>();
    foreach (Renderer web in webs)
    {
      foreach (Material material in web.materials)
      {
        string targetXPropName = "_TargetX";
        string targetYPropName = "_TargetY";
        // Materials lacking either property are skipped.
        if (!(material.HasProperty(targetXPropName) && material.HasProperty(targetYPropName)))
        {
          continue;
        }
        
        material.SetFloat(targetXPropName, location.x);
        material.SetFloat(targetYPropName, location.y);
      }
    }
  }
  
  private void UpdateOrientation()
  {
    transform.rotation = ComputeRotation();
  }
  
  private float ComputeSlowdown(Vector2 target, Vector2 focus)
  {
    float distance = (target - focus).magnitude;
    float distanceRange = slowdownDistanceMax - slowdownDistanceMin;
    
    float scale = (distance - slowdownDistanceMin) / distanceRange;
    float slowdown = Mathf.Clamp01(scale);
    return slowdown;
  }
  
  private void UpdateCuriosity()
  {
    if (!hunting) { return; }
    
    // While following input, a curiosity point the spider has nearly reached is replaced at once;
    // otherwise a new one comes after a random cooldown of 0.5 to 1 s.
    if (followInput && IsTooClose(curiosity))
    {
      SetRandomCuriosity();
    }
    else
    {
      curiosityUpdateCooldown = curiosityUpdateCooldown - Time.deltaTime;
      if (curiosityUpdateCooldown > 0f)
      {
        return;
      }
      
      float delayMin = curiosityUpdateDelayMin;
      float delayMax = curiosityUpdateDelayMax;
      float delay = Random.Range(delayMin, delayMax);
      
      curiosityUpdateCooldown = delay;
      SetRandomCuriosity();
    }
  }
  
  private bool IsTooClose(Vector2 target)
  {
    float distance = Vector2.Distance(target, location);
    return distance < tooCloseToFollowDistance;
  }

  public void SetRandomCuriosity()
  {
    // Angle and radius are both uniform, so points gather more densely near the centre than an
    // even spread over the disc.
    float angle = Random.Range(0f, Mathf.PI * 2f);
    float radius = Random.Range(0f, webRadius);
    float x = radius * Mathf.Cos(angle);
    float y = radius * Mathf.Sin(angle);
    curiosity = new Vector2(x, y);
  }

  private Vector3 ComputePosition()
  {
    Vector3 planePos = planeReference.position;
    Vector3 planeForward = planeReference.forward;
    Vector3 planeRight = planeReference.right;
    
    Vector3 offset = location.x * planeRight + location.y * planeForward;
    
    return planePos + offset * worldScale;
  }
  
  private Quaternion ComputeRotation()
  {
    Quaternion toCamRotation = ComputeToCameraRotation();

    Quaternion relativeAdjustment = actionRotationAdjustment;
    Quaternion relativeRotation = toCamRotation * relativeAdjustment;

    // Negating walkAngle turns the angle measured from right toward forward into the yaw direction
    // used here, so 90 degrees faces the plane's forward axis.
    Quaternion linearPlaneRotation = planeReference.rotation * Quaternion.Euler(0f, -walkAngle, 0f);
    // An actionAlpha of 0 gives the walking pose, and 1 gives the camera-facing action pose.
    Quaternion planeRotation = Quaternion.Lerp(linearPlaneRotation, relativeRotation, actionAlpha);
    return planeRotation;
  }
  
  private Quaternion ComputeToCameraRotation()
  {
    Vector3 spiderPos = transform.position;

    Vector3 cameraPos = Camera.main.transform.position;
    Vector3 cameraUp = Camera.main.transform.up;

    Quaternion lookCameraRotation = Quaternion.LookRotation(cameraPos - spiderPos, cameraUp);
    
    return lookCameraRotation;
  }

	private void UpdateActionAlpha()
	{
    // Until the first BeginAction, actionAlpha stays at 0.
    if (actionState == null) { return; }
    actionAlpha = actionState.weight;
	}
	
	private void UpdateWorldScale()
	{
		Vector3 scale = transform.lossyScale;
		// The average of the three axes; it is only refreshed in Reset.
		worldScale = (scale.x + scale.y + scale.z) / 3f;
	}
	
	public void BeginAction(AnimationState state)
	{
		actionState = state;
		actionState.time = 0f;
	}
	
	private void Start()
	{
	  InitializeAnimations();
	}
	
	public void Reset()
	{
    UpdateWorldScale();
    ReturnToIdle();
		// The integer overload yields whole degrees from 0 to 359.
		walkAngle = Random.Range(0, 360);
		destination = Vector2.zero;
		location = Vector2.zero;
    // Hunting stays off until StartHunting, so destination and curiosity are not updated
    // meanwhile.
    hunting = false;
	}
	
	public void ReturnToIdle()
	{
	  spiderAnimation.CrossFade(walkAnimationName);
	}
	
	private void Update()
	{
	  // Rotation is set before this frame's movement, so it uses last frame's position and
	  // heading.
	  UpdateActionAlpha();
	  
    UpdateOrientation();
    UpdateDestination();
    UpdateCuriosity();
    UpdateDetermination();
    UpdateSpeedFactor();
    UpdateMovement();
	}
}
