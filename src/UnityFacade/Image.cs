/*
 * Abstracts a loaded image: its file name, ui.Size dimensions and implementation object.
 */
using ui;

namespace UnityFacade
{
	public interface Image
	{
		string fileName();
		ui.Size getSize();
		Image getImpl();
	}
}
