/*
 * Contract for a UI element extending Shape with text, background image, color and alpha, a
 * subview hierarchy, event handlers, click actions and an animator. Any object can be attached
 * with _setInterface and read back with _getInterface.
 */
using System;
using UIData;

namespace UnityFacade
{
	public interface View : Shape
	{
		bool isRoot();
		
		void _setText (string strText);
		
		/// <summary>
		/// Alignment modes are passed as strings, defaulting to left here and center vertically.
		/// </summary>
		void _setTextAlignment (string aligmentMode="left");
		
		void _setVerticalTextAlignment (string alignmentMode="center");
		
		/// <summary>
		/// The shadow offset is an int array of X then Y, followed by RGBA color components.
		/// </summary>
		void _setTextShadow (int[] shadowOffsetXY, float r, float g, float b, float a);
		
		bool IsDestroyed();
		
		string getId ();
		
		void addSubview (View a, bool _updateHierachy=true);
		
		void UpdateHierachyRecusively();
		
		ViewAnimator getAnimator();
		
		/// <summary>
		/// With the default andDestroy of false, the view is only detached.
		/// </summary>
		void removeFromSuperview(bool andDestroy=false);
		
		void _setBackgroundImage (string fileName);
		
		void _setBackgroundImage (ui.Image image);
		
		void setColor (float r,float g,float b,float a);
		
		void setAlpha (float a);
		
		void makeRoot();
		
		void addEventHandler(ShapeEventHandler eventHandler);
		
		View getImpl();
		
		void AddClickAction(Action eventHandler);
		
		void _setInterface (object o);
		
		object _getInterface ();
	}
}
