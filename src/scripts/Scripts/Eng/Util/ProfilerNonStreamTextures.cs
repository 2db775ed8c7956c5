/*
 * Collects every loaded Texture2D that has no mipmap streaming, sorted largest first. It logs the
 * list once each time the component is enabled. It then draws each texture at its own size in a
 * scroll view, labelled with name, dimensions and memory size.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProfilerNonStreamTextures : MonoBehaviour
{
    public List<Texture2D> nonStreamTexture = new List<Texture2D>();
    Vector2 scrollPosition;
    float curY;

    private void OnEnable()
    {
        CollectData();
    }

    private void OnGUI()
    {
        // The content height is the curY from the previous GUI pass, because curY is recomputed
        // below while drawing; the first pass uses 0.
        scrollPosition = GUI.BeginScrollView(new Rect(200, 300, Screen.width - 400, Screen.height - 300),
             scrollPosition, new Rect(0, 0, 400, curY));
        curY = 0;
        foreach (var item in nonStreamTexture)
        {
            // Textures destroyed since collection are skipped, so the list can hold dead entries
            // without breaking the layout.
            if (item)
            {
                GUI.DrawTexture(new Rect(0, curY, item.width, item.height), item, ScaleMode.ScaleToFit);
                var rr = new Rect(0, curY, 550, 30);
                GUI.Box(rr, "");
                GUI.Label(rr, item.name + " " + item.width + "x" + item.height + getTexSize(item));
                // Each entry takes its own texture height plus a 10-pixel gap.
                curY += item.height + 10;
            }
        }

        GUI.EndScrollView();
    }

    string getTexSize(Texture2D texture2D)
    {
        long size = UnityEngine.Profiling.Profiler.GetRuntimeMemorySizeLong(texture2D);

        // A reported size of 0 leaves the label without a size part.
        if (size == 0)
            return "";

        return " size: " + ProfilerMemory.HumanReadableSize((ulong)size);
    }

    internal void CollectData()
    {
        nonStreamTexture.Clear();
        var textures = Resources.FindObjectsOfTypeAll<Texture2D>();

        string allInfo = "";
        foreach (var t in textures)
        {
            if (t && !t.streamingMipmaps)
            {
                nonStreamTexture.Add(t);
            }
        }

        // Textures are sorted by width, descending, with ties broken by height: 512x256 comes
        // before 256x1024, which comes before 256x512.
        nonStreamTexture.Sort((x, y) =>
        {
            if (y.width != x.width)
            {
                return y.width.CompareTo(x.width);
            }
            else
            {
                return y.height.CompareTo(x.height);
            }
        });

        for (int i = 0; i < nonStreamTexture.Count; i++)
        {
            var item = nonStreamTexture[i];
            allInfo += i + " " + item.width + "x" + item.height + " " + item.name + "\n";
        }

        // The header compares the count of non-streaming textures with all Texture2D objects
        // found.
        allInfo = "NonStreamTexures count: " + nonStreamTexture.Count + " / " + textures.Length + "\n\n" + allInfo;
        Debug.Log(allInfo);

    }
}
