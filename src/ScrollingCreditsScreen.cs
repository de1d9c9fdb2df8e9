/*
 * Credits screen with a two-column list that scrolls upward over a background image. MenuUpdate
 * advances the scroll time. The inherited fade-out starts on any key, or from OnGUI once the last
 * entry has passed the top. When the fade-out completes, the screen returns to the main menu.
 * OnGUI places titles at x 224 and names at x 256 of the reference canvas, one line for each
 * newline-separated part.
 */
using UnityEngine;

public class ScrollingCreditsScreen : MenuScreen {
	
	public Texture2D backgroundTexture;
	
	private float displayTime = 0f;
	private float scrollSpeed = 0.1f;
	
	private string[] titles = {
		"Executive Producer",
		"Project Manager",
		"Lead Programmer",
		"Game Programmer",
		"Snake Models\n& Animation",
		"Environment, Lighting\n& Graphic Design",
		"Sound Design & Music",
		"Killer Spiders Graphics",
		"3D Graphics Assistants",
		"Marketing & User testing",
		"Social Media Marketing",
		"Thanks To",
		"Copyright 2013",
	};
	private string[] names = {
		"Alex Carter",
		"Brian Holt\nmotionworks.example",
		"Chris Daley\n& Daniel Ford",
		"Daniel Ford",
		"Erik Lane",
		"Brian Holt\n& Frank Moss",
		"Tonal Works",
		"Gary Nolan",
		"Henry Wade\n& Ian Price",
		"Julia Stone\n& Karen Webb",
		"Leo Marsh",
		"Mark Reed",
		"Example Studio",
	};

	protected override void MenuUpdate () {
		this.displayTime += Time.deltaTime;
		
		if (this.sceneFadeOutTimer > sceneFadeOutDuration) {
			Game.GetInstance().GoToMainMenu(false);
		}

		if (Input.anyKey && !IsFadingOut()) {
			Game.GetInstance().PlayButtonRelease();
			
			this.sceneFadeOutTimer = 0f;
		}
	}

	void OnGUI() {
		if (Event.current.type != EventType.repaint) {
			return;
		}

		GUI.DrawTexture(Rez.RectCoveringCanvas(), backgroundTexture);
	
		TextRenderer text = Game.GetInstance().text;
		
		float scale = Rez.BorderedScale();
		// The list starts just below the bottom edge and rises a tenth of the 320-unit canvas
		// height per second, scaled to the screen.
		float canvasDistance = -320f * scale * (this.scrollSpeed * this.displayTime);
		float yTitle = Screen.height + canvasDistance;
		int lineCount = Mathf.Min(titles.Length, names.Length);
		for (int line = 0; line < lineCount; line++) {
			float yTitleOffset = yTitle;
			string[] titleLines = this.titles[line].Split('\n');
			foreach (string titleLine in titleLines) {
				Rect titleRect = Rez.RectFrom480x320Bordered(224f, 0f, 0f, 0f);
				float y = titleRect.y + yTitleOffset;
				if (IsLineVisible(y, scale)) {

					text.DrawTextLineMedium(1f, titleRect.x, y,
					                        0.12f * scale, titleLine, 1f, 0.5f);
				}
				yTitleOffset += 16f * scale;
			}
			
			float yNameOffset = yTitle;
			string[] nameLines = this.names[line].Split('\n');
			foreach (string nameLine in nameLines) {
				Rect nameRect = Rez.RectFrom480x320Bordered(256f, 0f, 0f, 0f);
				float y = nameRect.y + yNameOffset;
				if (IsLineVisible(y, scale)) {				
					text.DrawTextLineMedium(1f, nameRect.x, y,
					                        0.12f * scale, nameLine, 0f, 0.5f);
				}
				yNameOffset += 16f * scale;
			}
			
			// Each entry is as tall as its taller column plus a 24-unit gap, so a two-line name
			// pushes the next entry down.
			yTitle = Mathf.Max(yTitleOffset, yNameOffset);
			yTitle += 24f * scale;
		}
		
		// yTitle now lies below the last entry. Once it is above the screen, the fade-out starts.
		if (yTitle < 0 && !IsFadingOut()) {
			this.sceneFadeOutTimer = 0f;
		}
		
		DrawBlackOverlay();
	}
	
	private bool IsLineVisible(float y, float s) {
		// Lines within 16 units beyond either edge still draw, so they slide in and out instead of
		// popping.
		return y >= -16f * s && y <= Screen.height + 16f * s;
	}
}
