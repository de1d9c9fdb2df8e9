using UnityEngine;

using UnityFacade;

public class AnimatorImpl : MonoBehaviour, ViewAnimator {
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// Plays nothing and never calls the given delegate.
	/// </summary>
	public void playFlip(ViewAnimatorDelegate _delegate) {
	}
}
