/*
 * Rebuilds a GUI component's mesh once in Awake, then in LateUpdate only on frames a subclass
 * reports a change.
 */
using UnityEngine;

[RequireComponent(typeof(NewGUIComponent))]
public abstract class NewGUIMesh : MonoBehaviour
{
    public abstract bool HasBeenModifiedThisFrame();
    public abstract void UpdateMesh();

    private void Awake() {
        UpdateMesh();
    }

    public virtual void LateUpdate () {
        if (HasBeenModifiedThisFrame()) {
            UpdateMesh();
        }
    }
}
