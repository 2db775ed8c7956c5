/*
 * Drives one car entry in the car shop. SetCar copies the price, currency and name from a
 * CarControl, and UpGUI then switches between the buy, watch-ad, delivery and garage buttons
 * depending on whether the car is owned or already being delivered. Update refreshes the ad
 * spinner and the delivery cooldown bar every frame. Button presses arrive through Delivery, which
 * either opens the purchase window or pays for and starts a delivery. The static CreateDeliveryCar
 * and DeliveryCarAlign spawn the car beside the player or at a garage, either locally or through a
 * network command.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;
using System;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class CarShop_Item : MonoBehaviour {

	/// <summary>
	/// Length of the cooldown after ordering a delivery, in the units of nTime.Ms; UpCloseDelivery
	/// divides elapsed time by it to get the 0..1 fill of the closed bar.
	/// </summary>
	static float deliveryCloseTime = 1000 * 60;

	public Text car_name;
	public Text cost;
	public Image car_img;
	public Image imgCoins;
	public Image imgDeamods;
	public MenuButton buy;
	public MenuButton delivery;
	public MenuButton delivery_slow;
	public MenuButton delivery_normal;
	public MenuButton delivery_fast;
	public MenuButton delivery_cancel;
	public MenuButton useInGarage;
	public Image watchLoading;
	public MenuButton watch;
	public RectTransform delivering;
	public RectTransform progress;
	[SerializeField]
	GameObject delivery_closed;
	[SerializeField]
	RectTransform delivery_closed_progress;

	ObscuredInt cost_value;
	bool useCoins;
	internal string file_name;
	internal Vector2 progressBarSize;
	bool watchEnable;
	bool canGetBuyAds;
	/// <summary>
	/// Holds nTime.Ms at the last timed delivery and stays 0 until one is ordered; UpCloseDelivery
	/// treats that as no cooldown.
	/// </summary>
	float lastTimeDelivery;

	void Awake()
	{
		watchEnable = true;
		progressBarSize = progress.sizeDelta;
	}

	public void SetCar(CarControl carControl)
	{
		if (!carControl)return;


		// The watch-ad option needs both the car's own flag and platform support for rewarded ads.
		canGetBuyAds = carControl.view.canGetBuyAds && Platform.isSupportsRewardedAds();

		file_name = carControl.name;
		cost_value = carControl.view.useSafeCost;
		useCoins = carControl.view.useCoins;

		imgCoins.enabled = useCoins;
		imgDeamods.enabled = !useCoins;

		cost.text = cost_value.ToString().SeparateByStep();

		if (car_name) {
			car_name.text =  carControl.view.name;
		}
		UpGUI ();
	}
	void OnEnable()
	{
		// file_name stays empty until SetCar runs, so an item enabled before it is filled is not
		// refreshed.
		if (!string.IsNullOrEmpty (file_name)) {
			UpGUI();
		}
	}
	void Update()
	{
		UpWatchEnable ();
		UpCloseDelivery();
		if (watchLoading.gameObject.activeInHierarchy) {
			watchLoading.rectTransform.localRotation = Quaternion.Euler (0, 0, nTime.Ms * 0.6f);
		}
	}
	void UpGUI()
	{
		bool isBuyed = CarSell.isBuyIt (file_name);
		bool isDelivering = DeliveryCarUI.isNowDeliveryg(file_name);

		buy.gameObject.SetActive(!isBuyed && !isDelivering);
		watchEnable = (!isBuyed && !isDelivering);
		UpWatchEnable();
		// ShowDeliveryItems also sets the delivery button, so it runs first and the next line
		// decides that button's final state.
		ShowDeliveryItems (false);
		bool activateDelivery = isBuyed && !isDelivering;
		delivery.gameObject.SetActive (activateDelivery && !MenuEsc.me.nowSelectCarForGarage && PlayerControl.curPlyaer && !MenuEsc.needSelectWhere);
		useInGarage.gameObject.SetActive (activateDelivery && MenuEsc.me.nowSelectCarForGarage);
		delivering.gameObject.SetActive (isDelivering);
		UpCloseDelivery ();
	}

	void UpCloseDelivery()
	{
		// Example: a delivery ordered at 10000 and now at 40000 gives deltaTime 30000 and a fill
		// of 0.5, so the button stays disabled and the closed bar is half its parent's width; from
		// 70000 on the fill reaches 1 and the button is enabled again.
		float deltaTime = nTime.Ms - lastTimeDelivery;
		float procBarWidht = deltaTime / deliveryCloseTime;
		delivery.nowButtonDissabe = lastTimeDelivery > 1.0f ? (procBarWidht < 1.0f) : false;
		delivery_closed.SetActive (delivery.nowButtonDissabe);

		if (delivery.nowButtonDissabe) {
			float srcWidht = delivery_closed_progress.transform.parent.GetComponent<RectTransform>().sizeDelta.x;

			delivery_closed_progress.sizeDelta = new Vector2 (srcWidht * procBarWidht, delivery_closed_progress.sizeDelta.y);
		}
	}
	void UpWatchEnable()
	{
		// willAds is true when a reward for this car is waiting on a video that has not loaded
		// yet; the spinner then shows instead of the watch button.
		bool willAds = Ads.me && Ads.me.isWillThisRewarded(file_name, Ads.Rewarded.Type.Car) && !Ads.me.isRewardedReady;
		watchLoading.gameObject.SetActive(watchEnable && willAds && canGetBuyAds);

		bool watchButtonEnable = watchEnable && !willAds && canGetBuyAds;

		// No ad button while a car is being chosen for a garage, while there is no current player,
		// or while a place must be selected.
		if (MenuEsc.me.nowSelectCarForGarage || !PlayerControl.curPlyaer || MenuEsc.needSelectWhere)
			watchButtonEnable = false;

		if (!Application.isEditor && !Ads.canUseAds) {
			watchButtonEnable = false;
		}

		watch.gameObject.SetActive (watchButtonEnable);
	}
	void ShowDeliveryItems(bool b)
	{
		delivery.gameObject.SetActive (!b && !MenuEsc.me.nowSelectCarForGarage);
		delivery_slow.gameObject.SetActive (b);
		delivery_normal.gameObject.SetActive (b);
		delivery_fast.gameObject.SetActive (b);
		delivery_cancel.gameObject.SetActive (b);
	}
	/// <summary>
	/// Handles every button on the item; the first checks are independent, while the paid options
	/// and useInGarage form one else-if chain. Each paid option starts the delivery only when
	/// MinusIfHave returns true: 800 money for 30, 5 diamonds for 10, 25 diamonds for 1, and the
	/// garage option for 0.
	/// </summary>
	public void Delivery(MenuButton menu)
	{
		if (menu == delivery) {
			ShowDeliveryItems(true);
		}
		if (menu == delivery_cancel) {
			ShowDeliveryItems(false);
		}
		if (menu == watch) {
			Ads.me.ShowRewardedVideo(file_name, Ads.Rewarded.Type.Car);
		}

		if (menu == buy) {
			BuyIt();
		}
		if (menu == delivery_slow) {
			if (Money.MinusIfHave (800, "DeliveryCar", true)) {
				DoDelivery (30);
			}
		} else
		if (menu == delivery_normal) {
			if (Diamonds.MinusIfHave (5, "DeliveryNormal", true)) {
				DoDelivery (10);
			}
		} else
		if (menu == delivery_fast) {
			if (Diamonds.MinusIfHave (25, "DeliveryFast", true)) {
				DoDelivery (1);
			}
		} else
		if (menu == useInGarage) {
			DoDelivery (0);
		}
	}
	void BuyIt()
	{
		MenuBuy b = Instantiate (Nuligine.me.ui.menuBuy, GameUI.me.rectUI);

		b.set_text = b.window_txt.text = "Buy Car";
		b.AddIfNotExits (this, cost_value, useCoins, EditCar_Preview.me.car.view.name, null).textureFromResource.SetTextureName (EditCar_Preview.me.car.view.getSellTextureFullPath);

		// Runs after the purchase window confirms. The car is recorded as bought only if this item
		// is among its entries and still active; it is then saved, reported to analytics under the
		// currency used, and the buttons are refreshed.
		b.eventBuy = delegate {
			bool thisWasBuy=false;
			foreach(var item in b.items)
			{
				if(item.obj == this && item.isActive())thisWasBuy = true;
			}
			if(thisWasBuy)
			{
				Debug.Log ("BuyCar");
				CarSell.alreadyBuy.Add (file_name);
				CarSell.Save ();

				EditCar_Preview.me.SaveCurCarIfOwn();

				Analytics.CustomEvent("BuyCar", new Dictionary<string, object>
				                      {
					{ "car", file_name },
					{useCoins ? "coins" : "diamonds", cost_value }
				});
				Funnels.SetTuningNowIn(Funnels.Steps.st3_buy_Car);
				UpGUI ();
			}
		}; 
		b.gameObject.SetActive (true);
	}
	void DoDelivery(float seconds)
	{
		// While a garage is being chosen, the car appears at once; otherwise a timed delivery UI
		// is created and lastTimeDelivery starts the cooldown.
		if (MenuEsc.me.nowSelectCarForGarage) {
			CreateDeliveryCar(file_name, false);
		} else {
			lastTimeDelivery = nTime.Ms;
			Instantiate (Nuligine.me.ui.deliveryUI, GameUI.me.rectUI).StartDelivery (seconds, file_name);
			UpGUI ();
		}

		if (MenuEsc.me)
			MenuEsc.me.BackToGame();

	}
	/// <summary>
	/// Online, the car's saved XML is sent in a network command. Offline, the car object is fetched
	/// or created by name and owned by the first user unless this is a test drive; it is then
	/// placed, loaded from its save and passed to the garage door when one is set. Both paths
	/// return true.
	/// </summary>
	internal static bool CreateDeliveryCar(string file_name, bool isTestdDrive = false)
	{
		MenuEsc.needSelectWhere = false;

		InputControl inputControl = InputControl.GetFirstUser();
		if (inputControl.netInput) 
		{
			inputControl.netInput.Cmd_DeliveryCar(file_name, CarSaveLoad.GetXmlForCar(file_name), isTestdDrive);
		} else
		{
			GarageDoor gDoor = MenuEsc.me ? MenuEsc.me.nowSelectCarForGarage : null;

			// A test drive ignores the selected garage and spawns beside the player.
			if (isTestdDrive && MenuEsc.me) {
				gDoor = null;
			}

			if (gDoor) {
				gDoor.SetClosed(false);
			}

			TrafficItem curDeliveryCar = ControlArray.byType(ControlArray.Type.Car).GetOrCreateByName(file_name);
			if (!isTestdDrive) {
				curDeliveryCar.control.inputOwner = InputControl.firstUser;
			}

			DeliveryCarAlign(curDeliveryCar.control as CarControl, inputControl.currentOrParent, gDoor);
			CarSaveLoad loader = curDeliveryCar.GetComponent<CarSaveLoad>();
			if (loader) {
				loader.Load();
			}

			if (gDoor) {
				gDoor.PutPlayerInCarIfPlayerInGarage(curDeliveryCar.control);
			}
		}

		if (MenuEsc.me)
			MenuEsc.me.BackToGame();

		return true;
	}
	internal static void DeliveryCarAlign(CarControl car, Control player, GarageDoor garage)
	{
		if (car != null) {
			Vector3 pos;
			Quaternion rot;

			if (garage) {
				pos = garage.spawnCarPos.position;
				rot = garage.spawnCarPos.rotation;
			} else {
				rot = player.body_rot;
				// The offset turns with the player, so a player at the origin facing +Z gets the
				// car at (1.5, 0, 1.5), to the front-right.
				pos = player.body_pos + rot * new Vector3(1.5f, 0, 1.5f);
			}

			car.Align (pos, rot, 8, true);
		}
	}
}
