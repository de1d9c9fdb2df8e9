/*
 * Static helpers that pick animation clips by length, randomly or by a progress value, and test
 * whether an AnimationState is still running.
 */
using UnityEngine;

public class AnimationUtil {
    /// <summary>
    /// Picks the clip whose length is closest to duration, then sets normalizedSpeed to 1 /
    /// duration so it spans that many seconds; e.g. 2 seconds gives 0.5.
    /// </summary>
    public static string ScaledAnimation (Animation anim, string[] names, float duration) {
		string bestName = null;
		float bestError = 0;
		for (int i=0; i<names.Length; i++) {
			string name = names[i];
			float original = anim[name].length;
			float error = Mathf.Abs(duration - original);
			if (bestName == null || error < bestError) {
				bestName = name;
				bestError = error;
			}
		}
		if(anim[bestName] == null){
			Debug.LogError("Could not find animation:"+bestName);
		}
		anim[bestName].normalizedSpeed = 1f / duration; // scale
		return bestName;
	}

	public static bool IsWaitingForAnimation (AnimationState state, float threshold) {
		return state  &&  AnimationIsPlaying(state, threshold);
	}

	public static string RandomAnimation (string[] names) {
		return names[Random.Range(0, names.Length)];
	}
	
	/// <summary>
	/// Maps alpha in 0..1 onto the array, e.g. 4 names with alpha 0.5 give index 2, and alpha 1
	/// gives 4, clamped to 3.
	/// </summary>
	public static string LinearAnimation (string[] names, float alpha) {
		int index = Mathf.FloorToInt(alpha * names.Length);
		return names[Mathf.Clamp(index, 0, names.Length - 1)];
	}

	public static bool AnimationIsPlaying (AnimationState state, float threshold) {
	if (! state.enabled)
		return false;
	else if (state.speed >= 0)
		return state.normalizedTime < threshold;
	else 
		return state.normalizedTime > 0;
	}

	public static bool AnimationIsPlayingLeft (AnimationState state, float left) {
		if (! state.enabled)
			return false;
		else 
			return (state.length - state.time) / state.speed > left;
	}
}
