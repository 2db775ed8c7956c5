/*
 * Runs in edit mode too, but Update only clears needPrint once it is set. OnGUI2 lays list out as
 * 80-pixel thumbnails down a column and starts a new column 90 pixels to the right when the next
 * one would pass the screen bottom.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class TexSizes : MonoBehaviour
{
    public bool needPrint;

    private void Update()
    {
        if (!needPrint)
            return;
        needPrint = false;
    }

    List<Texture> list = new List<Texture>();

    void OnGUI2()
    {
        int curY = 0;
        int curX = 10;
        for (int i = 0; i < list.Count; i++)
        {
            GUI.DrawTexture(new Rect(curX, curY, 80, 80), list[i]);
            curY += 90;
            if (curY + 80 > Screen.height)
            {
                curY = 0;
                curX += 90;
            }
        }
    }
}
