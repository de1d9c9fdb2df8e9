/*
 * Pairs a size and an origin point. make builds both in one call, while the plain constructor
 * leaves them null.
 */
using UnityEngine;

namespace ui
{
	public class Frame {
	
		public Size size;
		public Point origin;
		
		public Frame ()
		{
		}	
		
		public static Frame make(float x, float y, float width, float height)
		{
			Frame frame = new Frame();
			frame.size = new Size();
			frame.size.width = width;
			frame.size.height = height;
			
			frame.origin = new Point();
			frame.origin.x = x;
			frame.origin.y = y;
			return frame;
		}
		
	}
}
