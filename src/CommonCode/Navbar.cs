/*
 * ui.View subclass built with a null base argument and a hiding static alloc.
 */
using ui;

namespace CommonCode
{
    public class Navbar : ui.View
    {
		public Navbar():base(null)
		{
		}

		public new	static  Navbar alloc()
		{
			return new Navbar();
		}
	}
}
