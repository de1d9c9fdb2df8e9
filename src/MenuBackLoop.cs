/*
 * Keeps one menu music loop alive across scene loads. The first instance claims
 * Game.CurrentMenuLoop and survives. Later copies destroy themselves. FadeLoop schedules a volume
 * fade, and StopLoop frees the slot.
 */
using UnityEngine;

public class MenuBackLoop : MonoBehaviour
{
	public AudioSource loopSound;
	
	/// <summary>
	/// Negative infinity keeps the clamped ratio at 0 and the volume at 1 until FadeLoop resets the
	/// timer.
	/// </summary>
	private float fadeOutTimer = Mathf.NegativeInfinity;
	private float fadeOutDuration = 0.5f;

	public void Awake()
	{
		if (Game.CurrentMenuLoop == null) {
			Game.CurrentMenuLoop = this;
			transform.parent = null;
			Object.DontDestroyOnLoad(gameObject);
		} else {
			Object.Destroy(gameObject);
		}
	}

	void Update ()
	{
		fadeOutTimer += Time.deltaTime;
		float fadeOutRatio = fadeOutTimer / fadeOutDuration;
		float fadedOut = Mathf.Clamp01(fadeOutRatio);
		loopSound.volume = 1f - fadedOut;
	}
	
	public void PlayLoop()
	{
		if (loopSound.isPlaying) return;
		
		loopSound.Play();
	}
	
	/// <summary>
	/// A negative start holds full volume for delay seconds. With delay 1 and duration 0.5, the
	/// loop is silent 1.5 seconds after the call.
	/// </summary>
	public void FadeLoop(float delay, float duration)
	{
		fadeOutTimer = -delay;
		fadeOutDuration = duration;
	}
	
	public void StopLoop()
	{
		Game.CurrentMenuLoop = null;
		Object.Destroy(gameObject);
	}
}
