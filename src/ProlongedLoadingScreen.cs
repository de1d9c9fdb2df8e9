/*
 * Shows a full-screen loading image over black until the first touch, then fades it out over one
 * second. After that it disables itself, drops the loading texture and unloads unused assets.
 * TryDrawScreen is the drawing entry point.
 */
using UnityEngine;

public class ProlongedLoadingScreen : MonoBehaviour {
	
	public Texture loadingTexture;
	public Texture2D statusTexture;
	private Texture2D blackTexture;
	
	void Start () {
		blackTexture = MenuScreen.CreateBlackTexture();
		Game.GetInstance();
	}
	
	/// <summary>
	/// Negative infinity until a touch; adding deltaTime keeps it there, so the fade never starts
	/// on its own.
	/// </summary>
	private float fadeout = -Mathf.Infinity;
	
	private static float fadeoutDuration = 1;

	public bool HasBegunFadingOut(){
		return fadeout != -Mathf.Infinity;
	}

	void Update () {
		Game game = Game.GetInstance();
		if(game.IsTouched() && !HasBegunFadingOut()){
			fadeout = 0;
		}
		
		fadeout += Time.deltaTime;
		
		if(fadeout > fadeoutDuration){
			// Once disabled, Update stops and TryDrawScreen draws nothing.
			enabled = false;
			loadingTexture = null;
			Resources.UnloadUnusedAssets();
		}
	}
	
	//Might not draw the screen!
	//two reasons for that: 1) we are fading away, or 2) we have not been loaded yet.
	public void TryDrawScreen(){
		if(!enabled)
			return;
		
		Color formerColor = GUI.color;
		
		//Fade into the main game!
		float alpha = Mathf.Clamp01(1 - fadeout/fadeoutDuration);
		GUI.color = new Color(1,1,1,alpha);
		
		GUI.DrawTexture(Rez.RectCoveringEntireScreen(), blackTexture);
		
		GUI.DrawTexture(Rez.RectCoveringCanvas(), loadingTexture);
		
		float scaleX = 0.1875f;
		float scaleY = 0.18746339f;
		
		Rect statusWindow = Rez.RectFrom480x320Bordered(720*scaleX, 558*scaleY, 1122*scaleX, 144*scaleY, true, true);
		GUI.DrawTexture(statusWindow, statusTexture);
		
		// Restores the previous GUI colour so later GUI drawing is not tinted.
		GUI.color = formerColor;
	}
}
