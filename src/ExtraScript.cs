using UnityEngine;

/// <summary>
/// Declares empty Start and Update, so attaching it adds no behaviour.
/// </summary>
public class ExtraScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}
}
