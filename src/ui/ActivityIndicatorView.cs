/*
 * A spinner view that animates by swapping numbered background images. initWithFrame sets the
 * first image and starts a repeating timer whose update callback shows the current frame and
 * advances the index. startAnimating and stopAnimating only flip a flag that update checks, so the
 * timer keeps firing while the view is stopped.
 */
using System;
using System.Collections.Generic;

using UIData;

using UnityFacade;

namespace ui
{
	/// <summary>
	/// While animating, steps through frames 0 to 15 every 0.1 s, so one full cycle takes 1.6 s.
	/// </summary>
	public class ActivityIndicatorView : ui.View
	{
        public Timer timer;
        public bool hideWhenStopped = false;

        /// <summary>
        /// Starts true, so a new view animates without a call to startAnimating.
        /// </summary>
        private bool _animating=true;
        private int _iter = 0;
        public ActivityIndicatorView() : base(null)
        {
		}

        public static ActivityIndicatorView alloc(Dictionary<string, UIData.UIProperty> properties = null)
        {
            ActivityIndicatorView view = new ActivityIndicatorView();
            view.properties = properties;
            return view;
        }

        public override ui.View initWithFrame(ui.Frame _frame)
		{
            ActivityIndicatorView view = (ActivityIndicatorView)base.initWithFrame(_frame);

            if (view != null) {
                this._animating = true;
                if (_animating) {
                    // Each initWithFrame call schedules another repeating timer and replaces the
                    // reference in timer.
                    timer = Timer.scheduledTimerWithTimeInterval(0.1f, this, Selector.selector(update), null, true);
                }

                try {
					// The first image is set by its bare resource name, while update converts
					// names with convertResourcesNameToLoadablePath. A failure here is logged and
					// does not stop initialisation.
					_internalView._setBackgroundImage("UIActivityIndicatorViewStyleGraySmall_0.png");
		        }catch(Exception ex) {
					UnityEngine.Debug.Log(ex);
				}
            }
			return view;
		}
        private void update(object sender) {
            // While stopped, _iter is not advanced, so animating resumes from the same frame.
            if (!_animating) {
                return;
            }
            string filePath = Unity.convertResourcesNameToLoadablePath(("UIActivityIndicatorViewStyleGraySmall_" + this._iter + ".png"), null);
            if (_internalView != null) {
                this._internalView._setBackgroundImage(filePath);
            }
            ++this._iter;
            // After frame 15 is shown, _iter becomes 16 and is reset to 0.
            if (this._iter > 15) {
                this._iter = 0;
            }
        }

		public void startAnimating() {
			_animating = true;
		}

		public void stopAnimating() {
			_animating = false;
		}

		public bool isAnimating() {
			return _animating;
		}
	}
}
