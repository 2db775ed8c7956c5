/*
 * Shows a debug overlay for memory. Show creates a host GameObject, and OnGUI draws a text box
 * that UpUsedMem refreshes at most every 2000 nTime.Ms. Buttons toggle texture streaming settings,
 * unload assets, remove traffic or the player, and open ProfilerNonStreamTextures, ProfilerMapPro
 * or a camera path. With Show Add Mem on, sliders allocate test GameObjects and textures to load
 * CPU and GPU memory, and hiding them destroys those allocations again. The static me points to
 * the instance enabled last and is cleared only by that instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProfilerMemory : MonoBehaviour
{
    public static ProfilerMemory me;

    string mem = "";
    List<GameObject> testAllocateCpu = new List<GameObject>();
    List<Texture2D> gpuTextures = new List<Texture2D>();
    protected float lastTimeUpMem;
    ProfilerGameObjectsCount objCount;
    ProfilerNonStreamTextures nonStreamTextures;

    bool isShowAddMem;
    int cur_AllocateCpuRam;
    int cur_AllocateGpuRam;
    int gpuTexSize;

    void Awake()
    {
        // The object counter is added once in Awake and reused by the Print Count Objects button.
        objCount = gameObject.GetOrAddComponent<ProfilerGameObjectsCount>();
    }

    private void OnEnable()
    {
        me = this;
    }

    private void OnDestroy()
    {
        if (me == this)
            me = null;
    }

    private void OnGUI()
    {
        UpUsedMem();
        GUI.Box(new Rect(5, 5, 600, 300), "");
        GUIStyle style = new GUIStyle();
        style.fontSize = 25;
        style.normal.textColor = Color.white;
        GUI.Label(new Rect(5, 5, 600, 300), mem, style);
        if (GUI.Button(new Rect(610, 10, 100, 50), "close"))
        {
            // Destroying the whole GameObject also removes every component added to it here, such
            // as ProfilerNonStreamTextures and ProfilerMapPro.
            Destroy(gameObject);
        }
        if (GUI.Button(new Rect(730, 10, 200, 50), isShowAddMem ? "Hide Add Mem" : "Show Add Mem"))
        {
            isShowAddMem = !isShowAddMem;
            // Switching the sliders off frees both test allocations, so they never outlive the
            // controls that made them.
            if (!isShowAddMem)
            {
                CleanUpCpuTest();
                ClenUpGPU();
            }

        }

        if (!CPC_CameraPath.me)
            if (GUI.Button(new Rect(950, 10, 200, 50), "Show Cam Path"))
            {
                var cam = Instantiate(Nuligine.me.ui.testCamPath);
                cam.gameObject.SetActive(true);
            }

        bool yse = Texture.streamingTextureDiscardUnusedMips;
        if (GUI.Button(new Rect(610, 70, 300, 50), "streamingTextureDiscardUnusedMips: " + yse))
        {
            Texture.streamingTextureDiscardUnusedMips = !yse;
        }

        if (GUI.Button(new Rect(610, 130, 200, 50), "Print Count Objects"))
        {
            Debug.Log("Print count objects");
            objCount.PrintCount();
        }

        GUI.color = new Color(1f, 0.8f, 0.8f);
        // Del Player is offered only while a current player exists, tinted red like the other
        // destructive buttons.
        if(PlayerControl.curPlyaer)
        if (GUI.Button(new Rect(850, 130, 100, 50), "Del Player"))
        {
            NetManager.RemoveSingleData();
        }
        GUI.color = Color.white;

        if (!nonStreamTextures)
        {
            if (GUI.Button(new Rect(610, 190, 200, 50), "Show Non Stream Textures"))
            {
                nonStreamTextures = gameObject.AddComponent<ProfilerNonStreamTextures>();
            }
        }
        else
        {
            if (GUI.Button(new Rect(610, 190, 200, 50), "Hide Non Stream Textures"))
            {
                // Clearing the field at once switches the button back to Show on the next GUI
                // pass, without waiting for Destroy to finish.
                Destroy(nonStreamTextures);
                nonStreamTextures = null;
            }
        }
        GUI.color = new Color(0.8f, 1f, 0.8f);
        // Both unload buttons pass true as the second argument; only the first argument differs,
        // false here and true for the red button.
        if (GUI.Button(new Rect(510, 250, 200, 50), "Unload Unused Assets"))
        {
            Settings.UnloadAllUnused(false, true);
        }
        GUI.color = new Color(1f, 0.8f, 0.8f);
        if(GUI.Button(new Rect(730, 250, 200, 50), "Unload All - Unused Assets"))
        {
            Settings.UnloadAllUnused(true, true);
        }
        GUI.color = Color.white;

        var traf = OnGuiGlobal.me.traffic;
        GUI.color = Color.red;
        var rectToremoveTraf = new Rect(300, 120, 300, 50);
        // The && skips GUI.Button entirely, so the button is drawn only while traffic is active.
        if (traf.activeSelf && GUI.Button(rectToremoveTraf, "Remove Traffic"))
        {
            traf.SetActive(false);
            OnGuiGlobal.CheckMapAndTraficEnabled();
        }
        GUI.color = Color.white;

        if (GUI.Button(new Rect(620, 360, 200, 50), "Tex Stream: " + QualitySettings.streamingMipmapsActive))
        {
            QualitySettings.streamingMipmapsActive = !QualitySettings.streamingMipmapsActive;
        }


        // Only one ProfilerMapPro is ever added, because the button hides once the component
        // exists.
        if (MapProLoader.me && !GetComponent<ProfilerMapPro>())
        {
            if (GUI.Button(new Rect(1000, 250, 200, 50), "Map Profiler"))
            {
                gameObject.AddComponent<ProfilerMapPro>();
            }
        }

        if (isShowAddMem)
        {
            DrawAllCpuRam(); 
            DrawGpuRam();
        }
        return;
    }

    private void DrawAllCpuRam()
    {
        // Each slider unit stands for 500 GameObjects, each with a MeshFilter and a MeshRenderer;
        // a value of 3 creates 1500 objects.
        int cNum = 500;

        cur_AllocateCpuRam = (int)GUI.HorizontalSlider(new Rect(200, 350, 300, 30), cur_AllocateCpuRam, 0, 1000);
        // The button is disabled while the object count already matches the slider, for example
        // 1500 objects at value 3.
        GUI.enabled = cur_AllocateCpuRam * cNum != testAllocateCpu.Count;
        if (GUI.Button(new Rect(550, 350, 250, 30), "Apply CPU from " + (testAllocateCpu.Count / cNum) + " to " + cur_AllocateCpuRam))
        {
            // Old objects are destroyed before the new batch is made, so the count is replaced
            // rather than added to.
            CleanUpCpuTest();
            testAllocateCpu = new List<GameObject>(cur_AllocateCpuRam * cNum);
            Debug.Log("Create GameObjects count: " + cur_AllocateCpuRam * cNum + " for megabytes: " + cur_AllocateCpuRam);
            for (int i = 0; i < cur_AllocateCpuRam * cNum; i++)
            {
                GameObject g = new GameObject();
                g.AddComponent<MeshFilter>();
                g.AddComponent<MeshRenderer>();
                testAllocateCpu.Add(g);
            }
        }

        GUI.enabled = true;
    }

    private void DrawGpuRam()
    {
        cur_AllocateGpuRam = (int)GUI.HorizontalSlider(new Rect(200, 410, 300, 30), cur_AllocateGpuRam, 0, 1000);
        GUI.enabled = cur_AllocateGpuRam != gpuTexSize;
        if (GUI.Button(new Rect(550, 410, 250, 30), "Apply GPU Tex from " + (gpuTexSize) + " to " + cur_AllocateGpuRam))
        {
            ClenUpGPU();

            gpuTexSize = cur_AllocateGpuRam;

            // The requested megabytes are split into textures of at most 14 each: 30 gives chunks
            // of 14, 14 and 2.
            for (int i = gpuTexSize; i > 0; i -= 14)
            {
                int needThis = Math.Min(14, i);

                int texSize = RamToTexSize(needThis);

                Texture2D t = new Texture2D(texSize, texSize, TextureFormat.RGBA32, false);
                t.name = "test GPU texture for size " + texSize;
                for (int j = 0; j < 50; j++)
                {
                    // A few red pixels give each texture visible content in the preview.
                    t.SetPixel(mRandom.Range(0, texSize - 1), mRandom.Range(0, texSize - 1), Color.red);
                }

                // With makeNoLongerReadable true, Apply uploads the texture and releases the
                // CPU-side pixel copy, so the cost lands mainly in GPU memory.
                t.Apply(false, true);

                gpuTextures.Add(t);
            }


        }

        GUI.enabled = true;

        if (gpuTextures.NotEmpty())
        {
            // A random test texture is drawn each GUI pass as a preview.
            GUI.DrawTexture(new Rect(810, 410, 100, 100), gpuTextures.GetRandom());
        }
    }

    int RamToTexSize(int needMb)
    {
        int CONST_BYTE_TO_MB = 1048576;

        // Gives the side of a square RGBA32 texture of needMb megabytes at 4 bytes per pixel,
        // sqrt(needMb * 262144), truncated: 14 gives 1915 and 2 gives 724. Inputs up to 14 keep
        // the product well within int.
        return (int)Math.Sqrt(needMb * (CONST_BYTE_TO_MB / 4));
    }

    void ClenUpGPU()
    {
        foreach (var item in gpuTextures)
        {
            // Destroy frees each native texture, and the list is then replaced by a fresh empty
            // one.
            Destroy(item);
        }
        gpuTextures.Clear();
        gpuTextures.TrimExcess();
        gpuTextures = new List<Texture2D>();
    }

    private void CleanUpCpuTest()
    {
        foreach (var item in testAllocateCpu)
        {
            Destroy(item);
        }
        testAllocateCpu.Clear();
        testAllocateCpu.TrimExcess();
        testAllocateCpu = new List<GameObject>();
        // A full managed collection is forced after the objects are destroyed.
        GC.Collect();
    }

    void UpUsedMem()
    {

        float cur = nTime.Ms;
        if (cur - lastTimeUpMem > 2000)
        {
            lastTimeUpMem = nTime.Ms;
            // The streaming budget setting is in megabytes, so it is converted to bytes here and
            // HumanReadableSize formats it like the other values.
            UInt64 texBudget = (UInt64)(1024.0f * 1024.0f * QualitySettings.streamingMipmapsMemoryBudget);

            mem = "";
            // HumanReadableSize returns megabytes with no unit text, so the labels add "mb"
            // themselves where needed.
            mem += "Total: " + HumanReadableSize((ulong)UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong());
            mem += ", Mono: " + HumanReadableSize((ulong)System.GC.GetTotalMemory(false));

            // The graphics driver figure is divided by 1,000,000, decimal megabytes, unlike the
            // 1,048,576 used elsewhere; SystemInfo.graphicsMemorySize is already in megabytes.
            mem = mem + " / " + SystemInfo.graphicsMemorySize + "   " +
                 " GPU: " + (UnityEngine.Profiling.Profiler.GetAllocatedMemoryForGraphicsDriver() / 1000000.0f).ToString("0.0")
                 + " / " + SystemInfo.graphicsMemorySize + "\n";

            mem += "\n";

            mem += "Textures Non Stream [" + Texture.nonStreamingTextureCount + ", " + HumanReadableSize(Texture.nonStreamingTextureMemory) + " mb] "
                + "Stream [" + Texture.streamingTextureCount + "]\nTotal: " + HumanReadableSize(Texture.totalTextureMemory)
                + " mb Desired " + HumanReadableSize(Texture.desiredTextureMemory) + " mb, Budget "
                + HumanReadableSize(texBudget) + " mb\n";

            // The loading line appears only while streaming textures are loading or have loads
            // pending.
            if (Texture.streamingTextureLoadingCount > 0 || Texture.streamingTexturePendingLoadCount > 0)
            {
                mem = mem + " tex loading count " + Texture.streamingTextureLoadingCount + " pending " + Texture.streamingTexturePendingLoadCount + "\n";
            }

            mem += "\n";
            int allMeshSizes;
            mem += GetMeshesSize(out allMeshSizes);
            mem += "\n";
            // Here the player and car halves are split by a newline instead of the default tab.
            mem = mem + ProfilerGameObjectsCount.GetCountPlayersAndCars("\n") + "\n";
            mem += "curAddedDistanceWorkerCount " + DistanceManager.Worker.gData.curAddedDistanceWorkerCount;
        }
    }

    string GetMeshesSize(out int meshsSize)
    {
        // This also stamps lastTimeUpMem, the same timer that UpUsedMem checks.
        lastTimeUpMem = nTime.Ms;
        long size = 0;
        long mySize = 0;
        HideFlags flags = HideFlags.DontSave | HideFlags.NotEditable | HideFlags.HideAndDontSave;
        HideFlags flags2 = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset;
        var allMeshes = Resources.FindObjectsOfTypeAll(typeof(Mesh));
        int count = 0;
        foreach (var item in allMeshes)
        {
            // In the editor, meshes flagged exactly HideAndDontSave are skipped too, on top of the
            // two flag combinations skipped everywhere.
            if (Application.isEditor)
                if (item.hideFlags == HideFlags.HideAndDontSave)
                    continue;

            if (item.hideFlags == flags || item.hideFlags == flags2)
                continue;



            // The runtime size is read for every object but added only once the Mesh cast
            // succeeds.
            int runtimeMemorySizeLong = UnityEngine.Profiling.Profiler.GetRuntimeMemorySize(item);

            Mesh mesh = item as Mesh;
            if (mesh == null)
                continue;

            count++;

            int add = 0;
            // The own estimate counts 40 bytes per vertex (position, two UV sets, normal) plus 2
            // bytes per index: 100 vertices and 300 indices give 4000 + 600 = 4600 bytes.
            add += 4 * 3; // vertices
            add += 4 * 2; // uv
            add += 4 * 2; // uv2
            add += 12; // Normals
            add *= mesh.vertexCount;

            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                add += (int)mesh.GetIndexCount(i) * 2;
            }
            mySize += add;

            size += runtimeMemorySizeLong;
        }
        // The estimate is narrowed to int for the out parameter, while the returned string uses
        // the long totals.
        meshsSize = (int)mySize;
        return "Meshes size: " + HumanReadableSize((ulong)size) + "  my: " + HumanReadableSize((ulong)mySize) + " count " + count;
    }

    /// <summary>
    /// Converts bytes to mebibytes as text, with one decimal from 0.1 up and two below: 5242880
    /// gives "5.0" and 52429 gives "0.05".
    /// </summary>
    internal static string HumanReadableSize(UInt64 size)
    {
        const int megabyte = 1048576;
        float m = size / (float)megabyte;
        if (m >= 0.1f)
        {
            return m.ToString("0.0");
        }
        else return m.ToString("0.00");
    }

    /// <summary>
    /// Each call creates a new host object, and me then points to the newest one.
    /// </summary>
    public static void Show()
    {
        GameObject go = new GameObject("Profiler Memory");
        go.AddComponent<ProfilerMemory>();
    }
}
