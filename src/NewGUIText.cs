using UnityEngine;

/// <summary>
/// The text of a view, as ViewImpl.SetText fills it. The NewGUIRectMesh on the same object shows
/// it, laid out with that mesh's font and anchor.
/// </summary>
public class NewGUIText : MonoBehaviour {

    public string text = string.Empty;

    /// <summary>
    /// Hands the current text to the rect mesh, which rebuilds in its next LateUpdate. Without a
    /// rect mesh the text is kept but not shown.
    /// </summary>
    public void MarkAsModifiedThisFrame() {
        NewGUIRectMesh rectMesh = GetComponent<NewGUIRectMesh>();
        if (rectMesh != null) {
            rectMesh.SetText(text);
        }
    }
}
