/*
 * Lazily creates one shared Screen with settable bounds, plus static default width 320 and height
 * 480.
 */
using UnityEngine;
using UnityFacade;

namespace ui
{
	public class Screen
	{
		private static Screen _mainScreen;
		
		/// <summary>
		/// Bounds start with a zeroed origin and size rather than null.
		/// </summary>
		private Frame _bounds = new Frame() { origin = new Point(), size = new Size() };
		public static float w = 320;
		public static float h = 480;
		
		private Screen ()
		{
		}	
		
		public static Screen mainScreen
		{
			get 
			{ 
				if(_mainScreen==null) { _mainScreen = new Screen(); } 
				return _mainScreen; 
			}	
		}

		public Frame bounds 
		{
			set { _bounds = value; }	
			get { return _bounds; }
		}
		
	}
}
