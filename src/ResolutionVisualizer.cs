/*
 * On each GUI pass, also in the editor, draws a texture stretched over a rectangle of width by
 * height times scale, centred on the screen.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ResolutionVisualizer : MonoBehaviour {
   public Texture2D tex;
   public float scale = 1;
   public float width = 960;
   public float height = 640;

   void OnGUI() {
      // The integer division happens before the float conversion. For example, a 1920x1080 screen
      // at scale 1 places the 960x640 rect at (480, 220).
      float halfX = Screen.width / 2;
      float halfY = Screen.height / 2;

      float scaledWidth = scale * width;
      float scaledHeight = scale * height;

      Rect destRect = new Rect(halfX - scaledWidth / 2, halfY - scaledHeight / 2, scaledWidth, scaledHeight);

      GUI.DrawTexture(destRect, tex, ScaleMode.StretchToFill);
   }

   public class Resolution {
      public readonly string name;
      public readonly int w, h;

      public Resolution(string name, int w, int h) {
         this.name = name;
         this.w = w;
         this.h = h;
      }
   }
}
