/*
 * Generic callback that receives a sender of type T.
 */
namespace ui
{
	public delegate void SelectorDelegate<T>(T sender);
}
