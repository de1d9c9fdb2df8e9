/// <summary>
/// Touch gesture callbacks, from begin, swipe and drag to single and multi release, each given a
/// NewGUIInputController.
/// </summary>
public interface NewGUIInputListener
{
	void OnTouchBegin(NewGUIInputController input);
	void OnTouchSwipe(NewGUIInputController input);
	void OnTouchDrag(NewGUIInputController input);
	void OnTouchNothing(NewGUIInputController input);
	void OnSingleRelease(NewGUIInputController input);
	void OnMultiRelease(NewGUIInputController input);
}
