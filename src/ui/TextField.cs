/*
 * Builds a text field on top of the base view's initWithFrame. It then applies the
 * "normalBackgroundImage" property as the background, takes its text from getTitle and centres
 * that text. getTitle reads the "textfield" property and drops the first and last characters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityFacade;
using UIData;

namespace ui
{	
	public class TextField : View {
		
		public ImageView image;
		public TextField() : base ()
		{
						
		}	
		
		public static TextField alloc(Dictionary<string,UIData.UIProperty> properties = null)
		{		TextField v = new TextField(){ properties=properties };
			Debug.LogWarning("creating textfield");
			return v;
		}
		
		public override View initWithFrame(Frame _frame)
		{		
			// The cast assumes the base init returns this. A null result skips all setup and is
			// returned unchanged.
			TextField view = (TextField)base.initWithFrame(_frame);
			
			if(view != null)
			{
				UIData.UIImage backgroundImage = view.getProperty("normalBackgroundImage") as UIData.UIImage;
				if(backgroundImage != null)
				{
					_internalView._setBackgroundImage(backgroundImage.value);
				}
				
				if(backgroundImage != null)
				{
					view.setBackgroundImage(backgroundImage.value);
				}
				else
				{
					Debug.LogError("Error no background image was set for textfield");
				}				
				
				if(view == null)Debug.Log("ERROR SELF IS NULL");
				
				_internalView._setText( getTitle() );
				_internalView.setColor(1,1,1,0);
				_internalView._setTextAlignment("center");
				
			}
			return view;
		}
		
		public string getTitle()
		{	
			// Returns an empty string when there are no properties or "textfield" is missing or is
			// not a UIValue. The parser wraps the text in single quotes, which are taken off.
			if(properties == null || !properties.ContainsKey("textfield")){
				return String.Empty;
			}
			
			try
			{ 
				string text = (properties["textfield"]as UIData.UIValue).value;
				// Example: "'Name'" has length 6, so Substring(1, 4) gives Name. A shorter string
				// or a null value throws, and the method returns the empty string.
				return text.Substring(1, text.Length - 2);
			}
			catch(Exception e)
			{
				e.ToString();
			}			
			return String.Empty;
		}	
		
		public void setBackgroundImage(string value)
		{			
			_internalView._setBackgroundImage(value);		
		}
	}
}
