using UnityEngine;

public class SceneSelector : MonoBehaviour, NewGUIInputListener
{
	public NewGUIInputController inputController;
	public string topHalfSceneName;
	public string bottomHalfSceneName;
	
	void Start() {
		inputController.AddInputListener(this);
	}
	
	public void OnTouchBegin( NewGUIInputController input ){}
	public void OnTouchDrag( NewGUIInputController input ){}
	public void OnTouchSwipe( NewGUIInputController input ){}
	
	public void OnSingleRelease( NewGUIInputController input )
	{
		Vector2 touchPosition = inputController.GetCurrentTouchPosition();
		// The touch is measured from the top in the controller's units, where half the screen height
		// is (0.5 - inputY) / inputHeight. A touch exactly there counts as bottom. On a 1080-pixel-high
		// screen, 540 pixels from the bottom loads bottomHalfSceneName and 541 loads topHalfSceneName.
		bool didTouchTopHalf = touchPosition.y < (0.5f - inputController.inputY) / inputController.inputHeight;
		if (didTouchTopHalf)
		{
			Debug.Log("topHalfSceneName");
			Application.LoadLevel( topHalfSceneName  );
		}
		else
		{
			Debug.Log("bottomHalfSceneName");
			Application.LoadLevel( bottomHalfSceneName );
		}
	}
	
	public void OnMultiRelease( NewGUIInputController input )
	{}

	public void OnTouchNothing( NewGUIInputController input )
	{}
	

	
}
