/*
 * Shows one weapon in the gun shop and keeps its state current. SetGun stores the WeaponeInfo, and
 * Update checks every frame whether the current player owns and has selected that weapon.
 * UpdateButtons then chooses between the purchase buttons, the watch-ad button and the select
 * button. Take deducts coins or diamonds and grants the weapon through the static Take, which
 * sends a network command when the player has a network control.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class GunShop_Item : MonoBehaviour
{
    public Text car_name;
    public Text cost;
    public Text gun_info;
    public Image car_img;
    public RawImage select_img;
    public Image selectIcon;
    Color notSelectColor;
    Color notOwnColor;
    private Color panelColor;
    private Color panelColorPress;

    public MenuButton we_as_button_top;
    public MenuButton we_as_button_full;

    public MenuButton take;

    public Image watchLoading;
    public MenuButton watch;



    public Image coin_img;
    public Image diamond_img;

    Weapone.Type type;
    bool watchEnable;
    WeaponeInfo info;

    bool isSelect;
    bool isOwn;



    public void PressWeAsButtonTop()
    {

    }
    public void PressWeAsButtonFull()
    {
        PlayerControl player = PlayerControl.curPlyaer;


        // Selects the weapon only if it is not already in hand; the menu closes either way.
        if (!isSelect)
        {
            if (player)
                player.SetSelectWeapone(type, true);
        }

        if (MenuEsc.me)
            MenuEsc.me.BackToGame();
    }
    Image panel;

    Color baseNameColor;

    private void Awake()
    {
        baseNameColor = car_name.color;
        notSelectColor = select_img.color;

        // Items not owned tint the select image a 0.7 grey that keeps the original alpha; the
        // pressed panel is 0.3 more opaque.
        float lighter = 0.7f;
        notOwnColor = new Color(lighter, lighter, lighter, notSelectColor.a);

        panel = GetComponent<Image>();

        panelColorPress = panelColor = panel.color;
        panelColorPress.a += 0.3f;
    }

    public void SetGun(WeaponeInfo setInfo)
    {
        info = setInfo;

        type = info.type;

        cost.text = info.cost.ToString();

        diamond_img.enabled = !info.isCoins;
        coin_img.enabled = info.isCoins;

        watchEnable = Platform.isSupportsRewardedAds();

        car_name.text = setInfo.name;
        car_img.sprite = info.icon;


        gameObject.SetActive(true);
        UpdateButtons();
    }

    void OnEnable()
    {
        // Refreshes only once a weapon type other than Unknow has been assigned.
        if (type != Weapone.Type.Unknow)
        {
            UpdateButtons();
        }
    }
    void Update()
    {
        if (watchLoading.gameObject.activeInHierarchy)
        {
            watchLoading.rectTransform.localRotation = Quaternion.Euler(0, 0, nTime.Ms * 0.6f);
        }

        PlayerControl player = PlayerControl.curPlyaer;
        if (player)
        {
            Weapone.Type typeForGun;

            // With no weapon selected, the player counts as holding Player_Hand.
            if (player.selectWeapone)
            {
                typeForGun = player.selectWeapone.type;
            }
            else
            {
                typeForGun = Weapone.Type.Player_Hand;
            }

            isSelect = (typeForGun == info.type);
            isOwn = false;
        }

        // Bare hands count as owned whenever a player exists; any other weapon is owned when the
        // player has an instance of it, and that instance's bullet count is then shown.
        if (info.type == Weapone.Type.Player_Hand && player)
        {
            isOwn = true;
            gun_info.gameObject.SetActive(false);
        }
        else
        {
            Weapone weapone = (player != null) ? player.GetWeapone(info.type) : null;
            if (weapone != null)
            {
                isOwn = true;
                gun_info.text = weapone.totalBulletsCount.ToString();
                gun_info.gameObject.SetActive(true);
            }
            else
            {
                gun_info.gameObject.SetActive(false);
            }
        }

        UpdateButtons();
        UpPress();

        // Weapons not owned appear as black silhouettes.
        car_name.color = isOwn ? baseNameColor : Color.black;
        car_img.color = isOwn ? Color.white : Color.black;
    }

    private void UpPress()
    {
        var buttonTop = we_as_button_top.gameObject;
        var buttonFull = we_as_button_full.gameObject;

        bool pressed = (buttonTop.activeSelf && we_as_button_top.isNowPressed)
            || (buttonFull.activeSelf && we_as_button_full.isNowPressed);

        panel.color = pressed ? panelColorPress : panelColor;
    }

    void UpdateButtons()
    {
        selectIcon.gameObject.SetActive(isSelect);

        select_img.color = isOwn ? notSelectColor : notOwnColor;

        PlayerControl player = PlayerControl.curPlyaer;

        // When hideButtons is true, the take and top buttons show and the full button hides. It
        // starts true for weapons not owned and is cleared when the race event uses its own weapon
        // system, the network settings ignore weapons, or there is no player.
        bool hideButtons = !isOwn;

        if (hideButtons && Net_BaseEvent.curUserInRaceInst && Net_BaseEvent.curUserInRaceInst.isNotUseBaseWeaponeSystem())
            hideButtons = false;

        if (UNet_Settings.me && UNet_Settings.me.isIgnoreWeapons)
            hideButtons = false;


        if (!player)
            hideButtons = false;
        

        take.gameObject.SetActive(hideButtons);

        we_as_button_top.gameObject.SetActive(hideButtons);
        we_as_button_full.gameObject.SetActive(!hideButtons);

        UpWatchEnable(hideButtons);
    }

    void UpWatchEnable (bool enableBuy)
    {
        // The spinner shows while a reward for this gun waits on a video that has not loaded. The
        // watch button needs the purchase options shown, ad support, no pending reward and no
        // ownership.
        bool willAds = Ads.me && Ads.me.isWillThisRewarded(type.ToString(), Ads.Rewarded.Type.Gun) && !Ads.me.isRewardedReady;
        watchLoading.gameObject.SetActive(willAds);

        watch.gameObject.SetActive(enableBuy && watchEnable && !willAds && !isOwn);
    }

    public void PressWatchAds()
    {
        Ads.me.ShowRewardedVideo(type.ToString(), Ads.Rewarded.Type.Gun);
    }

    public void Take()
    {
        if (PlayerControl.curPlyaer && info)
        {
            // isCoins picks the currency, so at most one of the two branches can grant the weapon,
            // and only when MinusIfHave returns true.
            if (!info.isCoins && Diamonds.MinusIfHave(info.cost, "Take Gun", true))
            {
                Take(type);
            }
            if (info.isCoins && Money.MinusIfHave(info.cost, "Take Gun", true))
            {
                Take(type);
            }

            Analytics.CustomEvent("Take Gun", new Dictionary<string, object>
                                      {
                { "gun", type.ToString()}
            });
        }

        if (MenuEsc.me)
            MenuEsc.me.BackToGame();
    }

    internal static void Take(Weapone.Type type)
    {
        PlayerControl player = PlayerControl.curPlyaer;
        if (!player)
            return;

        // A networked player requests the gun through its network control; offline, the gun is
        // given directly.
        if (player.net_control)
        {
            player.net_control.NetWeapones.Cmd_TakeGun(type, -1);
        }
        else
        {
            player.TakeGun(type, -1, true);
        }

    }


}
