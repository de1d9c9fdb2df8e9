/*
 * Draws credits over a black screen; the first key press, while the fade-out timer still reads
 * negative infinity, plays the button sound and starts the fade, whose end returns to the main
 * menu.
 */
using UnityEngine;

public class CreditsScreen : MenuScreen
{
	public Texture2D creditsTexture;

	protected override void MenuUpdate()
	{
		if (sceneFadeOutTimer > sceneFadeOutDuration)
			Game.GetInstance().GoToMainMenu(false);
		
		if (Input.anyKey && sceneFadeOutTimer == float.NegativeInfinity)
		{
			Game.GetInstance().PlayButtonRelease();
			sceneFadeOutTimer = 0.0f;
		}
	}
	
	void OnGUI()
	{
		if (Event.current.type != EventType.Repaint)
			return;
	
		GUI.DrawTexture(Rez.RectCoveringEntireScreen(), blackTexture);
		GUI.DrawTexture(Rez.RectCoveringCanvas(), creditsTexture);
		DrawBlackOverlay();
	}
}
