/*
 * Loops and plays one named clip on this object's legacy Animation as soon as the scene starts.
 */
using UnityEngine;

public class SpiderAnimTest : MonoBehaviour {

	public SpiderAnimTest() {
	}

	// Use this for initialization
	void Start () {
		animation["Take 001"].wrapMode = WrapMode.Loop;
		animation.Play("Take 001");
	}
}
