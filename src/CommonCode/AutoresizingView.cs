/*
 * ui.View subclass that passes null to the base constructor and has a hiding static alloc.
 */
using ui;
using HtmlAgilityPack;

namespace CommonCode
{
	public class AutoresizingView : ui.View
	{
		public AutoresizingView():base(null)
		{
		}

		public	new static  AutoresizingView alloc()
		{
			return new AutoresizingView();
		}
	}
}
