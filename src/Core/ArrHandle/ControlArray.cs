/*
 * Keeps a pool per traffic kind (humans, cars and so on) of spawnable Control prefabs and of the
 * instances made from them. Each ControlArray registers itself in a static table in Awake and
 * fills its controls list from editor prefab folders, downloaded bundle lists or ControlLinks.
 * Update then loads the remaining prefabs one at a time by GUID. Callers get a TrafficItem through
 * GetOrCreate, GetOrCreateByName or GetOrCreateByGUID, which either revives one from free_items or
 * instantiates one into used_items. ToFreeArr and the Remove helpers send instances back, and the
 * time of the last creation decides whether cached instances are preferred.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

public class ControlArray : MonoBehaviour
{
    /// <summary>
    /// One prefab entry: name, file GUID, the loaded Control and how many instances were made from
    /// it. isCanLoad and wasLoaded form three states: not started (true/false), loading
    /// (false/false) and loaded (wasLoaded true).
    /// </summary>
    [Serializable]
    public class ControlItem
    {
        internal NetworkHash128 id128;
        /// <summary>
        /// Owning array; it must be set before SetLoadedControl or Spawn, since both dereference
        /// it.
        /// </summary>
        internal ControlArray parent;
        bool isCanLoad = true;
        public string name;
        public string fileGUID;
        public Control control;
        /// <summary>
        /// Raised in CreateFrom and lowered when a cached instance is destroyed in RemoveAllCacheL;
        /// GetBestIndexToCreate favours the entry with the lowest count.
        /// </summary>
        public int instancesCount;
        bool wasLoaded;

        /// <summary>
        /// isCanLoad is cleared before the request, so repeated calls (Update polls every frame)
        /// never start a second download for the same item.
        /// </summary>
        public void LoadControl()
        {
            if (isCanLoad)
            {
                isCanLoad = false;
                DownloadAssetBundle.DownloadByGUID(fileGUID, loadedCallBack);
            }
        }

        /// <summary>
        /// A missing bundle still marks the item loaded with a null control, so it is not retried
        /// and is skipped wherever c.control is checked.
        /// </summary>
        void loadedCallBack(DownloadAssetBundle.Bundle bundle)
        {
            SetLoadedControl(
                bundle != null ? bundle.FindByType<Control>() : null
            );
        }

        /// <summary>
        /// Stamping the parent's lastControlLoaded makes UpdateLoadControls wait about 1000 ms of
        /// nTime.Ms before it starts the next download.
        /// </summary>
        internal void SetLoadedControl(Control set)
        {
            wasLoaded = true;
            isCanLoad = false;
            parent.lastControlLoaded = nTime.Ms;
            control = set;
        }

        /// <summary>
        /// True only between LoadControl and its callback.
        /// </summary>
        internal bool nowIsLoading()
        {
            return !wasLoaded && !isCanLoad;
        }

        internal bool isLoaded()
        {
            return wasLoaded;
        }

        /// <summary>
        /// Resolves the instance by this item's name through the parent pool, so a free instance
        /// with the same name is reused before a new one is made.
        /// </summary>
        public GameObject Spawn(Vector3 position, NetworkHash128 assetId)
        {
            return parent.GetOrCreateByName(name).gameObject;
        }
        public void UnSpawn(GameObject spawned)
        {
            parent.ToFreeArr(spawned);
        }
    }
    /// <summary>
    /// Values index the static instances table; Count only sizes that table and is not a real kind.
    /// </summary>
    public enum Type
    {
        None = 0,
        Human = 1,
        Car = 2,
        Policeman = 3,
        PoliceCar = 4,
        Count,
    }
    /// <summary>
    /// An array fills its own slot in Awake and clears it in OnDestroy, so byType yields null for
    /// kinds with no live array.
    /// </summary>
    internal static ControlArray[] instances = new ControlArray[(int)Type.Count + 1];
    public Type type = Type.Human;
    [NonSerialized] public List<ControlItem> controls = new List<ControlItem>();
    /// <summary>
    /// Parked, inactive instances waiting for reuse; used_items holds the active ones, and an item
    /// is moved between the two lists rather than copied.
    /// </summary>
    public List<TrafficItem> free_items = new List<TrafficItem>();
    public List<TrafficItem> used_items = new List<TrafficItem>();
    /// <summary>
    /// Value of nTime.GameThisFrame at the last fresh instantiation, compared against the window
    /// below in GetOrCreate.
    /// </summary>
    float lastTimeCreateNew = 0;
    bool isNeedCreateNew = true;
    /// <summary>
    /// Window during which GetOrCreate prefers cached instances after a creation. It starts at
    /// 5000, or 15000 on low memory, and each creation widens it by 1000 until RemoveAllCacheL
    /// resets it.
    /// </summary>
    float dontUseCacheForceCreateNewMinTime = 5000;
    /// <summary>
    /// Set to -1 once every item is loaded, which stops Update from polling.
    /// </summary>
    float lastControlLoaded = 0;
    public static ControlArray byType(Type type)
    {
        return instances[(int)type];
    }

    /// <summary>
    /// Registration has to come before InitControlItems, because that static method reaches arrays
    /// only through byType.
    /// </summary>
    void Awake()
    {
        ResetCreateNewTime();
        instances[(int)type] = this;
        InitControlItems();
    }

    private void ResetCreateNewTime()
    {
        dontUseCacheForceCreateNewMinTime = Settings.isLowMemory() ? 15000 : 5000;
    }

    private void Update()
    {
        if (lastControlLoaded >= 0)
        {
            UpdateLoadControls();
        }
    }

    /// <summary>
    /// Loads start only once 1000 ms have passed since the last one finished, MapProLoader allows
    /// it and no item is mid-download, so downloads run one at a time in random order. Example:
    /// with 3 items, after 3 finished loads no unloaded item remains and lastControlLoaded becomes
    /// -1.
    /// </summary>
    private void UpdateLoadControls()
    {
        if (nTime.Ms - lastControlLoaded < 1000 ||
            !MapProLoader.canControlsLoad() ||
            nHelp.isEmpty(controls)
        )
        {
            return;
        }
        for (int i = 0; i < controls.Count; i++)
        {
            if (controls[i].nowIsLoading())
            {
                return;
            }
        }
        var randomNotLoadedControl = GetRandomNotLoadedControl();
        if (randomNotLoadedControl == null)
        {
            lastControlLoaded = -1;
            return;
        }
        randomNotLoadedControl.LoadControl();
    }

    /// <summary>
    /// Runs from each array's Awake and from each ControlLinks Awake, so it is called several
    /// times. Each Init method returns early once controls is non-empty, so the first source that
    /// yields entries wins. In the editor outside a real game, prefabs come straight from project
    /// folders; otherwise the downloaded bundle lists are tried before ControlLinks.
    /// </summary>
    public static void InitControlItems()
    {
        if (Application.isEditor && !Nuligine.RealGame)
        {
            if (byType(Type.Car))
                byType(Type.Car).InitDirectFileLinks("Assets/Prefabs/Cars/");
            if (byType(Type.Human))
                byType(Type.Human).InitDirectFileLinks("Assets/Prefabs/Characters/");
        }
        else
        {
            if (byType(Type.Car))
            {
                byType(Type.Car).InitControlArr(DownloadAssetBundle.me ? DownloadAssetBundle.me.cars : null);
                byType(Type.Car).InitFromLinks(ControlLinks.car);
            }
            if (byType(Type.Human))
            {
                byType(Type.Human).InitControlArr(DownloadAssetBundle.me ? DownloadAssetBundle.me.players : null);
                byType(Type.Human).InitFromLinks(ControlLinks.human);
            }
        }
    }

    /// <summary>
    /// Directory.GetFiles without a search option lists only the top folder. Each .prefab there
    /// becomes an item that is already loaded through the asset-database helpers, so no download
    /// happens for it.
    /// </summary>
    void InitDirectFileLinks(string dir_path)
    {
        if (nHelp.NotEmpty(controls)) return;

        foreach (var path in System.IO.Directory.GetFiles(dir_path))
        {
            if (System.IO.Path.GetExtension(path) != ".prefab")
                continue;

            var item = new ControlItem
            {
                name = System.IO.Path.GetFileNameWithoutExtension(path),
                fileGUID = hAssetDatabase.AssetPathToGUID(path),
                parent = this
            };
            controls.Add(item);
            var ob = hAssetDatabase.LoadAssetByGUID<GameObject>(item.fileGUID);
            item.SetLoadedControl(ob.GetComponent<Control>());
        }
    }

    /// <summary>
    /// Links with no assigned file are skipped; the rest become items that count as loaded at once.
    /// </summary>
    void InitFromLinks(ControlLinks links)
    {
        if (nHelp.NotEmpty(controls) || links == null || links.links == null || links.links.Length == 0)
            return;

        controls = new List<ControlItem>();
        foreach (var l in links.links)
        {
            if (l.file)
            {
                var c = new ControlItem { name = l.name, fileGUID = l.GUID, parent = this };
                c.SetLoadedControl(l.file);
                controls.Add(c);
            }
        }
    }

    /// <summary>
    /// Takes over the given list itself rather than a copy, then points every entry's parent at
    /// this array.
    /// </summary>
    void InitControlArr(List<ControlItem> setArr)
    {
        if (nHelp.NotEmpty(controls) || setArr == null || nHelp.isEmpty(setArr))
            return;

        controls = setArr;
        for (int i = 0; i < controls.Count; i++)
        {
            controls[i].parent = this;
        }
    }

    private void OnDestroy()
    {
        instances[(int)type] = null;
    }

    /// <summary>
    /// Deactivates first and then moves the item only if it is in used_items; an untracked object
    /// is deactivated but joins no list.
    /// </summary>
    internal void ToFreeArr(GameObject go)
    {
        var trafficItem = go.GetComponent<TrafficItem>();
        trafficItem.enabled = false;
        go.SetActive(false);

        var index = used_items.IndexOf(trafficItem);
        if (index != -1)
        {
            nHelp.RemoveFast(used_items, index);
            free_items.Add(trafficItem);
        }
    }

    /// <summary>
    /// net_control is assigned before SetActive(true), so code that runs on activation already sees
    /// it; cars are also passed to FixIt(true) before they reappear. Callers that omit the argument
    /// clear any earlier net_control.
    /// </summary>
    private TrafficItem GetBackFromFree(int index, NetControl setNetControlBeforeEnable = null)
    {
        var t = free_items[index];
        nHelp.RemoveFast(free_items, t);
        used_items.Add(t);
        t.control.net_control = setNetControlBeforeEnable;
        if (type == Type.Car)
        {
            t.control.FixIt(true);
        }
        t.gameObject.SetActive(true);
        t.enabled = true;
        return t;
    }

    /// <summary>
    /// Tries a free instance whose object name equals name, then the first item with that name;
    /// returns null if neither matches.
    /// </summary>
    internal TrafficItem GetOrCreateByName(string name, NetControl setNetControlBeforeEnable = null)
    {
        for (int i = 0; i < free_items.Count; i++)
        {
            if (free_items[i].name == name)
            {
                return GetBackFromFree(i, setNetControlBeforeEnable);
            }
        }

        for (int i = 0; i < controls.Count; i++)
        {
            var c = controls[i];
            if (c.name != name)
                continue;

            return CreateFrom(c, setNetControlBeforeEnable);
        }
        return null;
    }

    /// <summary>
    /// Matches free instances through the control_arr_item each TrafficItem keeps, so the match
    /// does not depend on object names.
    /// </summary>
    internal TrafficItem GetOrCreateByGUID(string guid)
    {
        for (int i = 0; i < free_items.Count; i++)
        {
            if (free_items[i].control_arr_item.fileGUID == guid)
            {
                return GetBackFromFree(i, null);
            }
        }

        for (int i = 0; i < controls.Count; i++)
        {
            var c = controls[i];
            if (c.fileGUID != guid)
                continue;

            return CreateFrom(c, null);
        }
        return null;
    }

    /// <summary>
    /// The Any family, or no spawnHuman at all, passes Sex.Count to RandomView; Man and Woman pass
    /// Male and FeMale.
    /// </summary>
    internal TrafficItem GetRandomViewHuman(SpawnHuman spawnHuman = null)
    {
        var t = GetOrCreate();
        if (t)
        {
            var ps = t.control.GetComponent<PlayerSaveLoad>();
            if (ps)
                if (spawnHuman == null || spawnHuman.falamy == SpawnHuman.Famaly.Any)
                    ps.RandomView(PlayerSkins.Sex.Count);
                else if (spawnHuman.falamy == SpawnHuman.Famaly.Man)
                    ps.RandomView(PlayerSkins.Sex.Male);
                else if (spawnHuman.falamy == SpawnHuman.Famaly.Woman)
                    ps.RandomView(PlayerSkins.Sex.FeMale);
        }
        return t;
    }

    /// <summary>
    /// Humans always try the cache first; other kinds do so only inside the creation window or when
    /// getFromCachePref is set. Example: window 5000, last creation at 12000: at 15000 the gap is
    /// 3000, so the cache is tried; at 18000 it is not, and a new instance is built. If creation
    /// yields nothing, the cache is still tried as a last resort.
    /// </summary>
    internal TrafficItem GetOrCreate(Func<Control, bool> filter = null, bool getFromCachePref = false)
    {
        TrafficItem result = null;
        if (
            (type == Type.Human || nTime.GameThisFrame - lastTimeCreateNew < dontUseCacheForceCreateNewMinTime) ||
            getFromCachePref)
        {
            result = TakeFromFree(filter);
        }

        if (!result && controls.Count > 0)
        {
            var newTypeIndex = GetBestIndexToCreate(filter);
            if (newTypeIndex != -1)
                result = CreateFrom(controls[newTypeIndex]);
        }

        return result ?? TakeFromFree(filter);
    }

    /// <summary>
    /// Makes one pass over the free list, starting just after a random index and wrapping, and
    /// takes the first instance the filter accepts. Example: 4 free items and a start of 2 check 3,
    /// 0, 1, 2. An empty list gives null.
    /// </summary>
    internal TrafficItem TakeFromFree(Func<Control, bool> filter)
    {
        var checkedGood = -1;
        var tryMe = mRandom.Range(0, free_items.Count);
        for (int i = 0; i < free_items.Count; i++)
        {
            if (++tryMe >= free_items.Count) { tryMe = 0; }

            var t = free_items[tryMe];
            if (filter != null && !filter(t.control))
                continue;

            checkedGood = tryMe;
            break;
        }

        if (checkedGood != -1)
            return GetBackFromFree(checkedGood);

        return null;
    }

    /// <summary>
    /// Skips items whose prefab is not loaded. With no filter, a human array returns the first
    /// loaded item named "Male" found from a random start, or -1 if there is none. In every other
    /// case it picks the accepted item with the fewest instances, with ties going to the first one
    /// met; counts 2, 0, 1 give index 1.
    /// </summary>
    private int GetBestIndexToCreate(Func<Control, bool> filter = null)
    {
        var findIndex = -1;
        var findIndexMinCount = 0;
        var rnd = mRandom.Range(0, controls.Count);
        for (int i = 0; i < controls.Count; i++)
        {
            if (++rnd >= controls.Count) { rnd = 0; }

            var item = controls[rnd];
            if (!item.control) continue;
            if (filter == null && type == Type.Human)
            {
                if (item.name == "Male")
                {
                    return rnd;
                }
            }
            else
            {
                if (filter != null && !filter(item.control))
                    continue;

                if (findIndex == -1 || findIndexMinCount > item.instancesCount)
                {
                    findIndexMinCount = item.instancesCount;
                    findIndex = rnd;
                }
            }
        }
        return findIndex;
    }

    /// <summary>
    /// Objects of a type other than car or human log a warning and stay under this array's
    /// transform.
    /// </summary>
    TrafficItem InitControl(Control obj, ControlItem control_arr_item)
    {
        TrafficItem t = obj.gameObject.AddComponent<TrafficItem>();
        t.Init(type, obj, control_arr_item);
        used_items.Add(t);
        if (type == Type.Car)
        {
            obj.transform.SetParent(Created.me.Cars);
        }
        else if (type == Type.Human)
        {
            obj.transform.SetParent(Created.me.Humans);
        }
        else
        {
            Debug.LogWarning("Unknow type: " + type);
            obj.transform.SetParent(transform);
        }
        return t;
    }

    /// <summary>
    /// Finds the last item whose name equals c's name, then walks forward cyclically over at most
    /// Count-1 other entries. It looks for a PlayerControl prefab that is not flagged
    /// ignoreToBePlayer; with 4 items and a match at 2 it checks 3, 0, 1. An unknown name, or no
    /// such prefab, falls back to GetBestIndexToCreate.
    /// </summary>
    public ControlItem NextFromWalidFrom(Control c)
    {
        var index = -1;
        for (int i = 0; i < controls.Count; i++)
        {
            if (controls[i].name == c.name)
            {
                index = i;
            }
        }
        if (index != -1)
            for (int i = controls.Count - 1; i > 0; i--)
            {
                index = (index + 1 < controls.Count) ? index + 1 : 0;
                var control = controls[index].control;
                if (control && control is PlayerControl && !((PlayerControl)control).ignoreToBePlayer)
                    return controls[index];
            }

        if (controls.Count <= 0) return null;
        return controls[GetBestIndexToCreate()];
    }

    /// <summary>
    /// With onlyEmptyCars, only cars whose GetHandleInput returns null are removed.
    /// </summary>
    public static void RemoveCarsNear(Vector3 position, float radius, bool onlyEmptyCars = false)
    {
        var carType = byType(Type.Car);
        if (onlyEmptyCars)
        {
            RemoveTrafficNear(position, radius, carType, (input) => input == null);
        }
        else
        {
            RemoveTrafficNear(position, radius, carType);
        }
    }

    /// <summary>
    /// Police units are picked by their AI's isPolice flag; empty cars in the same radius are
    /// removed afterwards.
    /// </summary>
    public static void RemovePoliceTrafficNear(Vector3 position, float radius)
    {
        var carType = byType(Type.Car);
        var humanType = byType(Type.Human);

        RemoveTrafficNear(position, radius, carType, (input) => input && input.ai && input.ai.isPolice);
        RemoveTrafficNear(position, radius, humanType, (input) => input && input.ai && input.ai.isPolice);
        RemoveCarsNear(position, radius, true);
    }

    /// <summary>
    /// Removes used items within radius, except those marked holdNotBackToCach and any whose input
    /// is a user. A null filter removes every remaining item in range.
    /// </summary>
    public static void RemoveTrafficNear(Vector3 position, float radius, ControlArray type, Func<InputControl, bool> filter = null)
    {
        if (!type) return;

        for (int i = 0; i < type.used_items.Count; i++)
        {
            TrafficItem item = type.used_items[i];
            if ((item.control.body_pos - position).magnitude > radius) continue;

            if (item.holdNotBackToCach) continue;

            var input = item.control.GetHandleInput();
            //не трогать игрока и мультиплеерных игроков
            if (input && input.isUser()) continue;

            // MoveToCache may take the item out of used_items; comparing counts steps i back so
            // the entry that moved into slot i is not skipped.
            var count = type.used_items.Count;
            var trafficItem = item.GetComponent<TrafficItem>();
            if (filter != null)
            {
                if (filter(input))
                {
                    if (trafficItem)
                        trafficItem.MoveToCache();
                    else
                        item.gameObject.SetActive(false);

                    if (count != type.used_items.Count) i--;
                }
            }
            else
            {
                if (trafficItem)
                    trafficItem.MoveToCache();
                else
                    item.gameObject.SetActive(false);

                if (count != type.used_items.Count) i--;
            }
        }
    }

    /// <summary>
    /// First item whose prefab is loaded, or null.
    /// </summary>
    public ControlItem GetReadyControl()
    {
        for (int i = 0; i < controls.Count; i++)
        {
            var c = controls[i];
            if (c.control)
                return c;
        }
        return null;
    }

    public ControlItem GetByName(string byName)
    {
        for (int i = 0; i < controls.Count; i++)
        {
            var c = controls[i];
            if (c.name == byName)
                return c;
        }
        return null;
    }

    /// <summary>
    /// A free instance with the item's name is still preferred. A fresh instantiation bumps the
    /// item's count and widens the cache window by 1000. lastTimeCreateNew is updated even when the
    /// prefab is not loaded and null is returned.
    /// </summary>
    private TrafficItem CreateFrom(ControlItem c, NetControl setNetControlBeforeEnable = null)
    {
        for (int i = 0; i < free_items.Count; i++)
        {
            if (free_items[i].name == c.name)
            {
                return GetBackFromFree(i);
            }
        }

        lastTimeCreateNew = nTime.GameThisFrame;
        if (c.control)
        {
            c.instancesCount++;
            dontUseCacheForceCreateNewMinTime += 1000;
            // The clone's local transform is reset and its net control is set before InitControl
            // adds the TrafficItem.
            var g = Instantiate(c.control).GetComponent<Control>();
            g.transform.ResetLocal();
            g.net_control = setNetControlBeforeEnable;
            return InitControl(g, c);
        }

        return null;
    }

    public ControlItem GetRandomControl()
    {
        if (!nHelp.isEmpty(controls))
            return controls[UnityEngine.Random.Range(0, controls.Count)];
        return null;
    }

    /// <summary>
    /// Visits each item once from a random start, wrapping; returns the first one not loaded, or
    /// null when all are loaded or the list is empty.
    /// </summary>
    public ControlItem GetRandomNotLoadedControl()
    {
        int rnd = UnityEngine.Random.Range(0, controls.Count);
        for (int c = controls.Count; c > 0; c--)
        {
            if (rnd >= controls.Count) rnd = 0;

            if (!controls[rnd].isLoaded())
            {
                return controls[rnd];
            }
            rnd++;
        }
        return null;
    }

    public static void RemoveAllCache()
    {
        for (int i = 0; i < instances.Length; i++)
        {
            var ins = instances[i];
            if (ins) ins.RemoveAllCacheL();
        }
    }

    /// <summary>
    /// Destroys every parked instance and lowers each item's instancesCount, so the counts reflect
    /// only instances still in use; used instances are left alone.
    /// </summary>
    public void RemoveAllCacheL()
    {
        foreach (var it in free_items)
        {
            it.control_arr_item.instancesCount -= 1;
            Destroy(it.gameObject);
        }
        free_items.Clear();
        ResetCreateNewTime();
    }

    /// <summary>
    /// Sends back the car, police car and human arrays; Policeman is not included.
    /// </summary>
    internal static void AllBack2Cache()
    {
        if (byType(Type.Car))
            byType(Type.Car).Used2Cache();
        if (byType(Type.PoliceCar))
            byType(Type.PoliceCar).Used2Cache();
        if (byType(Type.Human))
            byType(Type.Human).Used2Cache();
    }

    /// <summary>
    /// Disabling a TrafficItem may remove it from used_items; when the count drops, i is stepped
    /// back so the next entry, now in slot i, is not skipped.
    /// </summary>
    void Used2Cache()
    {
        for (int i = 0; i < used_items.Count; i++)
        {
            var count = used_items.Count;
            used_items[i].enabled = false;
            if (count != used_items.Count)
                i--;
        }
    }
}
