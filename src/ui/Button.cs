/*
 * A button view built from parsed properties. alloc stores the property dictionary. initWithFrame
 * applies the "normalBackgroundImage" property as background, makes the internal view's colour
 * fully transparent, and shows the "title" property as centred text.
 */
using System;
using System.Collections.Generic;

using UIData;
using UnityFacade;
using UnityEngine;


namespace ui {
	public class Button : View {

        public ImageView image;

        public Button() : base(null) {
        }

		public static new Button alloc(Dictionary<string,UIData.UIProperty> properties=null) {
            Button button = new Button();
            button.properties = properties;
            Debug.LogWarning("creating button");
            return button;
        }
            
        public void setBackgroundImageForState(string fileName, State state) {
            this._internalView._setBackgroundImage(fileName);
        }

		public override ui.View initWithFrame(ui.Frame _frame) {
            ui.Button view = (ui.Button)base.initWithFrame(_frame);
            if (view != null) {
                // "as" gives null when the property is missing or is not a UIImage. That case is
                // only logged, and setup continues.
                UIImage image = view.getProperty("normalBackgroundImage") as UIImage;
                
                if (image != null) {
                    this._internalView._setBackgroundImage(image.value);
                }
                

                if (image != null) {
                    view.setBackgroundImageForState(image.value, Button.State.Normal);
                } else {
                    Debug.LogError("Error no background image was set : ");
                }
                if (view == null) {
                    Debug.Log("ERROR SELF IS NULL");
                }

                // Alpha 0 makes the base colour fully transparent, so only the background image
                // and text show.
                this._internalView.setColor(1, 1, 1, 0);
                this._internalView._setText(getTitle());
                this._internalView._setTextAlignment("center");
            }
			
			return view;
		}

        public enum State {
            Normal,
            Pressed
        }

        /// <summary>
        /// Empty when there are no properties or no "title".
        /// </summary>
        public string getTitle() {
            // A null or missing property dictionary gives an empty title.
            if (this.properties == null || !this.properties.ContainsKey("title")) return string.Empty;
            try {
                // A "title" entry of another type throws InvalidCastException, which is caught so
                // the method returns empty. A null value also concatenates to empty.
                return string.Empty + ((UIData.UINormalTitle)this.properties["title"]).value;
            } catch (Exception ex) {
                ex.ToString();
            }

            return string.Empty;
        }
    }
}
