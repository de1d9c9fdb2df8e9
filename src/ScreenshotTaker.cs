/*
 * Saves a screenshot, enlarged by scale, to a new PNG file whenever F12 is pressed.
 */
using UnityEngine;
using System.IO;

public class ScreenshotTaker : MonoBehaviour {

   public int scale = 2;
   public string path = "SavedScreen";

	// Use this for initialization
	void Start () 
   {
	}
	
   // Update is called once per frame
	void Update () 
   {
      if(Input.GetKeyDown(KeyCode.F12))
      {
         Application.CaptureScreenshot(CreateFileName(), scale);
      }
   }

   string CreateFileName()
   {
      // Tries path.png first, then path1.png, path2.png and so on until a name is free; for
      // example SavedScreen.png, then SavedScreen1.png.
      int number = 1;
      string extension = ".png";
      string fileName = path + extension;
      while(File.Exists(fileName))
      {
         fileName = path + number + extension;
         number++;
      }
      return fileName;
   }
}
