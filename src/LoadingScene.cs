/*
 * Shows a loading screen: after a ten-frame pause, the loading art fades in over 0.25 s. Once the
 * fade ends, unused assets are released, a collection is forced and the target scene is loaded.
 */
using UnityEngine;

public class LoadingScene : MonoBehaviour {
	public Texture loadingTexture;
	Texture2D blackTexture;
	public Texture2D statusTexture;
	public string sceneToLoad = "Africa";
	/// <summary>
	/// NegativeInfinity keeps the opacity at 0 until the frame pause ends.
	/// </summary>
	float timer = Mathf.NegativeInfinity;
	float duration = 0.25f;
	int framePause = 10;

	// Use this for initialization
	void Start () {
		blackTexture = MenuScreen.CreateBlackTexture ();
	}
	
	// Update is called once per frame
	void Update () {
		timer += Time.deltaTime;
		if (timer > duration) {
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			Cfg.LoadLevelClean(sceneToLoad);
		}
		// On the tenth frame the timer is reset to 0, which starts the fade-in countdown.
		if ((--framePause) == 0) {
			timer = 0f;
		}
	}

	void OnGUI() {
		if (Event.current.type != EventType.Repaint) {
			return;
		}

		GUI.DrawTexture (Rez.RectCoveringEntireScreen (), blackTexture);
		
		Color originalColor = GUI.color;
		float opacity = Mathf.Clamp01(timer / duration);
		GUI.color = new Color(1f, 1f, 1f, opacity);
		
		GUI.DrawTexture (Rez.RectCoveringCanvas (), loadingTexture);
		BlackScene.DrawLoadingStatus(statusTexture);
		GUI.color = originalColor;
	}
}
