/*
 * Draws the frame time and frames per second in the top left corner with immediate-mode GUI, using
 * a smoothed frame duration.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    // Privates
    private float                deltaTime = 0.0f;

    // On Screen Frame Count
    void Update()
    {
        // Moving average that steps a tenth of the way toward the latest frame time, e.g. 0.020
        // with a 0.030 s frame becomes 0.021.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    // On Screen infos
    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        // Integer arithmetic: on a screen 1080 pixels tall the font size and label height are both
        // 21.
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color (1.0f, 1.0f, 1.0f, 1.0f);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}
