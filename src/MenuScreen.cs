/*
 * Base class for menu screens that draw with immediate-mode GUI and take button presses from a
 * mouse or touch. Update waits out a short frame pause, advances the fade-in and fade-out timers,
 * then calls the subclass's MenuUpdate. Subclasses check their buttons with CheckDefaultButtons or
 * CheckButtonList and receive ButtonClicked when input is released over the button that was
 * pressed. The drawing helpers read the same pressed and hovered state to choose textures, and
 * they draw black fade overlays from the timers. Static helpers build solid textures and draw
 * cropped images and borders.
 */
using UnityEngine;

public abstract class MenuScreen : MonoBehaviour {
	
	public delegate bool Switch();
	/// <summary>
	/// A screen-space rectangle with an optional Switch. A null Switch means always enabled;
	/// otherwise the Switch is asked again each time.
	/// </summary>
	public class Button {
		protected Rect r;
		protected Switch s;
		
		public Button(Rect r) {
			this.r = r;
			this.s = null;
		}
		public Button(Rect r, Switch s) {
			this.r = r;
			this.s = s;
		}
		
		public virtual Rect GetRect() { return r; }
		public virtual bool IsEnabled() { return s == null || s(); }
	}
	
	protected Texture2D blackTexture;
	
	protected float sceneFadeInTimer;
	protected float sceneFadeOutTimer;
	
	private bool touched;
	
	private Button pressedBtn;
	private Button hoveredBtn;
	
	private Button[] buttons;
	
	private static bool usingTouchInput = true;
	
	/// <summary>
	/// Update returns early while the decremented counter is still positive, so the first nine
	/// frames advance no timers and never call MenuUpdate.
	/// </summary>
	private int framePause = 10;

    protected float sceneFadeInDuration = 0.25f;
    protected float sceneFadeOutDuration = 0.5f;

	protected virtual void Start() {
		blackTexture = CreateBlackTexture();
		InitializeMenu();
	}

	protected void InitializeMenu()
	{
		// Negative infinity means not fading out. IsFadingOut tests for it, adding deltaTime
		// leaves it unchanged, and the fade-out opacity clamps to 0.
		sceneFadeOutTimer = Mathf.NegativeInfinity;
		sceneFadeInTimer = 0;
		pressedBtn = null;
		hoveredBtn = null;
	}
	
	protected virtual void Update() {
		if (--framePause > 0) return;
		
		sceneFadeInTimer += Time.deltaTime;
		sceneFadeOutTimer += Time.deltaTime;

		MenuUpdate();
	}
	
	public static Texture2D CreateBlackTexture()
	{
		Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
		tex.SetPixel(0, 0, Color.black);
		tex.SetPixel(1, 0, Color.black);
		tex.SetPixel(0, 1, Color.black);
		tex.SetPixel(1, 1, Color.black);
		tex.Apply();
		return tex;
	}
	
	public static Texture2D CreateTexture(Color c)
	{
		Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
		tex.SetPixel(0, 0, c);
		tex.SetPixel(1, 0, c);
		tex.SetPixel(0, 1, c);
		tex.SetPixel(1, 1, c);
		tex.Apply();
		return tex;
	}

	protected bool IsFadingOut()
	{
		return sceneFadeOutTimer != Mathf.NegativeInfinity;
	}
	
	protected void DrawBlackOverlay() {
		// Fade-in draws black fading to clear. For example, 0.125 s into a 0.25 s fade draws black
		// at 0.5 alpha. The fade-out does the reverse once its timer is set to a finite value.
		float fadeInRatio = sceneFadeInTimer / this.sceneFadeInDuration;
		float fadeInOpacity = Mathf.Clamp01(fadeInRatio);
		TryDrawFadeOverlay(1f - fadeInOpacity, blackTexture);
		float fadeOutRatio = sceneFadeOutTimer / this.sceneFadeOutDuration;
		float fadeOutOpacity = Mathf.Clamp01(fadeOutRatio);
		TryDrawFadeOverlay(fadeOutOpacity, blackTexture);
	}

	protected void TryDrawFadeOverlay(float opacity, Texture tex) {
		Rect r = Rez.RectCoveringEntireScreen();
		TryDrawFadeOverlay(opacity, tex, r);
	}

	protected void TryDrawFadeOverlay(float opacity, Texture tex, Rect r) {
		// Zero or negative opacity draws nothing. GUI.color is restored afterwards so later draws
		// are not tinted.
		if (opacity <= 0f) {
			return;
		}
		Color c = GUI.color;
		GUI.color = new Color(1f, 1f, 1f, opacity);
		GUI.DrawTexture(r, tex);
		GUI.color = c;
	}

	protected bool IsPressingButton()
	{
		return pressedBtn != null;
	}

