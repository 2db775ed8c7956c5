/*
 * Draws an on-screen panel of map streaming statistics, with buttons to clear the map cache,
 * remove the map or close the panel. OnGUI calls UpUsedMem on every GUI event. Object counts over
 * xzArr and objInfos are rebuilt at most once per 1000 nTime.Ms, while the shown text is
 * recomposed every 300 from that cached part plus loader and imposter info. The component destroys
 * itself as soon as MapProLoader.me is gone.
 */
using UnityEngine;

public class ProfilerMapPro : MonoBehaviour
{

    Rect mainRect;
    string txt;
    string txt_objCount;
    private float lastTimeUpTxt;
    private float lastTimeUpTxTCount;

    private void Awake()
    {
        mainRect = new Rect(700, 350, 500, 400);
    }

    private void OnGUI()
    {
        // This check comes first because UpUsedMem and the buttons all dereference
        // MapProLoader.me.
        if (!MapProLoader.me)
        {
            Destroy(this);
            return;
        }
        UpUsedMem();
        GUI.Box(mainRect, "");
        GUIStyle style = new GUIStyle();
        style.fontSize = 25;
        style.normal.textColor = Color.white;
        GUI.Label(mainRect, txt, style);

        if (GUI.Button(new Rect(mainRect.x + 300, mainRect.y, 200, 50), "Remove Cache"))
        {
            MapProLoader.me.mapPro.RemoveCache();
        }

        if (GUI.Button(new Rect(mainRect.x + 300, mainRect.y + 70, 200, 50), "Map - Remove"))
        {
            MapProLoader.me.Remove();
        }
        if (GUI.Button(new Rect(mainRect.x + 400, mainRect.y + 140, 100, 50), "close"))
        {
            Destroy(this);
        }
    }

    void UpUsedMem()
    {
        MapPro mapPrp = MapProLoader.me.mapPro;
        float ms = nTime.Ms;
        // This block walks every xz cell and every object info, so it runs on its own slower
        // timer, separate from the 300 step below.
        if (ms - lastTimeUpTxTCount > 1000)
        {
            lastTimeUpTxTCount = ms;
            txt_objCount = "";
            txt_objCount += GetEnabledDisabled(mapPrp);
            txt_objCount += GetUsedObjects(mapPrp);
        }

        if (ms - lastTimeUpTxt > 300)
        {
            lastTimeUpTxt = ms;

            // The text starts from the cached counts, so counts can lag the rest of the panel by
            // up to one second.
            txt = txt_objCount;

            if (MapProLoader.me && MapProLoader.me.mapPro.fileBlocks != null)
            {
                txt += MapProLoader.me.mapPro.fileBlocks.GetActiveLoadersInfo();
            }

            txt += "Impostr Cal MinMax: " + DistanceManager.Worker.gData.imposterCalculateMinMaxCount
                + " t: " + (DistanceManager.Worker.gData.TimeUpWorkThread.ToString("0.0")) + "\n";
        }
    }

    private string GetEnabledDisabled(MapPro mapPrp)
    {
        int a = 0;
        int b = 0;

        foreach (var xz in mapPrp.xzArr)
        {
            // Enabled and disabled item counts are summed over all cells of xzArr.
            a += xz.GetCountItemsEnabled();
            b += xz.GetCountItemsDisabled();
        }
        string info = "Items Enabled: " + a + "\n";
        info += "         Disabled: " + b + "\n";
        return info;
    }

    private string GetUsedObjects(MapPro mapPrp)
    {
        int a = 0;
        foreach (var xz in mapPrp.xzArr)
        {
            a += xz.GetCountUsedObjects();
        }

        int b = 0;
        int c = 0;
        foreach (var item in mapPrp.objInfos)
        {
            var info = item.Value;
            b += info.cached.Count;
            // b totals the cached instances across all object infos, and c counts the infos whose
            // obj is set.
            c += info.obj != null ? 1 : 0;
        }
        string info1 = "1 Objects Used: " + a + "\n";
        info1 += "2       Cached: " + b + "\n";
        info1 += "3 Uniq: " + c + "\n";

        info1 += "4 Need Create: " + mapPrp.needToCreate.Count + "\n";
        return info1;
    }
}
