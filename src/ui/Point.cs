/*
 * Mutable 2D coordinate with public x and y, used as a frame origin.
 */
using UnityEngine;

namespace ui
{
	public class Point
	{
		public float x;
		public float y;
		
		public Point ()
		{
		}	
	}
	
}
