/*
 * Draws texture t as an 80-unit square, 10 units in from the bottom-right corner of the scaled
 * screen.
 */
using UnityEngine;

class IconOverlay : ScalableUI
{
    public Texture t;

    public void OnGUI()
    {
        ScalableUI.ScaleGUIToCenter();

        int size = 80;
        int height = 80;
        Rect r = new Rect(baseWidth - size - 10, baseHeight - height - 10, size, height);
        GUI.DrawTexture(r, t);
    }
}
