/*
 * Static iPad flag and a Pixel helper that returns its input unchanged.
 */
using UnityEngine;
using UnityFacade;

namespace ui
{
	public class UserInterface
	{
		public static bool iPad = false;
				
		public UserInterface ()
		{
			
		}
		public static float Pixel(float val){ return val; }
		
	}
}
