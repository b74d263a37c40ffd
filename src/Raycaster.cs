/*
 * Each read of lastRend scans every SpriteRenderer and keeps those whose bounds contain the
 * mouse's world point in x and y and whose layer bit is set in MouseEditor's editingLayer. It
 * returns the one with the highest sortingOrder, a tie going to the later one scanned; without a
 * main camera or MouseEditor it gives null.
 */
using UnityEngine;

/// <summary>
/// Finds the topmost sprite under the mouse on MouseEditor's editing layer.
/// </summary>
public class Raycaster : MonoBehaviour
{
    public static Raycaster getInstance;

    private void Awake()
    {
        getInstance = this;
    }

    public SpriteRenderer lastRend
    {
        get
        {
            if (!Camera.main || !MouseEditor.getInstance)
                return null;

            Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            int mask = MouseEditor.getInstance.editingLayer;
            SpriteRenderer top = null;

            foreach (SpriteRenderer rend in FindObjectsOfType<SpriteRenderer>())
            {
                Bounds b = rend.bounds;
                bool under = point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;

                if (under && (mask & (1 << rend.gameObject.layer)) != 0 && (!top || rend.sortingOrder >= top.sortingOrder))
                    top = rend;
            }

            return top;
        }
    }
}
