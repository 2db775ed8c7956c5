/*
 * Controls the escape menu. One instance is kept in me_cached and reopened by OpenIt, while me
 * refers to it only while it is enabled. Enabling sets the game's pause flag (off while a car is
 * edited in the scene garage) and refreshes sound, cursor, the VR screen option, money labels and
 * the podium. Disabling reverses this, may start single mode, and spawns a CleanUp object that can
 * force garbage collection a few frames later. Other code requests a tab by setting a needShow
 * flag; the next Update activates the matching button and then clears every flag. The public
 * methods are button handlers for returning to the game, purchases, save removal and quitting.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MenuEsc : MonoBehaviour {
    /// <summary>
    /// Cached counts compared in UpMoneyCount. A label is rewritten only when the live count
    /// differs from its cached value.
    /// </summary>
    int money_cur = -9999999;
    int diamond_cur = -999999;

    /// <summary>
    /// Awake sets this to the new instance, but on the very first enable OnEnable overwrites it
    /// with the still-null me_cached. It stays null until Start assigns both fields; OnDisable
    /// clears it for this instance.
    /// </summary>
    internal static MenuEsc me;
    internal static MenuEsc me_cached;

    public Image panel;
    internal static bool lastMouse;
    public MenuTopPanel top;
    public MenuFocusManager focusManager;
    public MenuSettingText timeWeather;

    public RectTransform splitRoot;

    public Text money;
    public Text diamonds;

    public MenuButton phonoMode;
    public MenuButton restorePurchases;

    public MenuButton debugViewVR;
    public MenuSettingBool VrTV;
    public MenuButton exitButton;

    public MenuButton remove_ads;

    public MenuButton buttonCars;
    public MenuButton buttonGuns;
    public MenuButton shop;
    public MenuButton eventsButton;
    public MenuButton onlineButton;
    public MenuButton buttonMap;
    public MenuButton GarageUI_Esc;

    /// <summary>
    /// Set in Awake when Nuligine.RealGame is true and the remote setting allows it (default true).
    /// While it is set, BackToGame shows playWhere instead of closing. Where_PlaySingle and
    /// OnDisable clear it.
    /// </summary>
    internal static bool needSelectWhere;
    internal GarageDoor nowSelectCarForGarage;

    Canvas canvas;
    [SerializeField]
    public MenuButton ExitButton;

    internal bool needShowCarsOnStart;
    internal bool needShowGunsOnStart;
    internal bool needShowShop;
    bool needShowEvents;
    internal bool needShowOnline;
    internal bool needShowMap;
    bool wasStart = false;
    internal bool IgnoreBackButton;
    public MenuPodium podiumObj;
    bool isInitAdsPrice = false;

    internal static CarControl editCarInSceneGarage;

    public GameObject playWhere;
    AudioSource MenuSound;

    /// <summary>
    /// Clears the prompt flag so later BackToGame calls close normally, then steps the top panel
    /// back twice.
    /// </summary>
    public void Where_PlaySingle() {
        needSelectWhere = false;
        top.BackPressed();
        top.BackPressed();
    }

    void Awake() {
        me = this;

        if (NetManagerTools.isCommandLineArgHaveServerStr()) {
            Debug.Log("CreatedMenuEsc!");
        }

        // Replaces the serialized reference with a scene instance. It is hidden while a car is
        // being edited in the scene garage.
        podiumObj = Instantiate(podiumObj);
        podiumObj.gameObject.SetActive(!editCarInSceneGarage);

        canvas = GetComponentInChildren<Canvas>();
        // Stays hidden until the first Update turns it on.
        canvas.enabled = false;
        ExitButton.gameObject.SetActive(Platform.isNeedExitButton());
        needSelectWhere = Nuligine.RealGame && RemoteSettings.GetBool("ask_where_when_play", true);
    }


    /// <summary>
    /// Does nothing until Start has run. Start calls OnEnable at its end, so the first opening
    /// still runs this body with MenuSound and the other fields already assigned.
    /// </summary>
    void OnEnable() {
        me = me_cached;
        if (!wasStart) return;
        Nuligine.me.isPaused = !editCarInSceneGarage;
        Nuligine.me.ui.SkipEsc();
        SettingsValues.me.sound.UpListnerVolume();
        hCursor.CheckState();
        VrTV.SetBool(hVR.isVirtualScreen);
        ReSotore();
        UpMoneyCount(true);
        nTime.UpTimeScale();
        transform.SetAsLastSibling();
        FadeUI.me.MoveFade2Top();
        podiumObj.gameObject.SetActive(!editCarInSceneGarage);
        GarageDoorSphere.CheckCanPutCarInGarageG();
        MenuSound.Play();
        GamePhone.Hide();
    }

    void OnDestroy() {
        Debug.Log("--------- REMOED!");
    }

    void OnDisable() {
    
        // If no network mode is active when the menu closes, single mode starts and any pending
        // tab requests are dropped.
        if (!NetManager.isSingleMode && !NetManager.isServer && !NetManager.isOnlineClient) {
            NetManager.me.StartSingleMode();
            ResetAllShowAs();
        }

        if (me == this) me = null;
        MenuShop.showBack2GameButtonInstedOfBack = false;
        nowSelectCarForGarage = null;
        IgnoreBackButton = false;
        editCarInSceneGarage = null;
        podiumObj.gameObject.SetActive(false);
        Nuligine.me.ui.SkipEsc();
        Nuligine.me.isPaused = false;
        SettingsValues.me.sound.UpListnerVolume();
        hCursor.CheckState();

        // A separate new object, so its Update keeps running after this menu is disabled.
        new GameObject("Clen UP").AddComponent<CleanUp>();
        nTime.UpTimeScale();
        Settings.SettingsAreOk();
        Cam.me.ApplyToRealCam();
        hCamera.UpdateCamerasInfo();
        needSelectWhere = false;
        Ads.MenuEscClosed();
    }


    void Start() {
        transform.SetParent(GameUI.me.rectUI);
        wasStart = true;
        me = me_cached = this;
        // While Loading.me exists, the panel background is a dark opaque grey.
        panel.color = (Loading.me) ? new Color(0.2f, 0.2f, 0.2f, 1f) : panel.color;

        focusManager = GetComponent<MenuFocusManager>();
        focusManager.saveSettingsTo = SettingsValues.me;

        Text logo = GetComponentsInChildren<Text>(true).FirstOrDefault(t => t.name == "Logo");
        // The child Text named "Logo" shows the application's product name.
        if (logo) logo.text = Application.productName;

        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) phonoMode.gameObject.SetActive(false);

        InitTimeWheater();
        restorePurchases.gameObject.SetActive(Platform.isOS() || Platform.isSteam());
        debugViewVR.gameObject.SetActive(hVR.isVrMode);
        VrTV.gameObject.SetActive(hVR.isVrMode);
        hVR.ApplyNoZTestMat(transform);
        hVR.UpToVr(canvas, true);

        if(exitButton && Platform.isOS()) {
            exitButton.gameObject.SetActive(false);
        }

        wasStart = true;
        MenuSound = GetComponent<AudioSource>();
        // Runs the enable work now that MenuSound, focusManager and the other fields are set.
        OnEnable();
        NetUI_ServerItem.CheckDevelopConnectToServer();
    }


    void Update() {
        canvas.enabled = true;
        hVR.UpToVr(canvas, true);
        hVR.UpCursorPos(panel.rectTransform, transform.rotation);
        hVR.me.SetVirtualScreenEnable(VrTV.GetBool());
        // Each pending request activates its button, Cars switching to the garage button while a
        // scene-garage car is being edited. ResetAllShowAs then clears them all, so each request
        // acts on one frame only.
        if (needShowEvents)  eventsButton.MakeActive(false);
        if (needShowCarsOnStart) {
            if (editCarInSceneGarage) {
                GarageUI_Esc.MakeActive(true);
            } else {
                buttonCars.MakeActive(true);
            }
        }

        if (needShowGunsOnStart) buttonGuns.MakeActive(true);
        if (needShowShop) shop.MakeActive(true);
        if (needShowOnline) onlineButton.MakeActive(true);
        if (needShowMap) buttonMap.MakeActive(true);
        ResetAllShowAs();
        UpMoneyCount();
    }

    internal MenuEsc ResetAllShowAs() {
        needShowEvents = false;
        needShowCarsOnStart = false;
        needShowGunsOnStart = false;
        needShowOnline = false;
        needShowMap = false;
        needShowShop = false;
        return this;
    }

    internal void UpMoneyCount(bool init_set = false) {
        remove_ads.gameObject.SetActive(Ads.adsNotDisabled && Ads.canUseAds);
        // The remove-ads label is written once, on the first call after a price becomes available.
        if (!isInitAdsPrice && Ads.removeAdsPrice != null) {
            isInitAdsPrice = true;
            remove_ads.GetComponentInChildren<Localize>().text = "#[remove_ads]: " + Ads.removeAdsPrice;
        }
        // Labels are reformatted only when a count changes, not on every frame.
        if (money_cur != Money.GetCountForMenuEsc()) {
            money_cur = Money.GetCountForMenuEsc();
            money.text = hString.SeparateByStep(money_cur.ToString(), 3, " ", true);
        }
        if (diamond_cur != Diamonds.GetCountForMenuEsc()) {
            diamond_cur = Diamonds.GetCountForMenuEsc();
            diamonds.text = hString.SeparateByStep(diamond_cur.ToString(), 3, " ", true);
        }
    }

    /// <summary>
    /// If WeatherManager is missing, the time/weather setting is hidden. Otherwise its choices are
    /// the weather names and it selects the current one.
    /// </summary>
    void InitTimeWheater() {
        if (!WeatherManager.me) {
            Debug.LogError("MenuEsc WeatherManager.me now null");
            timeWeather.gameObject.SetActive(false);
            return;
        }
        timeWeather.gameObject.SetActive(true);
        timeWeather.values = WeatherManager.me.GetNames().ToArray();
        timeWeather.SetValue(WeatherManager.me.cur.name);
    }

    public void UpTimeWeather() {
        WeatherManager.me.MakeCurrentByName(timeWeather.GetValue());
    }

    internal void UpdateSelectPath() {
    }


    private void ReSotore() {
        if (NetManager.isOnlineClient) return;
        if (Application.isEditor) return;
        if (RemoteSettings.HasKey("Test")) {
            Debug.Log("RemoteSettings test " + RemoteSettings.GetInt("Test"));
        }

        if (RemoteSettings.HasKey("MenuEsc_WhenOpen_SelectEvents")) {
            RemoteSettings.GetBool("MenuEsc_WhenOpen_SelectEvents");
            return;
        }
    }
    /// <summary>
    /// While the where-to-play prompt is pending, only that prompt opens. Otherwise loading starts
    /// if a Loading object exists, or the menu is disabled; player input is re-enabled either way.
    /// </summary>
    public void BackToGame() {
        if (needSelectWhere) {
            playWhere.SetActive(true);
            return;
        }
        if (Loading.me) Loading.me.StartLoad();
        else gameObject.SetActive(false);
        Nuligine.me.GetComponent<CreateUserInput>().enabled = true;
    }

    public void PhotoMode() {
        FlyCamera.Create();
        gameObject.SetActive(false);
    }


    internal void BackPressed() {
        GetComponentInChildren<MenuTopPanel>().BackPressed();
    }

    public void Exit() {
        Application.Quit();
    }

    public void LoadGame() {
        BackToGame();
    }

    public void RemoveAds() {
        InApp.me.Buy(GameType.InAppName(InApp.Type.RemoveAds));
    }

    public void AddMoneyVideo() {
        Ads.me.VideoMoney();
    }

    public void Buy5000_dollasr_by_5_diamonds() {
        // Money is added only if MinusIfHave reports that the 5 diamonds were taken.
        if (Diamonds.MinusIfHave(5, "Buy 5000 money")) Money.Add(5000, "Buyes by Dimonds");
    }

    void WaitQuit() {
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) return;

        float start = nTime.Ms;
        do { } while (nTime.Ms - start < 1500);
        Application.Quit();
    }

    public void RemoveSettingSaves() {
        if (PlayerPrefs.HasKey("Settings")) PlayerPrefs.DeleteKey("Settings");
        PlayerPrefs.Save();
        Application.Quit();
    }

    public void RemoveAllSaveFiles() {
        // All PlayerPrefs are wiped and the app quits only after the player confirms.
        AskBoxUI.Show($"You will lose, all game data", (AskBoxUI a) => {
            if (a.isYes) {
                PlayerPrefs.DeleteAll();
                PlayerPrefs.Save();
                Application.Quit();
            }
        });
    }

    public void ShowResourcesInfo() {
        hResourcesInfo.isVisible = !hResourcesInfo.isVisible;
        BackToGame();
    }

    public void RestorePurchases() {
        if (InApp.me) InApp.me.RestorePurchases();
    }

    public void ExitGamePressed() {
        AskBoxUI.Show("Exit Game", (AskBoxUI box) => {
            if (box.isYes) Application.Quit();
        });
    }

    public void EditTouches() {
        // Creates the touch controls if missing, then enters their edit mode and closes the menu.
        if (!GameUI.me.touchs) GameUI.me.UpTouchsIfNeed(true);
        if (GameUI.me.touchs) GameUI.me.touchs.StartEdit();
        BackToGame();
    }

    /// <summary>
    /// Returns the enabled instance if there is one, otherwise reactivates the cached one. On the
    /// first call there is neither, so the menu prefab is cloned. Outside the editor the source
    /// object is deactivated first, so the clone starts inactive and wakes only on its SetActive
    /// call.
    /// </summary>
    public static MenuEsc OpenIt() {
        if (me) return me;
        if (!me_cached) {
            if (!Application.isEditor) Nuligine.me.ui.menuEsc.gameObject.SetActive(false);
            GameObject menuEsc = Instantiate(Nuligine.me.ui.menuEsc);
            menuEsc.SetActive(true);
            return menuEsc.GetComponent<MenuEsc>();
        }
        me_cached.gameObject.SetActive(true);
        return me_cached;
    }

    /// <summary>
    /// One-shot helper created on each menu close. After skip_count counts down, it destroys its
    /// own object and may force a collection and an unload of unused assets.
    /// </summary>
    private class CleanUp : MonoBehaviour {
        int show_count_no_run_gc;
        int skip_count = 3;
        /// <summary>
        /// Static, so the interval between collections is measured across all CleanUp objects.
        /// </summary>
        static float last_time_run; //common for all cleaners (used for many clenaers if exist)

        void Update() {
            // With skip_count starting at 3, the first three Updates decrement it to 0 and the
            // fourth drops it below zero and acts.
            if (--skip_count < 0) {
                if (Application.isEditor) DestroyImmediate(gameObject);
                else Destroy(gameObject);
                // The time rule uses 30 s under low memory and 120 s otherwise. For example, with
                // the last run at 100000 ms and normal memory, a collection happens only after
                // 220000 ms.
                if ((Settings.isLowMemory() && show_count_no_run_gc > 5) || nTime.Ms - last_time_run > (Settings.isLowMemory() ? 30 : 120)*1000) {
                    last_time_run = nTime.Ms;
                    System.GC.Collect();
                    Settings.UnloadAllUnused(false, false); //canRemoveMap - no cause reopen Esc.Menu - no need remove
                    show_count_no_run_gc = 0; //for next
                    return;
                } else show_count_no_run_gc++; //for next
            }
        }
    }
}
