/*
 * Serializable plain data for one glyph; the fields are only stored, with no logic.
 */
using UnityEngine;
using UnityFacade;

[System.Serializable]
public class BitmapChar {
    public int Id;
    public Vector2 Position;
    public Vector2 Size;
    public Vector2 Offset;
    public int Page;
    public float XAdvance;
}
