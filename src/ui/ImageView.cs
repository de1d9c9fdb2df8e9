/*
 * Wraps an image-type view created through the Unity facade. alloc stores the property dictionary,
 * then either init method builds the internal view, sizes and positions it, and turns on child
 * clipping. initWithFrame takes its frame from the caller. initWithImage builds a frame at origin
 * zero from the image's size and also sets that image as the background. Both log any exception
 * and still return this.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UIData;
using UnityFacade;

namespace ui
{
	public class ImageView : View {
		
		public ImageView() : base ()
		{
						
		}	
		
		public static ImageView alloc(Dictionary<string,UIData.UIProperty> properties = null)
		{		
			return new ImageView(){ properties=properties };
		}
		
		public override View initWithFrame(Frame _frame)
		{
			try 
			{
				_internalView = Unity.createView(UnityFacade.ViewTypes.ImageView, Unity.getValidViewId("ImageView"), getValidViewName("ImageView"), 0, null, properties);
				_internalView.setSize(_frame.size.width,_frame.size.height);
				_internalView.setPosition(_frame.origin.x,_frame.origin.y);
				_internalView.setClipsChildren(true);
				return this;
			} 
			catch (Exception e) 
			{
				Debug.LogError ("Exception : " + e.ToString ());
			}
			return this;
		}
		
		public virtual ImageView initWithImage (ui.Image image)
		{
			try 
			{
				Frame _frame = ui.Frame.make (0, 0, image.getSize ().width, image.getSize ().height);
				_internalView = Unity.createView (UnityFacade.ViewTypes.ImageView, Unity.getValidViewId ("ImageView"), getValidViewName ("ImageView"), 0, null, properties);
				_internalView.setSize (_frame.size.width, _frame.size.height);
				_internalView.setPosition (_frame.origin.x, _frame.origin.y);
				_internalView.setClipsChildren (true);
				_internalView._setBackgroundImage (image);
				return this;
			} catch (Exception e) {
				Debug.LogError ("Exception : " + e.ToString ());
			}
			return this;
		}
	
		public void release()
		{
						
		}
		
		public void retain()
		{
						
		}
		
		
		/// <summary>
		/// Needs one of the init methods to have run first, because it calls the internal view
		/// directly.
		/// </summary>
		public void setBackgroundImage(string background)
		{			
			_internalView._setBackgroundImage(background);	
		}
	}
}
