/*
 * Phone screen for one car. On enable it looks up the car prefab by carName, shows its name,
 * picture and price, and hides the buy button and price once the car is owned. Buy opens a MenuBuy
 * window with this screen as its item and hides the phone. The window's buy callback buys the car
 * only if this item is active there. Either callback clears the window reference and shows the
 * phone again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class App_CarShop_Car : GamePhone_AppScreen
{
    public string carName;
    MenuBuy buy;
    public LoadTextureFromResource carImg;
    public Text carNameTxt;
    public PriceUI priceUI;
    public GameObject buyButton;
    ObscuredInt cost;
    bool useCoins;

    void OnEnable()
    {
        carNameTxt.text = CarData.GetCarNameByCarFileName(carName);
        ControlArray.ControlItem it = ControlArray.byType(ControlArray.Type. Car).GetByName(carName);
        // For an unknown name or a non-car control it stops after the name; cost, picture and
        // price keep their earlier values.
        CarControl i = it?.control as CarControl;
        if (!i)
            return;
        this.cost = i.view.Cost; // the prefab's view: useSafeCost is set in an instance's Awake
        this.useCoins = i.view.useCoins;
        carImg.SetTextureName(i.view.getSellTextureFullPath);

        // The second argument is isDiamonds, so a coin car passes false.
        priceUI.SetPrice(i.view.Cost, !i.view.useCoins);
        buyButton.gameObject.SetActive(!CarSell.isBuyIt(carName));
        priceUI.gameObject.SetActive(!CarSell.isBuyIt(carName));
    }
    public void Buy()
    {
        SetVisibleUI(true);
    }
    void SetVisibleUI(bool setVisible)
    {
        // Only one window at a time: Buy does nothing while a window is open.
        if (setVisible && !buy)
        {
            buy = MonoBehaviour.Instantiate(Nuligine.me.ui.menuBuy, GameUI.me.rectUI);
            buy.set_text = buy.window_txt.text = "Buy Car" ;
            buy.AddIfNotExits(
                this,
                this.cost,
                this.useCoins,
                "car",null);
            buy.eventBuy = () =>
            {
                bool itsMy = false;
                // The purchase happens only if this screen's item is present and active in the
                // window.
                foreach (var item in buy.items)
                {
                    if (item.obj as App_CarShop_Car == this)
                        if (item.isActive())
                            itsMy = true;
                }
                if (itsMy)
                {
                    CarSell.BuyCar(this.carName);
                    // Destroys the window and clears buy before the phone is shown again.
                    SetVisibleUI(false);


                    GamePhone.Show();
                }
                buy = null;
                return;
            };
            buy.eventClose = () =>
            {
                buy = null;
                GamePhone.Show();

            };
            buy.gameObject.SetActive(true);
            GamePhone.Hide();

        }
        // Closes a window that is still open.
        if (!setVisible && buy)
        {
            GameObject.Destroy(buy.gameObject);
            buy = null;
        }
    }
}
