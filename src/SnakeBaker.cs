/*
 * Builds snake events from a source hierarchy when the scene starts. Each child of src whose name
 * starts with prefix gets a prefab copy, placed at that child's transform or at a child matching
 * childprefix. The digits after the prefix are read as a frame number and mapped to the
 * SnakeEvent's location.
 */
using UnityEngine;

public class SnakeBaker : MonoBehaviour {
	public Transform src;
	public GameObject prefab;
	
	public string prefix;
	public string childprefix;
	public int minFrame = 1;
	public int maxFrame = 500;
	
	void Start () {
		foreach(Transform t in src){
			if(!t.name.StartsWith(prefix)) continue;
			
			Transform source = FindChild(t);
			
			GameObject snakeObject = Instantiate(prefab);
			Transform snakeTransform = snakeObject.GetComponent<Transform>();
			snakeTransform.parent = transform;
			// The copy takes scale, position and rotation from the located source, so it lands
			// where the source object was placed.
			snakeTransform.localScale = source.localScale;
			snakeTransform.position = source.position;
			snakeTransform.rotation = source.rotation;
			
			snakeTransform.name = t.name;
			
			SnakeEvent se = snakeTransform.GetComponent<SnakeEvent>();
			if(se == null){
				Debug.Log("No snake event present!");
				continue;
			}
			
			// For a child named prefix plus "250", this yields "250".
			string frame = t.name.Substring(prefix.Length);
			TryAssignLocation(se, frame);
		}
	}
	
	private Transform FindChild(Transform t){
		// An empty childprefix uses the matched child itself; if no grandchild matches, that child
		// is used as well.
		if(childprefix.Length <= 0) return t;

		Debug.Log("Searching for prefix in: "+t.name);
		foreach(Transform c in t){
			if(c.name.StartsWith(childprefix))
				return c;
		}
		Debug.LogError("Could not find child from prefix...");
		return t;
	}
	
	private void TryAssignLocation(SnakeEvent evt, string frameTxt){
		int frame;
		if(int.TryParse(frameTxt, out frame)){
			evt.location = frameAlpha(frame);
		} else {
			Debug.LogWarning("Could not parse frame number from: "+frameTxt);
		}
	}
	
	private float frameAlpha(int frame){
		// Maps frames onto a 0 to 1 range: with minFrame 1 and maxFrame 500, frame 250 gives
		// 249/499, about 0.499.
		return (float)(frame-minFrame)/(maxFrame-minFrame);
	}
}
