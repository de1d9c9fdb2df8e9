using UnityEngine;

/// <summary>
/// Maps 480x320 design coordinates onto the real screen. With a bordered layout a uniform scale is
/// used and the leftover space is split evenly on both sides.
/// </summary>
public class Rez {
	static float baseDPI = 163.0f; // Base DPI of intended target device.

	static float targetWidth = 480.0f;
	static float targetHeight = 320.0f;
	static float targetRatio = targetWidth / targetHeight;

   /* GETTING THE RECTS OF THE CAMERA AND SKIES */

   // Rect that covers entire screen, will have a ratio equal to device
   public static Rect RectCoveringEntireScreen()
   {
      return new Rect(0, 0, Screen.width, Screen.height);
   }

   public static Rect RectCoveringCanvas()
   {
      return RectFrom480x320Bordered(
         0, 0,
         targetWidth, targetHeight, true, true
      );
   }

   // Get the real-world device vector from a 480x320 coordinate, that
   // would lie inside the borderless rectangle returned by 
   // Rez.RectCoveringCanvas().
   public static Vector2 Vector2From480x320(float xoff, float yoff, bool alignLeft, bool alignTop = true, bool addBorder = true)
   {
      float xs = alignLeft ? 1 : -1;
      float ys = alignTop ? 1 : -1;
      float borderWidth = 0;
      float borderHeight = 0;
      float posScaleX, posScaleY;
      if(addBorder)
      {
         // If the screen is wider than 3:2, height sets the scale and the extra width becomes
         // border. For example, on 1136x640 the scale is 2, the used width is 960 and the border
         // is 176, so 88 goes on each side.
         if(DeviceRatio() > targetRatio)
         {
            float scale = (float)Screen.height / targetHeight;
            posScaleX = scale;
            posScaleY = scale;
            
            float usedWidth = targetRatio * (float)Screen.height; 
            borderWidth = Screen.width - usedWidth;
         }
         else
         {
            float scale = (float)Screen.width / targetWidth;
            posScaleX = scale;
            posScaleY = scale;
            
            float usedHeight = Screen.width / targetRatio;
            borderHeight = Screen.height - usedHeight;
         }
      }
      else
      {
         // Without a border, each axis scales on its own, so aspect ratio is lost. For example, on
         // 1136x640 x scales by 2.37 and y by 2.
         posScaleX = (float)Screen.width / targetWidth;
         posScaleY = (float)Screen.height / targetHeight;
      }

      // Rectangle position before border (left handed)
      float posBaseX = xs * xoff * posScaleX;
      float posBaseY = ys * yoff * posScaleY;

      // Add the screen side to get right handed position
      float screenSideX = alignLeft ? 0 : Screen.width;
      float screenSideY = alignTop ? 0 : Screen.height;
      
      // Rectangle position after adding border
      float posBorderX = xs * borderWidth / 2;
      float posBorderY = ys * borderHeight / 2;
      
      // The 2D position of the rect
      float posX = screenSideX + posBaseX + posBorderX;
      float posY = screenSideY + posBaseY + posBorderY;
      return new Vector2(posX, posY);
   }

   static float DeviceRatio()
   {
      return (float)Screen.width / (float)Screen.height;
   }
	
   // Get a rect for a 480x320 coordinate. Takes a symmetrical vertical border 
   // if device ratio is not equal to 3:2.
	public static Rect RectFrom480x320Bordered(float xoff, float yoff, float width, float height, bool alignLeft = true, bool alignTop = true) {
      return RectFrom480x320Advanced (xoff, yoff, width, height, alignLeft, alignTop, 1, true);
	}

