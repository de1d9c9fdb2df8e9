/*
 * Holds a root view controller and places that controller's view inside the container view.
 * initWithRootViewController loads the default nib through initWithNibName before it touches
 * container. viewControllers exposes the managed list.
 */
using System.Collections.Generic;
using UnityEngine;
using UIData;
using UnityFacade;

namespace ui
{
	public class NavigationController : ViewController
	{
		/** The rootViewController that the navigationController will navigate back to  **/
		private ViewController _viewController = null;
		
		/** 
		 * Other controllers that the navigationController manages.
		 */ 
		private List<ViewController> _viewControllers = new List<ViewController> ();
		
		public ImageView background;
		public View container;
		public View navigationBar;
		public ImageView navigationBarBackground;
	
		
		public NavigationController() : base ()
		{
		}		
		
		public static NavigationController alloc(Dictionary<string,UIData.UIProperty> properties = null)
		{		
			NavigationController nc = new NavigationController();
			
			return nc;
		}
		
		public void setNavigationBarHidden(bool value)
		{
		}
		
		public NavigationController initWithRootViewController(ViewController viewController)
		{
			initWithNibName("Default.xib", null);
			// A null root is only warned about, and the controller is still returned without a
			// root.
			if(viewController == null)
			{
				Debug.LogWarning("Warning: RootViewController was null when initializing a NavigationController");
				return this;
			}
			
			// The viewController we should navigate back to.
			_viewController = viewController;
			
			if(_viewController.view == null)
			{
				Debug.LogError("Error view set in viewcontroller was null");
			}
			else if(view==null)
			{
				Debug.LogError("Error there is no view set for viewController");
			}
			else
			{			
				// Reached only when both views exist; container must already be assigned at this
				// point.
				container.setClipsChildren(true);
				// We add the view to our container that holds it
				container.addSubview(_viewController.view, true);
			}
			return this;
		}
		
		public ViewController[] viewControllers()
		{
			// ToArray gives a new array, so changing the result does not alter the managed list.
			return _viewControllers.ToArray();	
		}
	}
}
