/*
 * Makes a component scroll vertically with the touch by adding scrollOffset to its absolute
 * position, which moves every child too. Touch down records the start point and scroll, and drag
 * sets the scroll from the total displacement with damped overshoot past the limits. Release
 * stamps the time, so Update eases any overshoot back over a quarter second. Each change marks the
 * frame as modified so meshes rebuild.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityFacade;
using Action = UnityFacade.Action;

public class NewGUIDraggable : NewGUIComponent {

    public List<Action> onDragged = new List<Action>();

    /// <summary>
    /// The resting range runs from ComputeScrollLimit up to 0.
    /// </summary>
    float scrollOffset;

    Vector2 lastTouchDownPosition = Vector2.zero;
    float lastTouchDownScroll;

    /// <summary>
    /// While infinite, Time.time minus it is negative infinity, so Update does no scrollback.
    /// </summary>
    float releasedTimestamp = float.PositiveInfinity;
    float releasedScrollbackDuration = 0.25f;
    float releasedScrollOffset;

    bool beingDragged;


    public override Vector2 AbsolutePosition() {
        return base.AbsolutePosition() + Vector2.up*scrollOffset;
    }

    public void SetScrollOffset(float offset) {
        scrollOffset = offset;
    }

    public float GetScrollOffset() {
        return scrollOffset;
    }

    public override bool GUITouchDown(Vector2 position) {
        lastTouchDownPosition = position;
        lastTouchDownScroll = scrollOffset;
        // Only a touch that begins inside the visible bounds scrolls the content.
        beingDragged = IsPositionInsideClippedBounds(position);
        return base.GUITouchDown(position);
    }

    public override bool GUITouchDrag(Vector2 position) {
        // Dragging again stops any pending scrollback.
        releasedTimestamp = float.PositiveInfinity;
        if (beingDragged) {
            Dragged(position - lastTouchDownPosition);
        }
        return base.GUITouchDrag(position);
    }

    public override bool GUITouchRelease(Vector2 position) {
        releasedTimestamp = Time.time;
        releasedScrollOffset = scrollOffset;
        return base.GUITouchRelease(position);
    }

    /// <summary>
    /// For example, parent height 300, size.y 500 and offset.y 10 give 300 - 520 = -220. Content
    /// that fits gives 0, so it has no scroll range.
    /// </summary>
    public float ComputeScrollLimit() {
        if (parent == null) {
            return -size.y;
        } else {
            float heightWithoutOffset = size.y + 2*offset.y;
            return Mathf.Min(0f, parent.size.y - heightWithoutOffset);
        }
    }

    void Update() {
        float scrollLimit = ComputeScrollLimit();
        float scrollbackTimestamp = Time.time - releasedTimestamp;
        float scrollbackDuration = releasedScrollbackDuration;

        bool notScrolledBack = scrollOffset < scrollLimit;
        bool afterTimestamp = scrollbackTimestamp > 0f;
        // Allowing one frame past the duration lets progress clamp to 1, so the offset lands
        // exactly on the limit.
        bool inScrollbackRange = scrollbackTimestamp - Time.deltaTime <= scrollbackDuration;
        if (afterTimestamp && inScrollbackRange) {
            float timeProgress = scrollbackTimestamp / scrollbackDuration;
            float progress = Mathf.Clamp01(timeProgress);
            // SmoothStep runs from 0.5 to 0, so this eases from 0 to 1; halfway gives 0.5.
            float lerpProgress = 1f - 2f*Mathf.SmoothStep(0.5f, 0f, progress);

            if (notScrolledBack) {
                scrollOffset = Mathf.Lerp(releasedScrollOffset, scrollLimit, lerpProgress);
                MarkAsModifiedThisFrame();
            }

            bool fixScrollOffset = scrollOffset > 0f;
            if (fixScrollOffset) {
                scrollOffset = Mathf.Lerp(releasedScrollOffset, 0f, lerpProgress);
                MarkAsModifiedThisFrame();
            }
        }
    }

    void Dragged(Vector2 displacement) {
        if (displacement == Vector2.zero) {
return;
        }

        OnDragged();

        // The offset is recomputed from the start of the touch each time, not accumulated.
        scrollOffset = displacement.y + lastTouchDownScroll;

        float drag = 0.8f;
        float scrollLimit = ComputeScrollLimit();

        // Overshoot is damped with power 0.8. For example, limit -220 and raw -320 give a
        // difference of 100, then about 39.8, so about -259.8.
        if (scrollOffset < scrollLimit) {
            float limit = scrollLimit;
            float difference = limit - scrollOffset;
            scrollOffset = limit - Mathf.Pow(difference, drag);
        }

        if (scrollOffset > 0f) {
            float limit = 0f;
            float difference = scrollOffset - limit;
            scrollOffset = limit + Mathf.Pow(difference, drag);
        }

        MarkAsModifiedThisFrame();
    }

    protected virtual void OnDragged() {
        DebugEventName("onDragged");
        TryFireActions(onDragged);
    }
}
