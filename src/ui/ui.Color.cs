/*
 * RGBA colour whose components default to 1, so the parameterless constructor gives white.
 */
using UnityEngine;
using UnityFacade;

namespace ui
{
	public class Color
	{
		private static Color _blackColor;
		public float r = 1.0f;
		public float g = 1.0f;
		public float b = 1.0f;
		public float a = 1.0f;
		
		private static Color _whiteColor = null;
		/// <summary>
		/// Each of white and black is built once on first request and then shared, so changing its
		/// fields affects every caller.
		/// </summary>
		public static Color whiteColor() { if(_whiteColor==null) _whiteColor = new Color(); return _whiteColor; }
		
		public static Color blackColor() { if(_blackColor==null) { _blackColor = new Color(0,0,0,1); } return _blackColor; }
		
		public Color ()
		{
		}	 
			
		public Color (float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	
	}
}
