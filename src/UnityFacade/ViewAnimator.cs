/*
 * ViewAnimatorDelegate callbacks receive a View as sender; playFlip takes one.
 */
namespace UnityFacade
{
	public delegate void ViewAnimatorDelegate(View sender);

	public interface ViewAnimator
	{
		void playFlip(ViewAnimatorDelegate _delegate);
	}
}
