/*
 * Touch-driven horizontal picture slideshow. currentPicturePosition is a fractional page that
 * follows the finger while touched and otherwise moves toward the integer targetPicturePosition at
 * two pages per second. The target is clamped to 0..pictures.Length, and arriving at
 * pictures.Length, one past the last picture, calls Skipped. OnGUI draws the pictures around the
 * current position and fades the background out past the last one.
 */
using UnityEngine;

public class Slideshow : MenuScreen {
	public Texture2D backgroundTexture;
	public Texture2D[] pictures;
	
	private float touchedPicturePosition = -1;
	/// <summary>
	/// Starting at -1 while the target is 0 makes the first picture slide in over half a second.
	/// </summary>
	private float currentPicturePosition = -1;
	
	private float touchedTime;
	private bool wasTouched;
	
	private Vector2 slideBeginPos = Vector2.zero;

	private float touchMaxDragDistance = 0.05f;
	private float leftTouchRatio = 0.25f;
	
	private float targetPicturePosition;
	private float swipeMaxDuration = 0.25f;
	
	public Texture2D statusTexture;
	
	protected override void MenuUpdate() {
		Game g = Game.GetInstance();

		bool touched = g.IsTouched();
		Vector2 worldPos = g.TouchPosition();

		if (touched && !wasTouched) {
			touchedPicturePosition = currentPicturePosition;
			slideBeginPos = worldPos;

			touchedTime = Time.time;
		}


		// Horizontal drag as a fraction of screen width; dragging across the full width moves one
		// page.
		float xDiff = (worldPos.x - slideBeginPos.x) / Screen.width;


		if (!touched && wasTouched) {

			if (Mathf.Abs(xDiff) > touchMaxDragDistance) {

				float touchedDuration = Time.time - touchedTime;
				Debug.Log("touchedDuration: " + touchedDuration);
				if (touchedDuration < swipeMaxDuration) {
					// A quick swipe moves one page against the drag direction: dragging left gives
					// a negative xDiff and a target one page further on.
					AdjustPictureTarget(-(int) Mathf.Sign(xDiff) );
				} else {
					Debug.Log("currentPicturePosition: " + currentPicturePosition);
					SetPictureTarget( Mathf.RoundToInt( currentPicturePosition ) );
				}
			} else {
				// A touch that barely moved counts as a tap: the left quarter of the screen goes
				// back and the rest goes forward.
				if (worldPos.x < Screen.width * leftTouchRatio) {
					AdjustPictureTarget(-1);
				} else {
					AdjustPictureTarget(1);
				}
			}
		}
		wasTouched = touched;

		if (touched) {
			currentPicturePosition = touchedPicturePosition - xDiff;
		} else {
			float diff = targetPicturePosition - currentPicturePosition;
			float dist = Mathf.Abs(diff);

			float amount = 2f * Time.deltaTime;

			if (amount > dist) {
				currentPicturePosition = targetPicturePosition;
				
				if (targetPicturePosition == pictures.Length) {
					Skipped();
				}
			} else {
				currentPicturePosition += Mathf.Sign(diff) * amount;
			}
		}
	}
	
	private void AdjustPictureTarget(int offset) {
		targetPicturePosition += offset;
		ClampPictureTarget();
	}
	
	private void SetPictureTarget(int position) {
		targetPicturePosition = position;
		ClampPictureTarget();
	}
	
	private void ClampPictureTarget() {
		targetPicturePosition = Mathf.Clamp(targetPicturePosition, 0, pictures.Length);
	}
	
	public virtual void Skipped() {
	}
	
	void OnGUI() {
		if (Event.current.type != EventType.Repaint) {
			return;
		}

		GUI.DrawTexture(Rez.RectCoveringEntireScreen(), blackTexture);

		Color oldColor = GUI.color;
		
		int currentPage = Mathf.FloorToInt(currentPicturePosition);
		int nextPage = currentPage + 1;
		int prevPage = currentPage - 1;
		
		// At an integer position p the offset is 1, which places pictures[p] at x 0 and
		// pictures[p+1] one screen to the right. Between pages the eased offset shifts all three
		// pictures together.
		float offset = Mathf.SmoothStep(0, 1, nextPage - currentPicturePosition);

		float backgroundOffset = currentPicturePosition - (pictures.Length-1);

		if (backgroundTexture) {
			// The background is fully opaque up to the last picture and fades to nothing as the
			// position moves from pictures.Length - 1 to pictures.Length.
			GUI.color = new Color(1, 1, 1, Mathf.Clamp01(1 - backgroundOffset) );
			GUI.DrawTexture(Rez.RectCoveringCanvas(), backgroundTexture);
		}

		if (currentPicturePosition >= pictures.Length - 1) {
			BlackScene.DrawLoadingStatus(statusTexture);
		}

		if (PictureInRange(prevPage + 1)) {
			Rect rect = Rez.RectCoveringCanvas();
			rect.x += Screen.width * (offset - 1);
			GUI.DrawTexture(rect, pictures[prevPage+1]);
		}
		
		if (PictureInRange(currentPage + 1)) {
			Rect rect = Rez.RectCoveringCanvas();
			rect.x += Screen.width * offset;
			GUI.DrawTexture(rect, pictures[currentPage+1]);
		}
		
		if (PictureInRange(nextPage + 1)) {
			Rect rect = Rez.RectCoveringCanvas();
			rect.x += Screen.width * (offset + 1);
			GUI.DrawTexture(rect, pictures[nextPage+1]);			
		}
		
		
		GUI.color = oldColor;

		DrawBlackOverlay();
	}
	
	bool PictureInRange(int index) {
		if (index < 0) {
			return false;
		}
		
		if (index > pictures.Length - 1) {
			return false;
		}
		
		return true;
	}
}
