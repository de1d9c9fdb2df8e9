/*
 * Implements one node in a tree of rectangular GUI elements that routes touches and computes
 * screen-space geometry with clipping. Only a root (no parent) that has an inputController
 * subscribes to input; its input callbacks become GUITouchDown, GUITouchDrag and GUITouchRelease
 * calls. These pass through eventListeners children first and then test this node's clipped bounds
 * before firing its action lists. Absolute position adds offsets up the parent chain, and each
 * ancestor with clipChildren clamps points. A per-frame modified mark is seen by every descendant
 * through HasBeenModifiedThisFrame.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityFacade;
using Action = UnityFacade.Action;

public class NewGUIComponent : MonoBehaviour, NewGUIInputListener, NewGUIEventListener {

    /// <summary>
    /// Listeners that get every touch before this component; AddEventListener does not check for
    /// duplicates, so a listener added twice receives each event twice.
    /// </summary>
    public List<NewGUIEventListener> eventListeners = new List<NewGUIEventListener> ();

    /// <summary>
    /// Assigning this field directly does not register with the parent's eventListeners; SetParent
    /// does both steps. A non-null parent also stops Start from subscribing to input.
    /// </summary>
    public NewGUIComponent parent;
    public bool visible = true;

    /// <summary>
    /// Offset is relative to the parent's absolute position; size holds width and height.
    /// </summary>
    public Vector2 offset;
    public Vector2 size;
    /// <summary>
    /// When true, ClippedCorner clamps points from this component and all its descendants into this
    /// component's absolute bounds.
    /// </summary>
    public bool clipChildren;

    public NewGUIInputController inputController;
    /// <summary>
    /// Holds the Time.frameCount of the last MarkAsModifiedThisFrame call.
    /// </summary>
    int frameModified;

    /// <summary>
    /// True when the current touch began inside and no child claimed it; it gates release, cancel,
    /// leave and return, and only the next GUITouchDown resets it.
    /// </summary>
    protected bool touchDownInside;
    /// <summary>
    /// Tracks whether a touch that began inside is currently inside, so leave and return fire only
    /// on transitions.
    /// </summary>
    protected bool touchDragInside;

    public List<Action> onTouchDown = new List<Action>();
    public List<Action> onTouchLeave = new List<Action>();
    public List<Action> onTouchReturn = new List<Action>();
    public List<Action> onTouchCancel = new List<Action>();
    public List<Action> onTouchRelease = new List<Action>();
    public List<Action> onTouchOther = new List<Action>();

    void NewGUIInputListener.OnTouchBegin (NewGUIInputController input) {
        GUITouchDown(GUIInputPosition(input.GetCurrentTouchPosition()));
    }

    /// <summary>
    /// A swipe ends the touch, so it is handled as a release at the current position.
    /// </summary>
    void NewGUIInputListener.OnTouchSwipe(NewGUIInputController input) {
        GUITouchRelease(GUIInputPosition(input.GetCurrentTouchPosition()));
    }

    void NewGUIInputListener.OnTouchDrag(NewGUIInputController input) {
        GUITouchDrag(GUIInputPosition(input.GetCurrentTouchPosition()));
    }

    void NewGUIInputListener.OnTouchNothing(NewGUIInputController input) {
        // Do nothing
    }

    void NewGUIInputListener.OnSingleRelease(NewGUIInputController input) {
        GUITouchRelease(GUIInputPosition(input.GetCurrentTouchPosition()));
    }

    void NewGUIInputListener.OnMultiRelease(NewGUIInputController input) {
        GUITouchRelease(GUIInputPosition(input.GetCurrentTouchPosition()));
    }

    void Start() {
        // Children get input through their parent's forwarding, so subscribing them as well would
        // deliver each touch to them twice.
        if (parent == null && inputController != null) {
            Debug.Log (name + " is subscribing to input.");
            inputController.AddInputListener (this);
        }
    }

    /// <summary>
    /// A destroyed component leaves its parent's eventListeners and the input's listeners.
    /// </summary>
    void OnDestroy() {
        SetParent(null);
        if (inputController != null) {
            inputController.RemoveInputListener(this);
        }
    }

    /// <summary>
    /// Moves this component from its old parent's eventListeners to the new parent's, so only the
    /// current parent forwards events to it, once.
    /// </summary>
    public void SetParent(NewGUIComponent newParent) {
        if (parent != null) {
            // List.Remove drops only the first matching entry.
            parent.eventListeners.Remove(this);
        }
        parent = newParent;
        if (parent != null) {
            parent.AddEventListener(this);
        }
    }

    public void AddEventListener(NewGUIEventListener listener) {
        eventListeners.Add(listener);
    }

    /// <summary>
    /// Input positions are used as GUI coordinates unchanged.
    /// </summary>
    Vector2 GUIInputPosition(Vector2 inputPosition) {
        return inputPosition;
    }

    public void MarkAsModifiedThisFrame() {
        frameModified = Time.frameCount;
    }

    public bool HasBeenModifiedThisFrame() {
        // Recursion up the chain makes a change to any ancestor count as a change here, since
        // moving a parent moves all of its children.
        bool parentModified = parent != null && parent.HasBeenModifiedThisFrame();
        if (parentModified) {
return true;
        }

        return frameModified == Time.frameCount;
    }

    public NewGUIComponent FindRoot() {
        NewGUIComponent current = this;
        while (true) {
            if (current.parent == null) {
                return current;
            } else {
                current = current.parent;
            }
        }
    }

    /// <summary>
    /// For example, a root at offset (10, 20) with a child at offset (5, 5) gives the child (15,
    /// 25).
    /// </summary>
    public virtual Vector2 AbsolutePosition() {
        if (parent == null) {
            return offset;
        }
        return parent.AbsolutePosition() + offset;
    }

    public Rect GetBounds(int mode) {
        Vector2 absPos = new Vector2(0, 0);
        if (mode == 0) {
            absPos = AbsolutePosition ();
        } else {
            absPos = AbsolutePosition ();
        }

        return new Rect(absPos.x, absPos.y, size.x, size.y);
    }

    public Rect AbsoluteBounds() {
        Vector2 pos = AbsolutePosition();
        float x = pos.x;
        float y = pos.y;
        float width = size.x;
        float height = size.y;

        return new Rect(x, y, width, height);
    }

    /// <summary>
    /// Clamps the point into each clipping ancestor in turn, innermost first. For example, with
    /// bounds spanning x 0 to 100, x 150 becomes 100.
    /// </summary>
    public Vector2 ClippedCorner(Vector2 position) {
        if (clipChildren) {
            Rect bounds = AbsoluteBounds();
            float x = Mathf.Clamp(position.x, bounds.xMin, bounds.xMax);
            float y = Mathf.Clamp(position.y, bounds.yMin, bounds.yMax);
            position = new Vector2(x, y);
        }

        if (parent == null) {
            return position;
        } else {
            return parent.ClippedCorner(position);
        }
    }

    /// <summary>
    /// For example, a rect spanning x 80 to 120 inside a clip spanning 0 to 100 yields min 80, max
    /// 100, width 20. A rect wholly outside collapses to zero width on that axis.
    /// </summary>
    public Rect ClippedXYRect(Rect XYs) {
        Vector2 clippedMin = ClippedCorner(new Vector2(XYs.xMin, XYs.yMin));
        Vector2 clippedMax = ClippedCorner(new Vector2(XYs.xMax, XYs.yMax));
        float width = clippedMax.x - clippedMin.x;
        float height = clippedMax.y - clippedMin.y;
        return new Rect(clippedMin.x, clippedMin.y, width, height);
    }

    /// <summary>
    /// Maps the clipped corners back to fractions of XYRect, then into UVRect, so the texture area
    /// shrinks with the visible area. For example, XY spans x 80 to 120, UV spans 0 to 1, and
    /// clipped max x 100 gives 0.5, so u ends at 0.5.
    /// </summary>
    public Rect ClippedUVRect(Rect XYRect, Rect UVRect) {
        Vector2[] xys = new Vector2[] {new Vector2(XYRect.xMin, XYRect.yMin), new Vector2(XYRect.xMax, XYRect.yMax)};
        Vector2[] clippedXYs = new Vector2[2];
        Vector2[] clippedUVs = new Vector2[2];
        for (int i = 0; i < 2; i++) {
            clippedXYs[i] = ClippedCorner(xys[i]);
            float xPercent = (clippedXYs[i].x - XYRect.xMin) / XYRect.width;
            float yPercent = (clippedXYs[i].y - XYRect.yMin) / XYRect.height;
            float u = xPercent * UVRect.width + UVRect.xMin;
            float v = yPercent * UVRect.height + UVRect.yMin;
            clippedUVs[i] = new Vector2(u, v);
        }
        Vector2 clippedUVMin = clippedUVs[0];
        Vector2 clippedUVMax = clippedUVs[1];
        // Min minus max, negated when the Rect is built, gives width and height as max minus min.
        float width = clippedUVMin.x - clippedUVMax.x;
        float height = clippedUVMin.y - clippedUVMax.y;
        return new Rect (clippedUVMin.x, clippedUVMin.y, -width, -height);
    }

    /// <summary>
    /// Hit tests count only the visible part of the component, after ancestor clipping.
    /// </summary>
    public bool IsPositionInsideClippedBounds(Vector2 position) {
        return (ClippedXYRect(AbsoluteBounds()).Contains (position));
    }

    /// <summary>
    /// Children get the touch first, from a copy of eventListeners, so a handler may add or remove
    /// views; if any child responds, this component counts the touch as outside and fires
    /// onTouchOther instead of onTouchDown.
    /// </summary>
    public virtual bool GUITouchDown(Vector2 position) {
        bool responded = false;
        foreach (NewGUIEventListener listener in eventListeners.ToArray()) {
            responded |= listener.GUITouchDown(position);
        }

        // A touch claimed by a child, or outside, sets both flags to false, so this component will
        // not fire release, cancel, leave or return for it.
        if (responded || !IsPositionInsideClippedBounds(position)) {
            touchDownInside = false;
            touchDragInside = false;
            responded |= OnTouchOther();
        } else {
            touchDownInside = true;
            touchDragInside = true;
            responded |= OnTouchDown();
        }

        return responded;
    }

    public virtual bool GUITouchRelease(Vector2 position) {
        bool responded = false;
        foreach (NewGUIEventListener listener in eventListeners.ToArray()) {
            responded |= listener.GUITouchRelease(position);
        }

        // A touch that began inside fires release (a click) if it ends inside and unclaimed, and
        // cancel otherwise. Nothing fires if it began outside.
        if (responded || !IsPositionInsideClippedBounds(position)) {
            if (touchDownInside) {
                responded |= OnTouchCancel();
            }
        } else {
            if (touchDownInside) {
                responded |= OnTouchRelease ();
            }
        }
        return responded;
    }

    public virtual bool GUITouchDrag(Vector2 position) {
        // Because respond is always true, a drag inside unclaimed bounds reports handled even
        // without a transition, which tells ancestors it is claimed.
        bool respond = true;
        bool responded = false;
        foreach (NewGUIEventListener listener in eventListeners.ToArray()) {
            responded |= listener.GUITouchDrag(position);
        }

        if (responded || !IsPositionInsideClippedBounds(position)) {
            if (touchDownInside && touchDragInside) {
                // Exited
                touchDragInside = false;
                responded |= OnTouchLeave();
            }
        } else {
            if (touchDownInside && !touchDragInside) {
                // Entered
                touchDragInside = true;
                responded |= OnTouchReturn();
            }

            responded |= respond;
        }

        return responded;
    }

    /// <summary>
    /// Returning false means firing actions alone does not claim the touch; an override returning
    /// true marks it as handled for the parent.
    /// </summary>
    protected virtual bool OnTouchDown() {
        DebugEventName("onTouchDown");
        TryFireActions(onTouchDown);
        return false;
    }

    protected virtual bool OnTouchLeave() {
        DebugEventName("onTouchLeave");
        TryFireActions(onTouchLeave);
        return false;
    }

    protected virtual bool OnTouchReturn() {
        DebugEventName("onTouchReturn");
        TryFireActions(onTouchReturn);
        return false;
    }

    protected virtual bool OnTouchCancel() {
        DebugEventName("onTouchCancel");
        TryFireActions(onTouchCancel);
        return false;
    }

    protected virtual bool OnTouchOther() {
        TryFireActions(onTouchOther);
        return false;
    }

    protected virtual bool OnTouchRelease() {
        DebugEventName("onTouchRelease");
        TryFireActions(onTouchRelease);
        return false;
    }

    /// <summary>
    /// Invokes the actions in list order while enumerating the list directly, so an action that
    /// adds to or removes from the same list makes the List enumerator throw.
    /// </summary>
    protected void TryFireActions(List<Action> actions) {
        foreach (Action a in actions) {
            a.Invoke();
        }
    }

    /// <summary>
    /// A click is a release inside after a down inside, so click actions join onTouchRelease.
    /// </summary>
    public void AddClickAction(Action clickAction) {
        onTouchRelease.Add (clickAction);
    }

    protected void DebugEventName(string name) {
    }
}
