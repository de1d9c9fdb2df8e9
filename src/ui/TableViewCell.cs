/*
 * Builds a table cell as a plain facade view, optionally tagged with a reuse identifier. alloc
 * leaves properties untouched when given null.
 */
using System;
using UnityEngine;
using UIData;
using System.Collections.Generic;
using UnityFacade;

namespace ui
{
	public class TableViewCell : View {		
		
		public string reuseIdentifier;
		
		public TableViewCell() : base ()
		{
						
		}	
		
		public static TableViewCell alloc(Dictionary<string,UIData.UIProperty> properties = null)
		{		
			TableViewCell ret = new TableViewCell();
			
			if(properties!=null){
				ret.properties = properties;
			}
			
			return ret;
		}
		
		public override View initWithFrame(Frame _frame)
		{		
			// Initialization code
			try 
			{				
				// On a null view or an exception this init returns null rather than this.
				_internalView = Unity.createView(UnityFacade.ViewTypes.View, Unity.getValidViewId("ViewUsedAsLabelView"),getValidViewName("ViewUsedAsLabelView"), 0, null , properties);
				if(_internalView==null)
				{
					Debug.LogError ("Error retuned view was null - this happens when the Unity implementation is not created and has been returned as null. ");
					return null;
				}
				_internalView.setSize(_frame.size.width,_frame.size.height);
				_internalView.setPosition(_frame.origin.x,_frame.origin.y);
				_internalView.setClipsChildren(true);
				_internalView.setColor(1,1,1,0);
				return this;
			} 
			catch (Exception e) 
			{
				Debug.LogError ("Exception : " + e.ToString ());
			}			
			
			// Only reached after an exception; the identifier is cleared and null is returned.
			reuseIdentifier = null;
			return null;
		}
		
		public View initWithFrame (Frame _frame, string reuseIdentifier)
		{
			// The identifier is set after the frame init, so it is kept even when that init
			// returned null.
			View ret = initWithFrame(_frame);
			this.reuseIdentifier = reuseIdentifier;
			return ret;
		}
	}
}
