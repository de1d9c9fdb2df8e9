/*
 * Drives a spider creature on top of the shared Creature behaviour. Each override calls the base
 * first, then passes the state change on to SpiderMovement or swaps shaders and colours. Spawn
 * must run before the rendering overrides, because it creates the SpiderMedia instance that
 * supplies materials and sounds, and it collects the spider's renderers. Combat and scare
 * transitions switch the movement's hunting flag. Attacks start an action animation whose state is
 * handed to the movement.
 */
using System;
using UnityEngine;

public class SpiderControl : Creature
{
	public SpiderMedia mediaPrefab = null;
	/// <summary>
	/// Created once from mediaPrefab in CreateMediaInstance; it stays null until the first Spawn,
	/// which is why GetFightLoop checks it.
	/// </summary>
	protected SpiderMedia mediaInstance = null;
	
	public SpiderMovement movement = null;
	/// <summary>
	/// Filled in Spawn from the renderers under the movement's animation; the shader swaps loop
	/// over it, so they need Spawn to have run.
	/// </summary>
	protected Renderer[] spiderRenders = null;
	public Renderer[] treeRenders = null;
	public Renderer[] webRenders = null;
	public Color webTint = Color.white;

	/// <summary>
	/// Order matters: the media exists before anything reads its materials, and movement.Reset,
	/// which leaves hunting off, runs before base.Spawn.
	/// </summary>
	public override void Spawn()
	{
		CreateMediaInstance();
		
		LocateReplacedRenders();
		movement.Reset();

		base.Spawn();
	}

	public override string GetCreatureBaseTypeName() { return "Spider"; }

	private void LocateReplacedRenders()
	{
		spiderRenders = movement.spiderAnimation.GetComponentsInChildren<Renderer>();
	}

	protected void Action(float duration)
	{
		string[] actionAnimations = movement.GetActionAnimationNames();
		string animationName = AnimationUtil.ScaledAnimation(snakeAni, actionAnimations, duration);
		AnimationState animationState = snakeAni[animationName];
		
		// Real playing time is clip length divided by playback speed; a 2 s clip at speed 1.25
		// lasts 1.6 s, giving a 0.24 s crossfade.
		float animationDuration = animationState.length / animationState.normalizedSpeed;
		float crossfadeDuration = 0.15f * animationDuration; // percentage of animation duration
		if (debug) { Debug.Log("AnimationDuration: " + animationDuration); }
		if (debug) { Debug.Log("CrossfadeDuration: " + crossfadeDuration); }

		WaitForAnimation(animationState);
		snakeAni.CrossFade(animationName, crossfadeDuration);
		// Handing over the state lets the movement read its blend weight each frame to slow the
		// walk and turn the spider toward the camera.
		movement.BeginAction(animationState);

		if (debug) { Debug.Log("Action: " + duration); }
	}
	
	protected override void Attack()
	{
		base.Attack();

		Action(attackDuration);
	}

	protected override void Scare()
	{
		base.Scare();

		WaitForAnimation(null);
	}

	protected override void BeginCombat()
	{
		base.BeginCombat();
		
		movement.StartHunting();
	}
	
	protected override void StopScare()
	{
		base.StopScare();
		
		movement.ReturnToIdle();
		movement.StartHunting();
	}

	protected override void ReturnCreatureState()
	{
		base.ReturnCreatureState();
		
		movement.ReturnToIdle();
		movement.StopHunting();
	}
	
	/// <summary>
	/// The spider has no behaviour for these simulation hooks.
	/// </summary>
	protected override void SimulateAttack() { }
	protected override void SimulateScare() { }
	protected override void SimulateReady() { }
	protected override void SimulateBehaviour() { }
	protected override void AggravationIncreased() { }

	/// <summary>
	/// Every material on the spider, tree and web renderers gets the matching transparent shader
	/// from the media instance; web colours are also multiplied by webTint.
	/// </summary>
	protected override void SetTransparent(Color color)
	{
		foreach (Renderer renderer in spiderRenders)
		{
			foreach (Material material in renderer.materials)
			{
				material.shader = mediaInstance.transparentSpiderShader.shader;
				material.color = color;
			}
		}
		
		foreach (Renderer renderer in treeRenders)
		{
			foreach (Material material in renderer.materials)
			{
				material.shader = mediaInstance.transparentTreeShader.shader;
				material.color = color;
			}
		}
		
		foreach (Renderer renderer in webRenders)
		{
			foreach (Material material in renderer.materials)
			{
				material.shader = mediaInstance.transparentWebShader.shader;
				material.color = webTint * color;
			}
		}
	}
	
	protected override void SetOpaque()
	{
		foreach (Renderer renderer in spiderRenders)
		{
			foreach (Material material in renderer.materials)
			{
				material.shader = mediaInstance.opaqueSpiderShader.shader;
				material.color = Color.white;
			}
		}
		
		foreach (Renderer renderer in treeRenders)
		{
			foreach (Material material in renderer.materials)
			{
				material.shader = mediaInstance.opaqueTreeShader.shader;
				material.color = Color.white;
			}
		}
		
		foreach (Renderer renderer in webRenders)
		{
			foreach (Material material in renderer.materials)
			{
				material.shader = mediaInstance.transparentWebShader.shader;
				material.color = webTint * Color.white;
			}
		}
	}

	protected override AudioSource GetFightLoop()
	{
		if (mediaInstance == null) { return null; }
		return mediaInstance.fightLoop;
	}
	
	private void CreateMediaInstance()
	{
		// Repeated Spawn calls reuse the one media instance.
		if (mediaInstance != null) { return; }
		
		mediaInstance = Instantiate(mediaPrefab);
		// Zeroed after reparenting, so the media sits on this transform.
		mediaInstance.transform.parent = transform;
		mediaInstance.transform.localPosition = Vector3.zero;
	}

	public override void Wakeup()
	{
		base.Wakeup();
		
		TryPlaySound(mediaInstance.wakeupSound);
		// The argument is the start delay passed to AudioSource.Play, counted in samples.
		mediaInstance.scareEffectSoundWakeup.Play(22050);
	}
}
