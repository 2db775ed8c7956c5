/*
 * Debug statistics for memory use. PrintNonStream gathers every loaded Texture2D that does not
 * stream mipmaps, sorts them largest first and logs them; OnGUI offers a button to run it and
 * draws those textures in a scroll view. PrintCount walks all loaded scenes recursively and groups
 * transforms by name, pooling ragdoll bones, player parts and car parts into single buckets. It
 * sorts the groups by size and logs player and car totals plus every group above 50 objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Info_ObjectsCount : MonoBehaviour
{

    [System.Serializable]
    public class Data
    {
        internal string name;
        internal int count;
        public List<Transform> trs = new List<Transform>();
    }

    Vector2 scrollPosition;

    public List<Texture2D> nonStreamTexture = new List<Texture2D>();
    Dictionary<string, Data> countByName = new Dictionary<string, Data>();
    public List<Data> list = new List<Data>();

    private float curY;

    void OnInspectorGUI()
    {
        if (GUILayout.Button("Collect data"))
            PrintCount();
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(800, 20, 300, 50), "------ Print non stream textures"))
        {
            PrintNonStream();
        }

        // The content height uses curY from the previous frame, then curY is reset and summed
        // again while drawing, so the scroll area catches up one frame after the list changes.
        scrollPosition = GUI.BeginScrollView(new Rect(200, 300, Screen.width - 400, Screen.height - 300), scrollPosition, new Rect(0, 0, 400, curY));
        curY = 0;
        foreach (var tex in nonStreamTexture)
        {
            if (tex)
            {
                Rect rectangle = new Rect(0, curY, tex.width, tex.height);
                GUI.DrawTexture(rectangle, tex, ScaleMode.ScaleToFit, true);
                GUI.Label(rectangle, tex.name);
                curY += tex.height + 10;
            }
        }
        GUI.EndScrollView();
    }

    void PrintNonStream()
    {
        nonStreamTexture.Clear();
        // FindObjectsOfTypeAll also returns loaded assets and hidden objects, not only scene
        // objects.
        var all = Resources.FindObjectsOfTypeAll<Texture2D>();
        var str = "";
        foreach (var tex in all)
        {
            if (!tex) continue;
            if (tex.streamingMipmaps) continue;

            nonStreamTexture.Add(tex);
        }
        // The parameters are named in reverse (b, a), so comparing a to b sorts in descending
        // order: widest first, with ties broken by the taller texture. For example, 512x256,
        // 1024x64 and 512x512 become 1024x64, 512x512, 512x256.
        nonStreamTexture.Sort(delegate (Texture2D b, Texture2D a) {
            if (a.width != b.width) return a.width.CompareTo(b.width);
            return a.height.CompareTo(b.height);
        });
        for (int i = 0; i < nonStreamTexture.Count; i++)
        {
            var el = nonStreamTexture[i];
            str += i + " " + el.width + "x" + el.height + " " + el.name + "\n";
        }
        str = "NonStreamTexures count: " + nonStreamTexture.Count + " / " + all.Length + "\n\n" + str;
        Debug.Log(str);
    }

    internal void PrintCount()
    {
        countByName.Clear();
        list.Clear();
        var all = SceneManager.GetAllScenes();
        foreach (var scene in all)
        {
            if (scene.isLoaded)
            {
                var objs = scene.GetRootGameObjects();
                foreach (var go in objs)
                {
                    AddObjects(go.transform);
                }
            }
        }

        foreach (var pair in countByName)
        {
            list.Add(pair.Value);
        }
        // The swapped parameter names again give descending order by count.
        list.Sort(delegate (Data b, Data a) {
            return a.count.CompareTo(b.count);
        });

        var sb = new StringBuilder();

        var playerTotal = 0;
        var playerView = 0;
        var carTotal = 0;
        var carView = 0;
        foreach (var el in Control.controls)
        {
            if(el is PlayerControl)
            {
                playerTotal++;
                if (el.tr_view.gameObject.activeSelf) playerView++;
            }
            else if (el is CarControl)
            {
                carTotal++;
                if (el.tr_view.gameObject.activeSelf) carView++;
            }
        }
        // The free_items count of the Human ControlArray is added to the player total but not to
        // the view count.
        playerTotal += ControlArray.byType(ControlArray.Type.Human).free_items.Count;
        carTotal += ControlArray.byType(ControlArray.Type.Human).free_items.Count;
        sb.Append("Players: " + playerTotal + " view: " + playerView + " \tCars: " + carTotal + " view: " + carView + "\n\n");


        int allCount = 0;
        int anotherCount = 0;
        // Groups above 50 are listed with their sorted index; the rest are only summed. Example:
        // counts 120, 60 and 3 print two lines, and the summary reads 3 of 183.
        for (int i = 0; i < list.Count; i++)
        {
            var data = list[i];
            var c = data.count;
            allCount += c;
            if (c > 50)
                sb.Append(i + "  " + c + "  " + list[i].name + "\n");
            else
                anotherCount += c;
        }
        sb.Append("\n another( < 100 by group ) : " + anotherCount + " of " + allCount + "\n\n");

        Debug.Log(sb);

        if (!Application.isEditor)
        {
            // On mobile too much memory allocate for nothing
            countByName.Clear();
            list.Clear();
        }
    }

    /// <summary>
    /// Recurses through every child. The bucket name is chosen in priority order: a
    /// PlayerRagDoll_Item on this transform, then a PlayerControl, then a CarControl on it or any
    /// ancestor, else the object's own name. Objects with an empty name are not counted, but their
    /// children still are.
    /// </summary>
    void AddObjects(Transform tr)
    {
        var name = tr.name;
        var isBone = tr.GetComponent<PlayerRagDoll_Item>();
        var isPlayer = tr.GetComponentInParent<PlayerControl>();
        var isCar = tr.GetComponentInParent<CarControl>();
        if (isBone)
            name = "@ Bone";
        else if (isPlayer)
            name = "# Player";
        else if(isCar)
            name = "$ CarItem";

        if (!string.IsNullOrEmpty(name))
        {
            Data data;
            // Each group keeps its count and the list of its transforms, so the entries shown in
            // the inspector point at the objects.
            if (countByName.TryGetValue(name, out data))
            {
                data.count++;
                data.trs.Add(tr);
            }
            else
            {
                data = new Data { name = name, count = 1 };
                data.trs.Add(tr);
                countByName.Add(name, data);
            }
        }
        for (int i = 0; i < tr.childCount; i++)
            AddObjects(tr.GetChild(i));
    }
}
