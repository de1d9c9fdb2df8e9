using UnityEngine;

/// <summary>
/// Averages frame rate over spans just longer than fpsUpdateDelay rather than per frame.
/// </summary>
public class FPSCounter : MonoBehaviour {

	
	int fpsLastCount;
	/// <summary>
	/// Negative infinity makes the first frame pass the check, storing a baseline; the first fps
	/// value is then zero.
	/// </summary>
	float fpsLastTime = float.NegativeInfinity;
	float fps;
	int fpsUpdateDelay = 1; // seconds between each FPS counter update
	public bool debug;

	// Update once every second or so
	void Update () {
	
		float t = Time.time;
		float dt = t - fpsLastTime;
		
		if ( dt > fpsUpdateDelay ) {

			// TIME
			int c = Time.frameCount;
			int dc = c - fpsLastCount;

			// FPS
			fps = dc / dt;

			if (debug)
				Debug.Log("Fps: "+fps);
			
			// record values
			fpsLastTime = t;
			fpsLastCount = c;
		}
	}
}
