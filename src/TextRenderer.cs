/*
 * Draws single lines of text from a bitmap font texture. There is one texture for each of three
 * sizes, loaded at Start in low or high resolution depending on Cfg.useLowRes. The public Draw
 * methods pick the size and either a given colour or the base colour with scaled alpha.
 * DrawTextLine then measures the line with TextWidth, places it by the justification factors and
 * draws each glyph cell with Graphics.DrawTexture. Characters outside the width table are skipped
 * and logged once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TextRenderer : MonoBehaviour
{
  public string fontMapFilesSmallLow;
  public string fontMapFilesMediumLow;
  public string fontMapFilesLargeLow;
  
  public string fontMapFilesSmallHigh;
  public string fontMapFilesMediumHigh;
  public string fontMapFilesLargeHigh;

  private Texture2D fontMapSmall;
  private Texture2D fontMapMedium;
  private Texture2D fontMapLarge;
  
  private Color baseColor = new Color(127, 114, 68, 127) / 255f;
  /// <summary>
  /// Each unknown character is logged only the first time this renderer meets it.
  /// </summary>
  private List<char> loggedUnknownChars = new List<char>();
  
  public Color BaseColor()
  {
    return baseColor;
  }
  
  public Color BaseColor(float opacity)
  {
    Color color = baseColor;
    color.a = color.a * opacity;
    return color;
  }

  private void Start()
  {
    Cfg.TryDetectResolution();
    
    fontMapLarge = Resources.Load(Cfg.useLowRes ? fontMapFilesLargeLow : fontMapFilesLargeHigh) as Texture2D;
    fontMapMedium = Resources.Load(Cfg.useLowRes ? fontMapFilesMediumLow : fontMapFilesMediumHigh) as Texture2D;
    fontMapSmall = Resources.Load(Cfg.useLowRes ? fontMapFilesSmallLow : fontMapFilesSmallHigh) as Texture2D;
  }

  public Rect DrawTextLineSmall(Color color, float offx, float offy, float scale, string txt, float jstX, float jstY)
  {
    return DrawTextLine(fontMapSmall, color, offx, offy, scale, txt, jstX, jstY);
  }
  
  public Rect DrawTextLineSmall(float opacity, float offx, float offy, float scale, string txt, float jstX, float jstY)
  {
    Color color = BaseColor();
    color.a = color.a * opacity;
    return DrawTextLine(fontMapSmall, color, offx, offy, scale, txt, jstX, jstY);
  }
  
  public Rect DrawTextLineMedium(Color color, float offx, float offy, float scale, string txt, float jstX, float jstY)
  {
    return DrawTextLine(fontMapMedium, color, offx, offy, scale, txt, jstX, jstY);
  }
  
  public Rect DrawTextLineMedium(float opacity, float offx, float offy, float scale, string txt, float jstX, float jstY)
  {
    Color color = BaseColor();
    color.a = color.a * opacity;
    return DrawTextLine(fontMapMedium, color, offx, offy, scale, txt, jstX, jstY);
  }
  
  public Rect DrawTextLineLarge(float opacity, float offx, float offy, float scale, string txt, float jstX, float jstY)
  {
    Color color = BaseColor();
    color.a = color.a * opacity;
    return DrawTextLine(fontMapLarge, color, offx, offy, scale, txt, jstX, jstY);
  }

  // if jsx and jsy are 0 - left and top. if 1/2-centered, if 1 - right and bottom.
  private Rect DrawTextLine(Texture2D fontMap, Color color, float posX, float posY, float scale, string txt, float jstX, float jstY)
  {
    // Space falls below the first mapped code, so it is drawn with the cell and width at the
    // apostrophe's index.
    txt = txt.Replace(' ', '\'');
    scale = 2.5f * scale;
    int lineheight = 6;
    int charsperline = 15;
    float ppcu = 341;
    float maxY = 1024;
    // Glyphs sit in 15 rows and 6 columns, so a cell spans 1/15 of the texture's height and 1/6 of
    // its width.
    float fpLineHeight = 1.0f / charsperline;

    float[] uvWidths =   // number of pixels in x direction of every character
    {
      58, // !
      65, // "
      78, // #
      87, // $
      104, // %
      100, // &
      48, // '
      67, // (
      61, // )
      66, // *
      84, // +
      55, // ,
      67, // -
      55, // .
      75, // /
      88, // 0
      88, // 1
      88, // 2
      88, // 3
      88, // 4
      88, // 5
      88, // 6
      88, // 7
      88, // 8
      88, // 9
      55, // :
      55, // ;
      73, // <
      83, // =
      75, // >
      81, // ?
      101, // @
      96, // A
      89, // B
      93, // C
      94, // D
      84, // E
      84, // F
      92, // G
      93, // H
      57, // I
      80, // J
      95, // K
      84, // L
      103, // M
      93, // N
      96, // O
      87, // P
      96, // Q
      92, // R
      87, // S
      89, // T
      93, // U
      95, // V
      113, // W
      100, // X
      95, // Y
      87, // Z
      68, // [
      88, // "\\"
      61, // ]
      82, // ^
      72, // _
      64, // `
      82, // a
      88, // b
      82, // c
      87, // d
      83, // e
      74, // f
      85, // g
      84, // h
      56, // i
      58, // j
      87, // k
      55, // l
      109, // m
      84, // n
      85, // o
      89, // p
      87, // q
      75, // r
      80, // s
      69, // t
      84, // u
      85, // v
      101, // w
      86, // x
      85, // y
      76, // z
    };


    float offset = -0.035f;
    float spacing = 0.025f;
    float sizeX = ppcu * TextWidth(txt, uvWidths, spacing, offset) * scale;
    // An input scale of 1 becomes 2.5 here, giving a box height of 2.5 * 1024 / 15 - 75, about
    // 95.7 pixels.
    float sizeY = scale * maxY / charsperline - 30 * scale;

    // E.g. jstX 0.5 with a 200 pixel box starts the box 100 pixels left of posX.
    float x = posX - jstX * sizeX;
    float y = posY - jstY * sizeY;
    
    // The returned rect is the justified box, taken before the glyph origin shifts below.
    Rect region = new Rect(x, y, sizeX, sizeY);

    // Since offset is negative, this moves the first glyph left by 11.2 * scale, 28 pixels at an
    // input scale of 1, and y moves up by 8 * scale.
    x -= -320 * offset * scale;
    y -= 8 * scale;
    
    foreach (char c in txt)
    {
      int index = GetCharIndexOf(c, uvWidths.Length-1);

      if (index == -1)
      {
        LogUnknownChar(c);
        continue;
      }

      int uvIndexX = index % charsperline;
      // E.g. 'A' (code 65) has index 32, giving row 2 and column 2, so uvx = 2/6 and uvy = 2/15;
      // the crop's y is flipped as 1 - uvy - 1/15 because texture coordinates start at the bottom.
      int uvIndexY = Mathf.FloorToInt(index / charsperline);

      // Glyph width in UV units: pixel width divided by texture width.
      float charWidth = uvWidths[index] / 683f; // 683 = tex2d.width

      float uvx = 1.0f / lineheight * uvIndexY;
      float uvy = 1.0f / charsperline * uvIndexX;

      float sizex = charWidth * ppcu * scale;
      float sizey = fpLineHeight * maxY * scale;

      Rect draw = new Rect(x, y, sizex, sizey);
      Rect crop = new Rect(uvx, 1.0f - uvy - fpLineHeight, 1.0f * charWidth, 1.0f * fpLineHeight);

      Graphics.DrawTexture(draw, fontMap, crop, 0, 0, 0, 0, color);
      x += sizex;
      // A negative offset makes neighbouring glyphs overlap by 0.035 * 341 * scale pixels, about
      // 29.8 at an input scale of 1.
      x += offset * ppcu * scale;
    }
    
    return region;
  }

  private void LogUnknownChar(char c)
  {
    if (loggedUnknownChars.Contains(c)) { return; }

    loggedUnknownChars.Add(c);
    Debug.LogError("Unknown char: \"" + c + "\" numericValue: " + char.GetNumericValue(c));
  }

  /// <summary>
  /// The sum mirrors the per-glyph advance used when drawing, charWidth plus offset, so sizeX
  /// matches the drawn width plus offset and spacing; changing one without the other breaks
  /// justification.
  /// </summary>
  private float TextWidth(string txt, float[] uvWidths, float spacing, float offset)
  {
    // The spacing is applied once at the start and the offset after every glyph.
    float totalwidth = offset + spacing;

    foreach (char c in txt)
    {
      int index = GetCharIndexOf(c, uvWidths.Length-1);

      if (index == -1)
      {
        LogUnknownChar(c);
        continue;
      }

      float charWidth = uvWidths[index] / 683f; // 683 = tex2d.width

      totalwidth += charWidth + offset;
    }

    return totalwidth;
  }

  private int GetCharIndexOf(char c, int max)
  {
    // '!' (code 33) maps to 0 and 'z' to 89, the last entry of the width table.
    int index = c - 33;

    if (index < 0) { return -1; }
    if (index > max) { return -1; }

    return index;
  }
}
