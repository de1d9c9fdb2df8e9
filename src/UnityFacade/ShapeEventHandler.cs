/*
 * Receives touch and visibility events for views; each callback gets the source View.
 */
namespace UnityFacade
{
	public interface ShapeEventHandler
	{
		void OnTouchDown(View source);
		void OnTouchLeave(View source);
		void OnTouchReturn(View source);
		void OnTouchCancel(View source);
		void OnTouchOther(View source);
		void OnTouchRelease(View source);
		void OnVisible(View source);
		void OnHidden(View source);
	}
}
