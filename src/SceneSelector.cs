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
		// A touch exactly at half the screen height counts as bottom. On a 1080-pixel-high screen,
		// y 540 loads bottomHalfSceneName and y 541 loads topHalfSceneName.
		bool didTouchTopHalf = touchPosition.y > Screen.height / 2f;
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
