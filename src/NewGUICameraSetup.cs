using UnityEngine;

public class NewGUICameraSetup : MonoBehaviour 
{
	/** If targetCamera is not specified, we will take camera component of the GameObject our script is attached to. */
	public Camera targetCamera; 
	
	/** Target width and height are used to calculate how much should camera zoom out, to make specified resolution to fit exactly on the screen. */
	public int targetWidth;
	public int targetHeight;
	
	//===========================================================
	//==                   PRIVATE STUFF                    ==
	//===========================================================
	private float deviceRatio, targetRatio;
	
	public NewGUIInputController[] inputs;
	
	//===========================================================
	//==              UNITY SCRIPT LIFE CYCLE               ==
	//===========================================================
	void Awake() {
		// Order matters: SetupInput reads the ratios that SetupCamera computes.
		SetupCamera();
		SetupInputs();
	}
	
	//===========================================================
	//==                         API                       ==
	//===========================================================
	public void SetupCamera() {
		if(targetCamera==null) {
			Debug.Log("Camera not specified, Looking up script's camera component.");
			targetCamera = GetComponent<Camera>();
		}
		
		// targetHeight must be non-zero; each ratio is width over height, e.g. 1920x1080 gives
		// 1.778.
		targetRatio = (float)targetWidth/(float)targetHeight;
		deviceRatio = (float)Screen.width/(float)Screen.height;
		// In edit mode the reported screen size is unreliable, so editorDebugRatio is used
		// instead.
		if(Application.isEditor && !Application.isPlaying) {
			Debug.LogWarning("Unity is unable to report screen size in editor mode. Using editor debug ratio: " + editorDebugRatio);
			deviceRatio = editorDebugRatio;
		}
		
  		// Orthographic size is half the view height, so the view is 2*targetHeight units tall
  		// around this position.
  		targetCamera.orthographicSize = targetHeight;
		targetCamera.transform.localPosition = new Vector3(targetWidth, targetHeight, 100);
		// On a narrower display, zoom out so the full target width fits; a 16:9 target on a 4:3
		// device multiplies the size by 1.333.
		if(DeviceRatio<TargetRatio)
			targetCamera.orthographicSize *= TargetRatio / DeviceRatio;
	}
	
	public void SetupInputs() {
		if(inputs==null || inputs.Length==0)
			return;
		for(int i=0; i<inputs.Length; i++) {
			SetupInput(inputs[i]);
		}
	}
	
	//===========================================================
	//==                      HELPERS                          ==
	//===========================================================
	private void SetupInput(NewGUIInputController inputController) {
		// The target area spans the full width in a centred band; ratio 0.75 gives a band from
		// 0.125 to 0.875 of the screen height.
		if(DeviceRatio<TargetRatio) {
			float ratio = DeviceRatio/TargetRatio;
			inputController.inputX = 0;
			inputController.inputWidth = 1.0f / targetWidth;
			inputController.inputY = (1.0f-ratio)/2;
			inputController.inputHeight = ratio / targetHeight;
		} else {
			float ratio = TargetRatio/DeviceRatio;
			inputController.inputX = (1.0f-ratio)/2;
			inputController.inputWidth = ratio / targetWidth;
			inputController.inputY = 0;
			inputController.inputHeight = 1.0f / targetHeight;
		}
	}
	
	//===========================================================
	//==                 PROPERTIES/FIELDS                      ==
	//===========================================================
	public float DeviceRatio {
		get{return deviceRatio;}
	}
	public float TargetRatio {
		get{return targetRatio;}
	}
	
	//workaround for unity4.5 that removes the ability to change aspect ratio in editor
	public float editorDebugRatio = 1.0f;
}
