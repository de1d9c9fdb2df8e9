/*
 * Builds a label as a plain facade view whose text comes from the "text" entry of the property
 * dictionary passed to alloc. initWithFrame must run before setText or setTextAlignment, since
 * both go through the created implementation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityFacade;
using UIData;

namespace ui
{
	public class Label : View {
		
		public Label() : base ()
		{
						
		}	
		
		public static Label alloc(Dictionary<string,UIData.UIProperty> properties = null)
		{		
			return new Label(){ properties=properties };
		}
		
		public override View initWithFrame(Frame _frame)
		{
			try 
			{
				_internalView = Unity.createView(UnityFacade.ViewTypes.View, Unity.getValidViewId("ViewUsedAsLabelView"), getValidViewName("ViewUsedAsLabelView"), 0, null, properties);
				if(_internalView==null)
				{
					Debug.LogError ("Error retuned view was null - this happens when the Unity implementation is not created and has been returned as null. ");
					return null;
				}
				_internalView.setSize(_frame.size.width,_frame.size.height);
				_internalView.setPosition(_frame.origin.x,_frame.origin.y);
				_internalView.setClipsChildren(true);
				// The text starts as a placeholder. A missing key or an entry that is not a UIText
				// throws, and the text then becomes "err".
				string text = "[LABEL]";
				try{ 
					text = (properties["text"] as UIData.UIText).value;
				}
				catch(Exception ef)
				{
					text="err";
					Debug.LogError ("Error getting Label value"+ef.ToString ());
				}
				_internalView._setText(text);
				_internalView.setColor(1,1,1,0);
				return this;
			} 
			catch (Exception e) 
			{
				Debug.LogError ("Exception : " + e.ToString ());
			}
			
			// An exception during setup also yields null, so callers must handle null as well as
			// this.
			return null;
		}
		
		public void setText(string text)
		{
			try 
			{
				getImpl()._setText(text);
			} 
			catch(Exception e) 
			{
				Debug.Log(e);
			}
		}
		
		public void setTextAlignment(string alignmentMode)
		{	
			getImpl()._setTextAlignment(alignmentMode);
		}
	}
}
