/*
 * Hands out one lazily created shared Bundle. Its loadNibNamed loads nib views through
 * UISystem.loadXIB.
 */
using UnityFacade;
using UnityEngine;

namespace ui {
    public class Bundle {
        public Bundle() {
        }

        public static Bundle _inst = null;
        public static Bundle mainBundle() {
            if (_inst == null) {
                _inst = new Bundle();
            }
            return _inst;
        }

        public UnityFacade.View[] loadNibNamed(string nib, object owner = null, object[] options = null) {
            // A missing nib is logged and gives a one-element array holding a 32x32 placeholder
            // view, not null.
            if (!Unity.fileExists(nib, string.Empty)) {
                Debug.LogError("Error: NIB file did not exist so we could not load it");
                return new View[] { View.alloc(null).initWithFrame(Frame.make(0, 0, 32, 32)) };
            }
            if (!Unity.fileExists(nib, string.Empty)) {
                Debug.LogError("error file : " + nib + " does not exist");
                return null;
            }
            return UISystem.loadXIB(nib, owner);
        }
    }
}
