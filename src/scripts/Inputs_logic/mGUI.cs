/*
 * Immediate-mode GUI helpers, so they belong inside OnGUI. The two label styles are shared statics
 * that each call overwrites, and DrawQuad builds its 1×1 white texture style on first use.
 */
using UnityEngine;

public static class mGUI {

    private static GUIStyle guiStyle = new GUIStyle();
    private static GUIStyle guiStyleBlack = new GUIStyle();

    public static void LableWithShadow (Rect r, string txt, Color c, int size = 18) {

        guiStyle.fontSize = guiStyleBlack.fontSize = size;
        guiStyleBlack.normal.textColor = new Color(0, 0, 0, 0.7f);
        guiStyle.normal.textColor = c;

        // The shadow is copied before the offset, so the translucent black text stays at r and the
        // colored text is drawn 1 pixel right and down.
        Rect rShadow = r;
        r.position = r.position + new Vector2(1, 1);
        GUI.Label(rShadow, txt, guiStyleBlack);
        GUI.Label(r, txt, guiStyle);
    }

    static GUIStyle tempstyle;
    public static void DrawQuad (Rect position, Color color)
    {
        if ( tempstyle == null )
        {
            var texture = new Texture2D(1, 1);
            texture.filterMode = FilterMode.Point;
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            tempstyle = new GUIStyle() {normal = { background = texture } };
        }

        // GUI.color tints the white texture to the requested color. It stays set after this
        // returns, so later GUI calls are tinted too.
        GUI.color = color;
        GUILayout.BeginArea (position, tempstyle );
        GUILayout.EndArea ();
    }
}
