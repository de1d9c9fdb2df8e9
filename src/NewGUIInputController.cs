/*
 * Polls mouse button 0 once per frame, converts the pointer to target-resolution coordinates and
 * classifies each frame as touch begin, drag, swipe, single or multi release, or no touch. Every
 * classification goes through the controller's own listener methods, which forward it to each
 * registered listener in the order added. The inputX, inputY, inputWidth and inputHeight fields,
 * which NewGUICameraSetup fills in its Awake, must be set before Update runs, since Position
 * divides by the two sizes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class NewGUIInputController : MonoBehaviour, NewGUIInputListener {
	private Vector2 firstTouchPosition, currentTouchPosition;
	private bool wasTouchedPreviousFrame = false;
	
	/** You can set it manually, or use Camera Setup class to adjust init on device resolution change. */
	public float inputWidth;
	public float inputHeight;
	public float inputX;
	public float inputY;
	
	/** Fraction of the smaller screen dimension your touch should travel to register swipe touch. */
	public float swipeThresholdRatio = 0.1f;
	public float multiReleaseMaxDelay = 0.25f;
	
	//-----------------------------------------
	//  PUBLIC API
	//-----------------------------------------
	public Vector2 GetFirstTouchPosition() {
		return firstTouchPosition;
	}
	
	public Vector2 GetCurrentTouchPosition() {
		return currentTouchPosition;
	}
	
	public void AddInputListener(NewGUIInputListener listener) {
		listeners.Add(listener);
	}
	
	public void RemoveInputListener(NewGUIInputListener listener) {
		listeners.Remove(listener);
	}
	
	//-----------------------------------------
	//  HELPERS
	//-----------------------------------------
	Vector2 Position() {
		Vector2 pos =  new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		
		// Mouse coordinates start at the bottom-left, so y is flipped to count down from the top
		// of the screen.
		pos.y = Screen.height - pos.y;
		
		// Example: a 1600-pixel-wide screen, inputX 0 and inputWidth 1/800 map mouse x 800 to (0.5
		// - 0) / (1/800) = 400.
		float deviceX = (pos.x / Screen.width - inputX)/ inputWidth;
		float deviceY = (pos.y / Screen.height - inputY) / inputHeight;
		return new Vector2(deviceX, deviceY);
	}

	public void Update () {
		bool touchInProgress = Input.GetMouseButton(0);
		if(touchInProgress) {
			currentTouchPosition = Position();
			if(!wasTouchedPreviousFrame) {
				firstTouchPosition = currentTouchPosition;
				OnTouchBegin(this);
			} else {
				OnTouchDrag(this);
			}
			wasTouchedPreviousFrame = true;
		} else {
			if(wasTouchedPreviousFrame) {
				int minDimmension = Mathf.Min(Screen.width, Screen.height);
				Vector2 swipeDelta = (currentTouchPosition - firstTouchPosition);
				float delta = swipeDelta.magnitude;
				// A release counts as a swipe when the first-to-last distance exceeds
				// swipeThresholdRatio of the smaller screen side, e.g. more than 72 for 0.1 on a
				// 720-pixel-high screen.
				if(delta>swipeThresholdRatio*minDimmension) {
					OnTouchSwipe(this);
				} else {
					float secondsFromPreviousRelease = Time.time - previousReleaseTime;
					if(secondsFromPreviousRelease < multiReleaseMaxDelay) {
						OnMultiRelease(this);
					} else {
						OnSingleRelease(this);
					}
					// Only non-swipe releases update this time, so a swipe between two taps does
					// not reset the multi-release window.
					previousReleaseTime = Time.time;
				}
			} else {
				OnTouchNothing(this);
			}
			wasTouchedPreviousFrame = false;
		}
	}
	
//-----------------------------------------
//  PROPERTIES AND FIELDS
//-----------------------------------------
	private List<NewGUIInputListener> listeners = new List<NewGUIInputListener>();
	/// <summary>
	/// Starting at negative infinity makes the first release always a single release.
	/// </summary>
	private float previousReleaseTime = Single.NegativeInfinity;
	
	//-----------------------------------------
	//  INPUT LISTENER IMPLEMENTATION
	//-----------------------------------------
	public void OnTouchBegin(NewGUIInputController input) {
		foreach(NewGUIInputListener listener in listeners) {
			listener.OnTouchBegin(input);
		}		
	}
	public void OnTouchDrag(NewGUIInputController input) {
		foreach(NewGUIInputListener listener in listeners) {
			listener.OnTouchDrag(input);
		}	
	}
	public void OnTouchSwipe(NewGUIInputController input) {
		foreach(NewGUIInputListener listener in listeners) {
			listener.OnTouchSwipe(input);
		}	
	}
	public void OnTouchNothing(NewGUIInputController input) {
		foreach(NewGUIInputListener listener in listeners) {
			listener.OnTouchNothing(input);
		}	
	}
	public void OnSingleRelease(NewGUIInputController input) {
		foreach(NewGUIInputListener listener in listeners) {
			listener.OnSingleRelease(input);
		}	
	}
	public void OnMultiRelease(NewGUIInputController input) {
		foreach(NewGUIInputListener listener in listeners) {
			listener.OnMultiRelease(input);
		}	
	}
}
