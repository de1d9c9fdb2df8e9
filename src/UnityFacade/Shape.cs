/*
 * Geometry and visibility contract that View and TableView build on: position, size, clipping of
 * children and visibility.
 */
namespace UnityFacade
{
	public interface Shape
	{
		float getX ();
		float getY ();
		float	getWidth();
		float	getHeight ();
		void setPosition (float x,float y);
		void setClipsChildren(bool val);
		void setVisible(bool value);
		void setSize(float w, float h);
	}
}
