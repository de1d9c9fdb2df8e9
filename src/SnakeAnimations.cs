/*
 * Sets up a snake's legacy Animation states by name before they are played. Each state is disabled
 * with a wrap mode and layer chosen for its role. Mouth and tongue states blend additively on
 * their own layers, over the body animations.
 */
using UnityEngine;

public class SnakeAnimations {
	public static int PoseLayer = 10;
	private static int MouthLayer = 3;
	private static int ToungeLayer = 2;
	private static int StandardPoseLayer = 1;
	public static int AttackLayer = 1;
	private static int IdleLayer = 1;

	/// <summary>
	/// Missing tongue or mouth clips only produce warnings, while missing wakeup, idle or standard
	/// pose clips produce errors; processing continues in every case.
	/// </summary>
	public static void InitializeAnimations(SnakeControl snake, Animation snakeAni){
		string toungeAniName = snake.toungeAniName;
		string[] wakeupAniNames = snake.wakeupAniNames;
		string[] idleAwakeAniNames = snake.idleAwakeAniNames;
		string standardPoseAniName = snake.standardPoseAniName;
		string mouthAniName = snake.mouthAniName;
		
		AnimationState toungeState = snakeAni[toungeAniName];
		if(toungeState != null){
			InitToungeState(toungeState);
		} else {
			Debug.LogWarning("Could not init toungeAniName: "+toungeAniName);
		}
		
		foreach(string wakeupAniName in wakeupAniNames){
			if(snakeAni[wakeupAniName] != null){
				InitWakeupState(snakeAni[wakeupAniName]);
			} else {
				Debug.LogError("Could not init wakeupAniNames: "+wakeupAniName);
			}
		}
		
		foreach(string idleAwakeAniName in idleAwakeAniNames){
			if(snakeAni[idleAwakeAniName] != null){
				InitIdleAwakeState(snakeAni[idleAwakeAniName]);
			} else {
				Debug.LogError("Could not init idleAwakeAniNames: "+idleAwakeAniName);
			}
		}
		
		AnimationState standardPoseState = snakeAni[standardPoseAniName];
		if(standardPoseState != null){
			InitStandardPoseState(standardPoseState);
		} else {
			Debug.LogError("Could not init standardPoseAniName: "+standardPoseAniName);
		}
		
		AnimationState mouthAniState = snakeAni[mouthAniName];
		if(mouthAniState != null){
			InitMouthState(mouthAniState);
		} else {
			Debug.LogWarning("Could not init mouthAniName: "+mouthAniName);
		}
		
	}
	
	static void InitMouthState(AnimationState state){
		state.enabled = false;
		// ClampForever holds the last frame, so the mouth stays open or closed once the clip
		// reaches an end.
		state.wrapMode = WrapMode.ClampForever;
		state.blendMode = AnimationBlendMode.Additive;
		state.weight = 1;
		state.layer = MouthLayer;
	}
	
	static void InitStandardPoseState(AnimationState state){
		state.wrapMode = WrapMode.Loop;
		state.enabled = false;
		state.layer = StandardPoseLayer;
		state.time = 0;
	}

	static void InitToungeState(AnimationState state){
		state.blendMode = AnimationBlendMode.Additive;
		// PingPong makes the tongue flick out and back without a jump to the first frame.
		state.wrapMode = WrapMode.PingPong;
		state.enabled = false;
		state.time = 0;
		state.layer = ToungeLayer;
		state.speed = 1f;
	}
	
	static void InitIdleAwakeState(AnimationState state){
		state.wrapMode = WrapMode.ClampForever;
		state.enabled = false;
		state.layer = IdleLayer;
		state.time = 0;
	}
	
	static void InitWakeupState(AnimationState state){
		// Wakeup states keep their default layer; only wrap mode and enabled are set.
		state.wrapMode = WrapMode.ClampForever;
		state.enabled = false;
	}
}
