/*
 * Holds the weather presets, switches the active one and loads presets from asset bundles on
 * demand. Entries come from child Weather objects in Awake or, when there are none, from
 * render-setting files in Start. An entry with no loaded Weather keeps the manager enabled so that
 * Update polls until ground loading is done and then starts the bundle download. The download's
 * callback instantiates the Weather and activates it if its entry is still current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class WeatherManager : MonoBehaviour
{
    public static WeatherManager me;

    [Serializable]
    public class It
    {
        internal WeatherManager parent;

        public String name;
        public Weather loaded;

        public Boolean wasStartLoad;
        public String fileGUID;

        private Boolean makeItCurrent;

        internal void MakeCurrent()
        {
            // Hides the previous current weather's object before switching.
            if (parent.cur != null && parent.cur.loaded)
                parent.cur.loaded.gameObject.SetActive(false);

            parent.lastTimeChange = nTime.GameThisFrame;
            parent.cur = this;
            // When nothing is loaded yet, the manager stays enabled for as long as Update returns
            // true.
            if (loaded)
                loaded.MakeCurrent();
            else
                parent.enabled = Update();
        }

        public void Loaded(DownloadAssetBundle.Bundle bundle)
        {
            var mainGo = bundle.FindGameObject();
            if (!mainGo)
            {
                Debug.LogWarning("WeatherManager, bundle is null, for " + name);
                return;
            }


            var s = mainGo.GetComponent<Weather>();
            if (!s)
            {
                Debug.LogWarning("WeatherManager, now found Weather in bundle, for " + name);
                return;
            }

            loaded = UnityEngine.Object.Instantiate(s, parent.transform);
            // Switches to the new weather only if its entry is still the chosen one after the
            // download.
            if (parent.cur == this)
                MakeCurrent();

            CheckFlareEnabled();
        }

        internal Boolean Update()
        {
            // The branch runs once, after ground loading, and starts the download when a GUID
            // exists. It returns false only on that call, so the manager disables itself; every
            // other call returns true.
            if (!wasStartLoad && GroundLoader.isAllLoaded)
            {
                wasStartLoad = true;
                if (!loaded && !String.IsNullOrEmpty(fileGUID))
                    DownloadAssetBundle.DownloadByGUID(fileGUID, Loaded);

                return false;
            }

            return true;
        }
    }

    public List<It> items = new List<It>();

    public It cur;
    private float lastTimeChange;

    private void Awake()
    {
        me = this;

        // The true argument includes inactive children, and the last active one becomes cur.
        foreach (var it in GetComponentsInChildren<Weather>(true))
        {
            items.Add(new It()
            {
                name = it.name,
                parent = this,
                loaded = it
            });

            if (it.gameObject.activeSelf)
                cur = items.Last_NoAlloc();
        }

        foreach (var it in items)
        {
            it.parent = this;
            // A loaded entry named Main is made current, which hides the object that was current
            // before.
            if (it.loaded && it.name == "Main")
                it.MakeCurrent();
        }
    }

    public static void InitBundles()
    {
        if (me)
            me.Start();
    }

    private void Update()
    {
        if (cur != null)
            enabled = cur.Update();
    }

    internal void UpdateSwitchByTime()
    {
        if (nTime.GameThisFrame - lastTimeChange > 9.0 * 60000.0)
            DoRandom();
    }

    private void Start()
    {
        // Returns when entries already exist, so once the list is filled a second call, through
        // InitBundles or Unity's own Start, does nothing.
        if (items.NotEmpty())
            return;

        if (Nuligine.RealGame)
        {
            foreach (var a in DownloadAssetBundle.me.renderSettings)
                items.Add(new It()
                {
                    parent = this,
                    fileGUID = a.fileGUID,
                    name = Path.GetFileNameWithoutExtension(a.fname),
                });
        }
        else if (Application.isEditor)
        {
            // Editor only: lists the prefab files in that folder by asset GUID.
            foreach (var a in Directory.GetFiles("Assets/Data/RenderSettings/"))
                if (Path.GetExtension(a) == ".prefab")
                    items.Add(new It()
                    {
                        parent = this,
                        name = Path.GetFileNameWithoutExtension(a),
                        fileGUID = hAssetDatabase.AssetPathToGUID(a),
                    });
        }

        MakeCurrentByName("Main");
    }

    public void MakeCurrentByName(String byName)
    {
        for (Int32 i = 0; i < items.Count; i++)
            if (items[i].name == byName)
            {
                items[i].MakeCurrent();
                return;
            }

        // An unknown name only logs an error and leaves cur unchanged.
        Debug.LogError("WeatherManager.MakeCurrentByName not found: " + byName, gameObject);
    }

    public List<String> GetNames()
    {
        var l = new List<String>();
        for (Int32 i = 0; i < items.Count; i++)
            l.Add(items[i].name);

        return l;
    }

    public static void RandomIfNeed()
    {
        if (!me)
            return;

        if (nTime.GameThisFrame - me.lastTimeChange > 6.0 * 60000.0)
            DoRandom();
    }

    private static void DoRandom()
    {
        for (Int32 i = 0; i < me.items.Count; i++)
            if (me.items[i] == me.cur)
            {
                // Steps to the next entry and wraps around: with 3 entries and cur at index 2 it
                // picks index 0. Nothing happens if cur is not in the list.
                me.items[i + 1 < me.items.Count ? i + 1 : 0].MakeCurrent();
                return;
            }
    }

    public static void CheckFlareEnabled()
    {
        if (!GameUI.me || !me || !Cam.me)
            return;

        // Flares show only outside first person and with objects_dencity above 20, and the setting
        // goes to every loaded entry.
        Boolean withFlare = !Cam.me.isFirstPerson && Settings.objects_dencity > 20;
        for (Int32 i = 0; i < me.items.Count; i++)
        {
            var it = me.items[i];
            if (it.loaded)
                it.loaded.SetFlareEnable(withFlare);
        }
    }
}
