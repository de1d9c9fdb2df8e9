using UnityEngine;

/// When flow would have it, just draws the screen black for a couple of
/// frames. That makes the OS draw areas of the screen black which just
/// weren't drawn before. This is also the screen where "Loading..." is
/// printed.
public class BlackScene : MonoBehaviour
{
	private Texture2D blackTexture;
	public Texture2D statusTexture;
	
	// We're trying to draw areas black that haven't been drawn before,
	// but it doesn't matter how many frames we wait. Do something to the
	// other areas of the screen and set a countdown to hide it again.
	private int countdown = 10;
	
	void Start()
	{
		// Compute the texture
		blackTexture = MenuScreen.CreateBlackTexture();
		
		// Collect garbage now because we are about to load a level with
		// skinned meshes. Which create garbage at loading time.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
	void Update()
	{
		// Fires exactly once: the countdown keeps going negative afterwards, so the scene load is
		// requested on the eleventh Update only.
		if (countdown == 0)
		{
			// Collect garbage now because we are about to start
			// rendering a 3D scene with skinned meshes, which create
			// garbage at rendering time.
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			Game.GetInstance().LoadPreparedScene();
		}
		
		countdown--;
	}

	void OnGUI()
	{
		// Layout and input events also reach OnGUI; drawing only on Repaint avoids drawing the
		// textures several times per frame.
		if (Event.current.type != EventType.Repaint)
			return;

		GUI.DrawTexture(Rez.RectCoveringEntireScreen(), blackTexture);
		BlackScene.DrawLoadingStatus(statusTexture);
	}
	
	public static void DrawLoadingStatus(Texture2D statusTexture)
	{
		// Scales the status artwork's pixel coordinates down to the 480x320 layout, e.g. 990 *
		// 0.1875 = 185.6.
		float scaleX = 0.1875f;
		float scaleY = 0.18746339f;
	
		Rect r = Rez.RectFrom480x320Bordered(
				  990 * scaleX,  570 * scaleY,
				  579 * scaleX,  152 * scaleY, true);

		// Resets GUI.color to opaque white so a tint left by earlier GUI code does not colour the
		// status texture.
		GUI.color = new Color(1, 1, 1, 1);
		GUI.DrawTexture(r, statusTexture);
	}
}
