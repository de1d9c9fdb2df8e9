/*
 * Base application delegate that holds a window. didFinishLaunchingWithOptions returns true unless
 * a subclass overrides it.
 */
using UnityEngine;
using UnityFacade;

namespace ui
{
    public class AppDelegate
    {
        public Window window;

        public AppDelegate()
        {

        }

        public virtual bool didFinishLaunchingWithOptions(string options)
        {
            return true;
        }
    }
}
