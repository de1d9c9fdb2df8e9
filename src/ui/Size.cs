/*
 * Mutable width and height pair, used as the size part of a frame.
 */
using UnityEngine;

namespace ui
{
	public class Size
	{
		public float width;
		public float height;
		
		public Size ()
		{
		}	
	}
}
