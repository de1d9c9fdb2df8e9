/*
 * Eases a position from its current value toward a target. MoveTo restarts progress at zero from
 * the current pose, and each UpdatePos advances it by deltaTime over duration and applies
 * SmoothStep. UpdatePos returns true on arrival.
 */
using UnityEngine;

class SmoothTranslation {
	private Vector3 posePrev;
	private Vector3 poseCurr;
	private Vector3 poseNext;
	
	private float poseAlpha;
	private float poseRate;
	
	private void MoveTo(Vector2 dest, float time){
		poseAlpha = 0;
		posePrev = poseCurr;
		poseRate = 1f/time;
		poseNext = dest;
	}
	
	private bool UpdatePos(){
		float alpha = poseRate * Time.deltaTime;
		poseAlpha = Mathf.MoveTowards(poseAlpha, 1.0f, alpha);
		float ease = Mathf.SmoothStep(0.0f, 1.0f, poseAlpha);
		poseCurr = Vector3.Lerp(posePrev, poseNext, ease);

		return poseAlpha >= 1;
	}
	
}
