/*
 * A phone app for ordering delivery of a car the player owns, or for watching a rewarded ad for a
 * car they don't own. UpGUI runs every frame and shows one of three things. These are the watch
 * button with a loading spinner, the three delivery speed buttons, or a status panel while a
 * delivery is in progress. Each speed costs money or diamonds. A paid delivery starts a delivery
 * UI timer, or spawns the car at once when a garage is selected. After any delivery, a one-minute
 * cooldown bar hides the speed buttons.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class App_DeliveryCar : GamePhone_App {

    public static App_DeliveryCar me;

    public CarUI_ScrollList carScrollList;

    public MenuButton delivery_slow;
    public MenuButton delivery_normal;
    public MenuButton delivery_fast;
    public Image watchLoading;
    public MenuButton watch;

    public RectTransform delivering;
    public RectTransform progress;
    internal Vector2 progressBarSize;

    public Text selectCarName;
    public LoadTextureFromResource selectCarImg;

    /// <summary>
    /// Cooldown after ordering a delivery, in milliseconds (60 s).
    /// </summary>
    static float deliveryCloseTime = 1000 * 60;
    [SerializeField] GameObject delivery_closed;
    [SerializeField] RectTransform delivery_closed_progress;

    internal string getSelectCarName { get { return carScrollList.selectCar; } }

    bool watchEnable;
    bool canGetBuyAds;

    void OnEnable() {
        me = this;
        UpListOwnCars();
        if (!string.IsNullOrEmpty(getSelectCarName)) UpGUI();
    }

    void OnDisable() {
        me = null;
    }

    void Awake() {
        watchEnable = true;
        progressBarSize = progress.sizeDelta;
        if (nHelp.NotEmpty(carScrollList.carNames))
            carScrollList.selectCar = carScrollList.carNames.First();
        // The scroll list calls SelectCarChanget whenever the chosen car changes.
        carScrollList.eventChangeSelectCar = SelectCarChanget;
    }

    /// <summary>
    /// Lists only the cars that CarSell reports as bought.
    /// </summary>
    void UpListOwnCars() {
        var all = ControlArray.byType(ControlArray.Type.Car);
        List<string> names = new List<string>();
        foreach (var c in all.controls) {
            if (CarSell.isBuyIt(c.name)) {
                names.Add(c.name);
            }
        }

        carScrollList.SetCarList(names);
    }

    void SelectCarChanget() {
        CarControl c = null;

        var all = ControlArray.byType(ControlArray.Type.Car);
        foreach (var ca in all.controls) {
            if (ca.name == getSelectCarName) {
                c = ca.control as CarControl;
                break;
            }
        }

        if (c) {
            // Ads are offered only when the car allows it and the platform supports rewarded ads.
            // If no car matches the name, the previous values stay.
            canGetBuyAds = c.view.canGetBuyAds && Platform.isSupportsRewardedAds();
            selectCarName.text = c.view.name;
            selectCarImg.SetTextureName(c.view.getSellTextureFullPath);
        }

        UpGUI();
    }

    float lastTimeDelivery;

    void Update() {
        UpGUI();

        if (watchLoading.gameObject.activeInHierarchy) {
            // Spins the loading icon at 0.6 degrees per ms, which is 600 degrees per second.
            watchLoading.rectTransform.localRotation = Quaternion.Euler(0, 0, nTime.Ms * 0.6f);
        }
    }

    internal void UpGUI() {
        bool haveIt = CarSell.isBuyIt(getSelectCarName);
        bool nowDelivering = nHelp.NotEmpty(DeliveryCarUI.deliverys);

        // The watch option is for cars not yet owned, and only when no delivery is under way.
        watchEnable = !haveIt && !nowDelivering;
        UpWatchEnable();

        UpCloseDelivery(nowDelivering);

        bool deliveryInput = haveIt && !nowDelivering && !delivery_closed.activeSelf;
        ShowDeliveryItems(deliveryInput);
        delivering.gameObject.SetActive(nowDelivering);
    }

    private void UpCloseDelivery(bool nowDelivering) {
        float delta = (nTime.Ms - lastTimeDelivery) / deliveryCloseTime;

        // lastTimeDelivery starts at 0, so no cooldown shows before the first order. Example: 30 s
        // after an order, delta is 0.5 and the bar fills half its parent's width.
        bool delCloseBut = !nowDelivering && lastTimeDelivery > 1 && delta < 1;
        delivery_closed.SetActive(delCloseBut);
        if (delCloseBut) {
            float maxS = delivery_closed_progress.transform.parent.GetComponent<RectTransform>().sizeDelta.x;
            delivery_closed_progress.sizeDelta = new Vector2(maxS * delta, delivery_closed_progress.sizeDelta.y);
        }
    }

    private void UpWatchEnable() {
        // Shows the spinner while an ad for this car is expected but not yet ready, and the watch
        // button once it is.
        bool advLoading = Ads.me && Ads.me.isWillThisRewarded(getSelectCarName, Ads.Rewarded.Type.Car) && !Ads.me.isRewardedReady;
        watchLoading.gameObject.SetActive(watchEnable && advLoading && canGetBuyAds);
        bool b = watchEnable && !advLoading && canGetBuyAds;
        watch.gameObject.SetActive(b);
    }

    private void ShowDeliveryItems(bool b) {
        delivery_slow.gameObject.SetActive(b);
        delivery_normal.gameObject.SetActive(b);
        delivery_fast.gameObject.SetActive(b);
    }

    /// <summary>
    /// Slow costs 800 money and takes 30 s. Normal costs 5 diamonds and takes 10 s. Fast costs 25
    /// diamonds and takes 1 s. Nothing happens if the payment fails.
    /// </summary>
    public void Delivery(MenuButton menu) {
        if (menu == watch) {
            Ads.me.ShowRewardedVideo(getSelectCarName, Ads.Rewarded.Type.Car);
        } else if (menu == delivery_slow) {
            if (Money.MinusIfHave(800, "DeliveryCar", true))
                DoDelivery(30);
        } else if (menu == delivery_normal) {
            if (Diamonds.MinusIfHave(5, "DeliveryNormal", true))
                DoDelivery(10);
        } else if (menu == delivery_fast) {
            if (Diamonds.MinusIfHave(25, "DeliveryFast", true))
                DoDelivery(1);
        }
    }

    void DoDelivery(float seconds) {
        lastTimeDelivery = nTime.Ms;
        // With a garage selected in the escape menu, the car is created immediately and no timer
        // runs.
        if (MenuEsc.me && MenuEsc.me.nowSelectCarForGarage) {
            CreateDeliveryCar(getSelectCarName, false);
        } else {
            var del = Instantiate(Nuligine.me.ui.deliveryUI, GameUI.me.rectUI);
            del.StartDelivery(seconds, getSelectCarName, this);
            UpGUI();
        }

        if (MenuEsc.me) MenuEsc.me.BackToGame();
    }

    /// <summary>
    /// A networked player sends the car's saved XML in a command. A local game spawns or reuses the
    /// car by name, places it, and loads its save. It always returns true.
    /// </summary>
    internal static bool CreateDeliveryCar(string file_name, bool isTestdDrive = false) {
        var input = InputControl.GetFirstUser();

        if (input.netInput) {
            input.netInput.Cmd_DeliveryCar(file_name, CarSaveLoad.GetXmlForCar(file_name), isTestdDrive);
        } else {
            GarageDoor enter_garage = MenuEsc.me ? MenuEsc.me.nowSelectCarForGarage : null;
            // A test drive ignores the garage, so the car spawns next to the player.
            if (isTestdDrive && MenuEsc.me) enter_garage = null;

            if (enter_garage) enter_garage.SetClosed(false);
            var car = ControlArray.byType(ControlArray.Type.Car).GetOrCreateByName(file_name, null);
            if (!isTestdDrive) car.control.inputOwner = InputControl.firstUser;
            DeliveryCarAlign(car.control as CarControl, input.currentOrParent, enter_garage);

            var svl = car.GetComponent<CarSaveLoad>();
            if (svl) svl.Load(null);
            if (enter_garage) {
                enter_garage.PutPlayerInCarIfPlayerInGarage(car.control);
            }
        }

        if (MenuEsc.me) MenuEsc.me.BackToGame();
        return true;
    }

    internal static void DeliveryCarAlign(CarControl car, Control player, GarageDoor garage) {
        if (car != null) {
            if (garage) {
                car.Align(garage.spawnCarPos.position, garage.spawnCarPos.rotation, 8, true);
            } else {
                var carRot = player.body_rot;
                // Places the car 1.5 units to the right and 1.5 forward of the player, using the
                // player's facing.
                var pos = player.body_pos + carRot * (new Vector3(1.5f, 0f, 1.5f));
                car.Align(pos, carRot, 8, true);
            }
        }
    }
}
