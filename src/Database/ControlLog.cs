/*
 * Debug log component attached to a control: it forwards impacts to the control and records
 * numbered, timestamped messages with stack traces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ControlLog : ImpactHandler
{
    /// <summary>
    /// isLog(level) is true when logLevel &gt;= level; logLevel 3 passes Warning (3) but not Error
    /// (4).
    /// </summary>
    internal static int None = 0;
    internal static int All = 1;
    internal static int Info = 2;
    internal static int Warning = 3;
    internal static int Error = 4;
    public Control control;
    public int logLevel;
    public List<Item> items;

    [Serializable]
    public class Item
    {
        public string name;
        public float sec;
        public string stack;
    }

    internal override void Impact(ref Data data)
    {
        control.ImpactCallBack(ref data);
    }

    public bool isLog(int level)
    {
        return logLevel >= level;
    }

    /// <summary>
    /// A null or zero-capacity list is replaced with one of capacity 500. Entries are numbered from
    /// 1, timed in seconds from nTime.Ms and carry the current stack, and the component is flagged
    /// dirty through mEditorUtility.
    /// </summary>
    public void Log(string s)
    {
        if (items == null || items.Capacity == 0)
        {
            items = new List<Item>(500);
        }
        float sec = nTime.Ms / 1000f;
        string stack = StackTraceUtility.ExtractStackTrace();
        items.Add(new Item { name = (items.Count + 1) + ": " + s, sec = sec, stack = stack });
        mEditorUtility.SetDirty(this);
    }
}