   /// <summary>
   /// Position uses the per-axis scale unless addBorder is set. Size always uses the smaller
   /// uniform scale, so shapes keep their aspect ratio either way.
   /// </summary>
   public static Rect RectFrom480x320Advanced(float xoff, float yoff, float width, float height, bool alignLeft, bool alignTop, float sizeScaleAlpha, bool addBorder)
   {
      float borderWidth = 0;
      float borderHeight = 0;
      float sizeScaleX, sizeScaleY;
      float posScaleX = Screen.width / targetWidth;
      float posScaleY = Screen.height / targetHeight;
      if(DeviceRatio() > targetRatio)
      {
         // The least scale will be vertical
         sizeScaleX = (float)Screen.height / targetHeight;
         if(addBorder)
         {
            posScaleX = sizeScaleX;
            posScaleY = sizeScaleX;

            float usedWidth = targetRatio * (float)Screen.height; 
            borderWidth = (float)Screen.width - usedWidth;
         }
      }
      else
      {
         // The least scale will be horisontal
         sizeScaleX = (float)Screen.width / targetWidth;
         if(addBorder)
         {
            posScaleX = sizeScaleX;
            posScaleY = sizeScaleX;

            float usedHeight = Screen.width / targetRatio;
            borderHeight = Screen.height - usedHeight;
         }
      }

      // Size / 3d scale
      sizeScaleX = Mathf.Lerp(1, sizeScaleX, sizeScaleAlpha);
      sizeScaleY = sizeScaleX;

      return MakeRect(xoff, yoff, width, height, 
         alignLeft, alignTop, 
         posScaleX, posScaleY, sizeScaleX, sizeScaleY,
         borderWidth, borderHeight);
   }

   static Rect MakeRect(float xoff, float yoff, float width, float height, 
      bool alignLeft, bool alignTop, 
      float posScaleX, float posScaleY, float sizeScaleX, float sizeScaleY,
      float borderWidth, float borderHeight)
   {
      float xs = alignLeft ? 1 : -1;
      float ys = alignTop ? 1 : -1;

      // Rectangle position before border (left handed)
      float posBaseX = xs * xoff * posScaleX;
      float posBaseY = ys * yoff * posScaleY;

      // Add the screen side to get right handed position
      float screenSideX = alignLeft ? 0 : Screen.width;
      float screenSideY = alignTop ? 0 : Screen.height;
      
      // Rectangle position after adding border
      float posBorderX = xs * borderWidth / 2;
      float posBorderY = ys * borderHeight / 2;
      
      // The 2D position of the rect
      float posX = screenSideX + posBaseX + posBorderX;
      float posY = screenSideY + posBaseY + posBorderY;

      // Only position and size are mapped. Width and height are not flipped, so a right-aligned
      // rect extends right from its position.
      return new Rect(posX, posY, width * sizeScaleX, height * sizeScaleY);
   }

   // Get a rect for a 480x320 coordinate.
   public static Rect RectFrom480x320(float xoff, float yoff, float width, float height, bool alignLeft, bool alignTop) {
      return RectFrom480x320Advanced (xoff, yoff, width, height, alignLeft, alignTop, 1, false);
   }

   public static float BorderedScale()
   {
      if(DeviceRatio() > targetRatio)
      {
         // The least scale will be vertical
         return (float)Screen.height / targetHeight;
      }
      else
      {
         // The least scale will be horisontal
         return (float)Screen.width / targetWidth;
      }
   }

   public static float BorderedScale(float alpha)
   {
      return Mathf.Lerp(1, BorderedScale(), alpha);
   }

   /* PHYSICAL SCALE */

   static float physScale = -1.0f;

   public static float GetPhysicalScale() {
      if (physScale == -1.0f) {
         physScale = ComputePhysicalScale ();
      }
      return physScale;
   }

   // Compute the preferred physical scale for objects on the current device screen.
   public static float ComputePhysicalScale()
   {
      if (Screen.dpi == 0.0f) {
         Debug.Log("Device dpi is unknown");
         return 0.75f; // Default value
      }
      Debug.Log ("Device dpi: " + Screen.dpi);

      // A 163 dpi screen gives 0.625, and a 326 dpi screen gives 1.25.
      return 0.625f * (Screen.dpi / baseDPI);
   }
}
