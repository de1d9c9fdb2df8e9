using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A bitmap font laid out like BMFont: each glyph is a rectangle in pixels from the top-left of the
/// page texture, drawn at its offset from the top of the line and followed by its advance, with
/// kerning between pairs. All metrics are at the font's own Size; a render at another size scales
/// them, so a 32 pixel font rendered at 64 draws and advances twice as far.
/// </summary>
public class BitmapFont : MonoBehaviour {

    public float Size;
    public float LineHeight;
    public BitmapChar[] Chars = new BitmapChar[0];
    public BitmapCharKerning[] Kernings = new BitmapCharKerning[0];
    public Texture2D PageTexture;

    Dictionary<int, BitmapChar> charsById;
    Dictionary<long, float> kerningsByPair;

    /// <summary>
    /// Draws the text with its top-left at position, in GUI pixels, and returns the position where
    /// it ends, so a following Render continues the line. Characters the font has no glyph for are
    /// skipped.
    /// </summary>
    public Vector2 Render(Vector2 position, string text, float size) {
        return Layout(position, text, size, delegate(Rect glyphRect, Rect glyphUV) {
            if (PageTexture != null) {
                GUI.DrawTextureWithTexCoords(glyphRect, PageTexture, glyphUV);
            }
        });
    }

    /// <summary>
    /// Places each glyph of one line: placeGlyph, when given, gets the glyph's rect in GUI pixels
    /// (y down) and its UV rect in the page texture (y up). Returns the end position; with no
    /// placeGlyph this only measures.
    /// </summary>
    public Vector2 Layout(Vector2 position, string text, float size, System.Action<Rect, Rect> placeGlyph) {
        PrepareLookups();
        float scale = Size > 0 ? size / Size : 1;
        float x = position.x;
        int previous = -1;
        foreach (char c in text ?? string.Empty) {
            BitmapChar glyph;
            if (!charsById.TryGetValue(c, out glyph)) {
                continue;
            }
            float kerning;
            if (previous >= 0 && kerningsByPair.TryGetValue(Pair(previous, c), out kerning)) {
                x += kerning * scale;
            }
            if (placeGlyph != null) {
                Rect glyphRect = new Rect(x + glyph.Offset.x * scale, position.y + glyph.Offset.y * scale, glyph.Size.x * scale, glyph.Size.y * scale);
                placeGlyph(glyphRect, GlyphUV(glyph));
            }
            x += glyph.XAdvance * scale;
            previous = c;
        }
        return new Vector2(x, position.y);
    }

    /// <summary>
    /// Without a page texture there is nothing to sample, so the UV rect is empty.
    /// </summary>
    Rect GlyphUV(BitmapChar glyph) {
        if (PageTexture == null || PageTexture.width == 0 || PageTexture.height == 0) {
            return new Rect(0, 0, 0, 0);
        }
        float width = PageTexture.width;
        float height = PageTexture.height;
        return new Rect(glyph.Position.x / width, 1 - (glyph.Position.y + glyph.Size.y) / height, glyph.Size.x / width, glyph.Size.y / height);
    }

    /// <summary>
    /// Built on first use from the inspector data; a repeated id or pair keeps the last entry.
    /// </summary>
    void PrepareLookups() {
        if (charsById != null) {
            return;
        }
        charsById = new Dictionary<int, BitmapChar>();
        foreach (BitmapChar glyph in Chars ?? new BitmapChar[0]) {
            charsById[glyph.Id] = glyph;
        }
        kerningsByPair = new Dictionary<long, float>();
        foreach (BitmapCharKerning kerning in Kernings ?? new BitmapCharKerning[0]) {
            kerningsByPair[Pair(kerning.FirstChar, kerning.SecondChar)] = kerning.Amount;
        }
    }

    static long Pair(int first, int second) {
        return ((long)first << 32) | (uint)second;
    }
}
