/*
 * Streams additive scenes in one at a time. Each instance names a scene with a priority, optional
 * bounds and flags, and registers itself in _instances during Awake. CheckOnLoad picks the needed
 * scene with the lowest priority and starts its coroutine, and the static onLoading keeps a second
 * load from starting until it ends. A scene is needed when it is enabled, not loaded, and either
 * has no bounds or its bounds contain the first camera position. On a server command line, scenes
 * load at once in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Scenes : OnReleaseGameCheck
{
    public string sceneName;
    public bool isLoaded;
    int loadVal;
    public bool drawBounds;
    public Bounds bounds;
    public int priority;
    public bool canDefferedLoadInEditor;
    public bool loadOnlyIfReadGame;
    public float waitAfterStartSec;
    public bool disableInEditor;
    public bool ignoreInServer;

    static float curY;
    static List<Scenes> _instances = new List<Scenes>();

    public override bool CheckOnRelease()
    {
        return true;
    }

    internal static bool nowBusy()
    {
        return onLoading;
    }

    void Awake()
    {
        _instances.Add(this);
        // Scenes that cannot be streamed count as loaded from the start, and the warning below is
        // logged for them.
        isLoaded = !Application.CanStreamedLevelBeLoaded(sceneName);
        if(NetManagerTools.isCommandLineArgHaveServerStr() && !isLoaded)
        {
            if(ignoreInServer)
            {
                isLoaded = true;
                _instances.Remove(this);
                gameObject.SetActive(false);
                return;
            }
            // On a server command line the scene loads at once, unless ignoreInServer removes this
            // instance entirely.
            SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            isLoaded = true;
            Debug.Log("Load Scene immidiatly: " + sceneName);
        }
        if (isLoaded)
        {
            Debug.LogWarning("Cant find scene " + sceneName);
        }
    }

    void OnDestroy()
    {
        _instances.Remove(this);
    }

    static Scenes onLoading;
    internal static void CheckOnLoad()
    {
        if (Loading.me && !Loading.me.canLoadScenes)
            return;

        curY = 10;
        // 99 means not needed, and only values below 99 and at least 0 are picked, so priorities
        // of 99 or more never load here.
        int priority = 99;
        Scenes needLoad = null;

        bool needDeferred = true;
        // For 1000 ms after a load, when Platform.isOS() is true, needDeferred stays true, so
        // deferrable scenes wait; elsewhere the gap is 0.
        float minCountAsLoading = Platform.isOS() ? 1000 : 0;//mobile load bugs fix
        if (nTime.GameThisFrame - lastTimeLoad > minCountAsLoading)
        {
            needDeferred = false;
            // While any scene that cannot be deferred still needs loading, the deferrable ones
            // wait their turn.
            for (int i = 0; i < _instances.Count; i++)
            {
                var l = _instances[i];
                if (l.isNeedLoad() && !l.canDefferedLoadInEditor)
                {
                    needDeferred = true;
                    break;
                }
            }
        }

        for (int i = 0; i < _instances.Count; i++)
        {
            var s = _instances[i];
            if (!s || onLoading)
                continue;

            if (needDeferred && s.canDefferedLoadInEditor)
                continue;

            int p = s.getPriorityOnLoad();
            // The comparison is strict, so with equal priorities the earliest instance in the list
            // wins.
            if (p < priority && p >= 0)
            {
                priority = p;
                needLoad = s;
            }
        }

        if (needLoad)
            needLoad.Load();
    }

    bool isNeedLoad()
    {
        if (!this.isLoaded && enabled)
        {
            if (Application.isEditor && disableInEditor)
                return false;

            // Bounds whose size magnitude is below 1 mean the scene is needed wherever the camera
            // is.
            if (bounds.size.magnitude < 1 || nHelp.AABB(bounds).intersects(ref hCamera.firstCamPos))
                return !loadOnlyIfReadGame || Nuligine.RealGame;
        }
        return false;
    }
    int getPriorityOnLoad()
    {
        if (!isNeedLoad())
            return 99;

        return priority;
    }
    internal void Load()
    {
        if (isLoaded || onLoading)
            return;

        StartCoroutine(LoadInternal());
    }

    static float lastTimeLoad;
    IEnumerator LoadInternal()
    {
        onLoading = this;
        
        // When SceneLoaded already reports the scene, the load is skipped and the scene is just
        // marked loaded.
        if (!SceneLoaded.isLoad(sceneName))
        {
            AsyncOperation async = null;
            bool isOk = true;
            try
            {
                Debug.Log("LoadScene: " + sceneName);
                async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                isOk = false;
            }

            float time = nTime.Ms;
            float timeShowName = Debug.isDebugBuild ? 3000 : 0;
            // Since && binds before ||, the loop runs until the load is done or failed and also,
            // in debug builds, until 3000 ms have passed, so the name stays on screen.
            while (isOk && async != null && !async.isDone || nTime.Ms - time < timeShowName)
            {
                if (async != null)
                    loadVal = (int)(async.progress * 100);
                yield return null;
            }
            isLoaded = true;
        }

        // CheckOnLoad uses this time to hold back deferrable scenes.
        lastTimeLoad = nTime.GameThisFrame;
        isLoaded = true;
        onLoading = null;
    }

    void OnGUI2()
    {
        if(Debug.isDebugBuild && onLoading == this)
        {
            GUIStyle gUIStyle = new GUIStyle
            {
                normal = { textColor = new Color(1f, 1f, 1f) }
            };
            GUI.Label(new Rect(30, curY, 100, 100), "Load  " + sceneName + " " + loadVal, gUIStyle);
            curY += 50;
        }
    }

    /// <summary>
    /// Returns true only once a matching instance is loaded; otherwise it starts loading it when
    /// nothing else loads and returns false, so callers ask again later.
    /// </summary>
    internal static bool needLoad(string byName)
    {
        for (int i = 0; i < _instances.Count; i++)
        {
            Scenes l = _instances[i];
            if (l && l.sceneName == byName)
            {
                if (l.isLoaded)
                    return true;

                if(onLoading == null)
                    l.Load();
            }
        }
        return false;
    }
}
