/*
 * Controller for the shop menu. On each enable it schedules the next Update to open the diamonds
 * or coins tab, chosen by the static lastShowNeedDiamods flag, which is then cleared; on Steam it
 * also requests a restore of purchases. Each frame it shows the loading and processing overlays
 * while in-app purchasing is uninitialised or Steam transactions are pending. It also fills the
 * ads-disable label once a positive minute count is known. isNeedReplaceCurMenu keeps the shop
 * beneath menus in appendAfter and beneath the buy, garage and player-editor screens.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuShop : MenuSetTopGroup
{
    public static MenuShop me;
    public static bool lastShowNeedDiamods;
    public static bool showBack2GameButtonInstedOfBack;
    public MenuButton coinsBut;
    public MenuButton diamodsBut;
    public GameObject processingRoot;
    public GameObject restorePurchases;
    public GameObject loadingInApps;

    public List<MenuSetTopGroup> appendAfter = new List<MenuSetTopGroup>();

    bool needMakeCur;
    /// <summary>
    /// Returns false for menus in appendAfter and for the buy, garage and player-editor screens,
    /// and true for any other menu.
    /// </summary>
    internal override bool isNeedReplaceCurMenu(MenuSetTopGroup menu)
    {
        if (nHelp.isExists(this.appendAfter, menu))
            return false;
        if ((menu is MenuBuy) || (menu is CarGarageUI) || (menu is EditPlayer_UI))
            return false;

        return true;
    }
    internal override bool IsIgnoreBackAndShowReturn2Game()
    {
        return showBack2GameButtonInstedOfBack;
    }
    void Awake()
    {
        isDemoMod.SetActive(false);
    }

    void OnEnable()
    {
        // The tab choice is deferred to the next Update.
        needMakeCur = true;
        base.OnEnable();
        me = this;
        if (Platform.isSteam())
            SteamClient_FinilizeTxn.RestorePurchases(false);
    }
    void OnDisable()
    {
        me = null;
    }
    void Update()
    {
        if (needMakeCur)
        {
            needMakeCur = false;
            if (lastShowNeedDiamods)
                diamodsBut.MakeActive(true);
            else
                coinsBut.MakeActive(true);
            // Cleared so the next opening defaults to coins unless a caller sets the flag again.
            lastShowNeedDiamods = false;
        }

        // Retried every frame until the label is filled; after that it is not written again.
        if (!isDisableAds25MinSetted
            && SetTextDisableAds25Min(disableAds25Min))
            isDisableAds25MinSetted = true;
        bool isInApps_b = !InApp.IsInitialized();
        bool isProcessing_b = isInApps_b ||
            nHelp.NotEmpty(SteamClient_FinilizeTxn.workInProgress) ||
            SteamClient_StartTxn.current;
        loadingInApps.gameObject.SetActive(isInApps_b);
        processingRoot.SetActive(isProcessing_b);
        // isProcessing_b is always true when isInApps_b is, so this depends only on isInApps_b.
        // The restore object is then shown only while Steam finalisation work is pending.
        if (isInApps_b && isProcessing_b)
            restorePurchases.gameObject.SetActive(nHelp.NotEmpty(SteamClient_FinilizeTxn.workInProgress));
        if (Platform.isSteam())
            isDemoMod.SetActive(!isInApps_b && SteamApi.isDemo);
    }

    public void SetActive()
    {
        gameObject.SetActive(true);
    }
    internal static int disableAdsMinutes = -1;
    public Localize disableAds25Min;
    bool isDisableAds25MinSetted;
    public GameObject isDemoMod;
    internal static bool SetTextDisableAds25Min(Localize to)
    {
        // -1 means not read yet; a missing remote key leaves -1, so the lookup repeats on later
        // calls.
        if (disableAdsMinutes == -1)
            if (UnityEngine.RemoteSettings.HasKey("ads_VideoDisableMinutes"))
                disableAdsMinutes = UnityEngine.RemoteSettings.GetInt("ads_VideoDisableMinutes");
        // Zero, negative or unknown minutes, or ads already disabled, empty the label and return
        // false.
        if (disableAdsMinutes < 1 || Ads.adsWasDisabled)
        {
            if (!string.IsNullOrEmpty(to.text))
                to.text = "";
            return false;
        }
        // For example, 25 minutes gives "#[ads_disable] 25 #[ads_disable_minutes]".
        to.text = "#[ads_disable] " + disableAdsMinutes + " #[ads_disable_minutes]";
        return true;
    }
}
