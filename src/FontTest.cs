/*
 * Draws an editable string with three bitmap fonts on each OnGUI pass, as an on-screen check.
 */
using UnityEngine;

public class FontTest : MonoBehaviour {

    public BitmapFont font1;
    public BitmapFont font2;
    public BitmapFont font3;

    public string str;

    public void OnGUI()
    {
        str = GUILayout.TextField(str);

        // Drawing only during Repaint skips the layout and input events that OnGUI also receives.
        if (Event.current.type == EventType.Repaint)
        {
            font1.Render(new Vector2(50, 20), str, 32);
            font1.Render(new Vector2(50, 50), str, 80);
            font1.Render(new Vector2(50, 100), str, 256);

            font2.Render(new Vector2(50, 300), str, Screen.width/2.5f);
            font3.Render(new Vector2(50, 300+Screen.width/3.5f), str, Screen.width/2.5f);

            Vector2 pos = new Vector2(50, 650);
            // Each Render call starts at the position the previous call returned.
            pos = font2.Render(pos, "a", 256);
            pos = font1.Render(pos, "a", 256);
        }
    }
}
