/*
 * Draws frames per second in the top-left corner, recomputed about four times a second.
 */
using TMPro;
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    float frameCount = 0f;
    float dt = 0f;
    float fps = 0f;
    float updateRate = 4f;

    void Update()
    {
        frameCount++;
        dt += Time.deltaTime;
        if (dt > 1f / updateRate)
        {
            fps = frameCount / dt;
            frameCount = 0f;
            // Subtracting a quarter second instead of zeroing carries the overshoot: a dt of 0.27
            // leaves 0.02.
            dt -= 1f / updateRate;
        }
    }

    void OnGUI()
    {
        GUI.color = Color.black;
        GUI.skin.label.fontStyle = FontStyle.Bold;
        GUI.Label(new Rect(10f, 10f, 100f, 20f), "FPS: " + fps);
    }
}
