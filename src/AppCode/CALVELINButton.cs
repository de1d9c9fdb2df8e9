/*
 * Button subclass whose static alloc hides the base one and returns a new instance.
 */
using ui;

namespace AppCode
{
	public class CALVELINButton : ui.Button
	{
		public CALVELINButton()
		{
		}

		public	new static  CALVELINButton alloc()
		{
			return new CALVELINButton();
		}
	}
}
