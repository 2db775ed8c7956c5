/*
 * Draws a scrolling frame-time graph into a 200x100 painter texture. Init fills the background and
 * draws a white midline. Each frame, Begin clears the current column, callers stack coloured bars
 * with paintTime, and End moves one column right and uploads the texture. Once the right edge is
 * reached, the image shifts one pixel left per frame.
 */
using UnityEngine;

public class ProfilerFrame_Painter
{
    public UI_Painter painter;
    Color32 backGroundColor = new Color(0f, 0f, 0f, 0.7f);
    int curX;
    int lastY;
    float msToH;
    float lastTimeUp;

    internal void Init()
    {
        painter.Init(200, 100, "FrameProfiler");
        Debug.Log("My Profiler Initd, w: " + painter.GetW() + " x " + painter.GetH());
        painter.fill(backGroundColor);
        painter.drawLine(0, painter.GetH() / 2, painter.GetW(), painter.GetH() / 2, Color.white);
        painter.Apply();
        // This is milliseconds per pixel: with a height of 100, 33.33 ms maps to 50 pixels, the
        // midline, so msToH is about 0.667.
        msToH = 33.33333333f / (painter.GetH() / 2f);
    }

    internal void Begin()
    {
        lastY = 0;
        float start = nTime.Ms;
        if (curX >= painter.GetW() - 1)
        {
            curX = painter.GetW() - 1;
            painter.moveLeftOnePixel();
        }
        painter.SetEnableBlend(false);
        painter.drawLine(curX, 0, curX, painter.GetH(), backGroundColor);
        painter.drawPoint(curX, painter.GetH() / 2, Color.white);
        painter.SetEnableBlend(true);
        paintTime("CPU", nTime.Ms - start, Color.red);
    }

    internal void End()
    {
        curX++;
        painter.Apply();
    }

    internal void paintTime(string key, float ms, Color color)
    {
        // Bars stack upward from lastY. paintTimeToMS instead draws up to an absolute height and
        // leaves lastY unchanged.
        int toY = lastY + (int)(ms / msToH);

        painter.drawLine(curX, lastY, curX, toY, color);
        lastY = toY;
    }

    internal void paintTimeToMS(string key, float ms, Color color)
    {
        int toY = (int)(ms / msToH);
        if(toY >lastY)
        painter.drawLine(curX, lastY, curX, toY, color);
    }
}
