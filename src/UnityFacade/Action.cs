/*
 * Parameterless void callback, used by View.AddClickAction for click actions.
 */
namespace UnityFacade
{
	public delegate void Action();
}