	protected void SetDefaultButtons(params Button[] btns)
	{
		buttons = btns;
	}
	
	protected bool DisplayButtonPressed(Button btn)
	{
		bool hovered = hoveredBtn == btn;
		bool pressed = pressedBtn == btn;
		// With touch input, a button looks pressed only while the press that began on it is still
		// over it. With a mouse, hovering alone highlights it, unless input is held after pressing
		// elsewhere.
		if (usingTouchInput) return pressed && hovered;
		return hovered && (!touched || pressed);
	}

	protected void DrawButton(Button btn, Texture pressedTex, Texture normalTex)
	{
		if (DisplayButtonPressed(btn))
			GUI.DrawTexture(btn.GetRect(), pressedTex);
		else
			GUI.DrawTexture(btn.GetRect(), normalTex);
	}
	
	protected void DrawButton(Rect area, Button btn, Texture pressedTex, Texture normalTex)
	{
		if (DisplayButtonPressed(btn))
			GUI.DrawTexture(area, pressedTex);
		else
			GUI.DrawTexture(area, normalTex);
	}
	
	protected void CheckDefaultButtons() {
		CheckButtonList(buttons);
	}

	protected void CheckButtonList(params Button[] buttons) {
		// True while any key or mouse button is held.
		touched = Input.anyKey;

		// A pressed button that has become disabled is dropped, so releasing cannot fire it.
		if (pressedBtn != null && !pressedBtn.IsEnabled())
			pressedBtn = null;

		// Under touch input, hover only updates while input is held. The y coordinate is flipped
		// because Input measures from the bottom, while GUI rects measure from the top. When rects
		// overlap, the last enabled match in the list wins.
		if(touched || !usingTouchInput) {
			hoveredBtn = null;
			
			Vector2 touchPos = Input.mousePosition;
			touchPos.y = Screen.height - touchPos.y;
			
			foreach (Button b in buttons) {
				if (!b.IsEnabled()) continue;
				
				if(WithinButton(b, touchPos)) {
					hoveredBtn = b;
				}
			}
		}

		if (Input.anyKeyDown) {
			pressedBtn = hoveredBtn;
			
			if (pressedBtn != null) Game.GetInstance().PlayButtonPress();
		}
		
		// A click fires on the frame input is released while the pointer is still over the pressed
		// button. A release anywhere else only clears the press.
		if (!touched && pressedBtn == hoveredBtn) {
			if (pressedBtn != null) {
				ButtonClicked(pressedBtn);
			}
			pressedBtn = null;
		}
		
		if (!touched) {
			pressedBtn = null;
		}
	}

	protected virtual void ButtonClicked(Button btn)
	{
	}
	
	private bool WithinButton(Button btn, Vector2 p)
	{
		return btn.GetRect().Contains(p);
	}
	
	public static void FillCenteredCrop(Rect r, Texture2D tex, float texRatio)
	{
		// Crops the texture coordinates so the texture fills r without stretching. For example,
		// with r at 2:1 and texRatio 1, heightRatio is 2, giving a UV rect of (0, 0.25, 1, 0.5):
		// full width and the middle half of the height.
		float screenRatio = r.width / r.height;
		float heightRatio = screenRatio / texRatio;

		float invHeightScale = (heightRatio > 1f) ? 1f : 1f / heightRatio;
		float heightScale = (heightRatio < 1f) ? 1f : heightRatio;

		float offsetX = (1f - 1f / invHeightScale) / 2f;
		float offsetY = (1f - 1f / heightScale) / 2f;
		
		Rect texRect = new Rect(offsetX, offsetY, 1f / invHeightScale, 1f / heightScale);
		GUI.DrawTextureWithTexCoords(r, tex, texRect);
	}
	
	/// <summary>
	/// Top and bottom strips span the full width, and the side strips fit between them so the
	/// corners are not drawn twice. Returns the rect inside the border.
	/// </summary>
	public static Rect FillBorder(Rect r, float b, Texture2D borderTex)
	{
		Rect borderRect = new Rect(r.x, r.y, r.width, b);
		GUI.DrawTexture(borderRect, borderTex);
		
		borderRect = new Rect(r.x, r.yMax - b, r.width, b);
		GUI.DrawTexture(borderRect, borderTex);
		
		borderRect = new Rect(r.x, r.y + b, b, r.height - 2f * b);
		GUI.DrawTexture(borderRect, borderTex);
		
		borderRect = new Rect(r.xMax - b, r.y + b, b, r.height - 2f * b);
		GUI.DrawTexture(borderRect, borderTex);
		
		return Inside(r, b);
	}
	
	public static Rect Inside(Rect r, float b)
	{
		return new Rect(r.x + b, r.y + b, r.width - 2f * b, r.height - 2f * b);
	}
	
	protected abstract void MenuUpdate();
}
