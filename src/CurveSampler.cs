/*
 * Samples the default animation clip at maxSamples evenly spaced points, one per frame. Update
 * poses the animation, then LateUpdate spawns a nodePrefab copy under nodeRoot at the sampler's
 * pose and advances sampleFrame.
 */
using UnityEngine;

public class CurveSampler : MonoBehaviour {
	public string animName;
	private int sampleFrame;
	public GameObject sampler;
	public GameObject nodePrefab;
	public GameObject nodeRoot;
	public int maxSamples = 100;
	
	// run first
	void Start () {
	
		// Without a clip the component disables itself, so neither Update nor LateUpdate runs.
		if ( animation.clip == null ) {
			enabled = false;
			return;
		}
		
		animName = animation.clip.name;
		animation.Play(animName);
	}
	
	// update
	void Update () {
	
		if ( sampleFrame >= maxSamples ) {
			return;
		}
		
		Debug.Log("Sampling "+sampleFrame+".");
		
		// The float cast avoids integer division. With maxSamples 100, frame 25 gives 0.25; the
		// last frame, 99, gives 0.99, so time 1.0 is never sampled.
		float alpha = (float)sampleFrame / maxSamples;
		Debug.Log("Alpha: "+alpha);
		
		// The state is enabled only around Sample(), so the pose is applied once and the state
		// does not keep driving the object afterwards.
		animation[animName].enabled = true;
        animation[animName].normalizedTime = alpha;
		animation.Sample();
        animation[animName].enabled = false;
		
		// increment frame count is handled in late update
	}
	
	void LateUpdate() {
	
		if ( sampleFrame >= maxSamples ) {
			return;
		}
		
		// Pads to three digits, so frame 7 gives "node007Of100".
		string sampleFrameString = string.Format( "{0:000}", sampleFrame );
	
		Vector3 pos = sampler.transform.position;
		Quaternion rot = sampler.transform.rotation;
		
		// instantiate node
		GameObject node = Instantiate(nodePrefab, pos, rot) as GameObject;
		
		// set the root as the parent
		node.transform.parent = nodeRoot.transform;
		
		// name node in the hierarchy
		node.transform.name = "node"+sampleFrameString+"Of"+maxSamples;
		
		Debug.Log("pos: "+pos);
		
		sampleFrame ++;
		
		if ( sampleFrame >= maxSamples ) {
			Debug.Log("Sampling complete!");
		}
	}
	
}
