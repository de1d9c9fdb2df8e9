/*
 * Receives touch down, release and drag positions, each callback returning a bool.
 */
using UnityEngine;

public interface NewGUIEventListener {
	bool GUITouchDown(Vector2 position);
	bool GUITouchRelease(Vector2 position);
	bool GUITouchDrag(Vector2 position);
}
