/*
 * A car button in the scroll list shows its index, localized name, image and price, and marks
 * itself when its car is the selected one. On press it writes its car name to the enclosing
 * CarUI_ScrollList's selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarUI_ScrollList_Item : MenuButtonEvent
{
    internal string carName;
    public Localize carNameTxt;
    public Text idx;
    public LoadTextureFromResource carImg;
    public Image nowSelected;

    public PriceUI priceUI;


    /// <summary>
    /// Calls GetComponent on every access.
    /// </summary>
    internal RectTransform rect
    {
        get
        {
            return GetComponent<RectTransform>();
        }
    }

    internal void SetCarName(int setIdx, string setCarName)
    {
        idx.text = setIdx.ToString();
        carName = setCarName;
        carNameTxt.text = CarData.GetCarNameByCarFileName(carName);

        // When no CarControl is registered under this name, the image and price are left as they
        // were.
        var carCtrl = ControlArray.byType(ControlArray.Type.Car).GetByName(carName)?.control as CarControl;
        if (!carCtrl)
            return;
        carImg.SetTextureName(carCtrl.view.getSellTextureFullPath);

        if (priceUI)
        {
            priceUI.SetPrice((int)carCtrl.view.useSafeCost, !carCtrl.view.useCoins);
            // The price stays visible only while the car is not yet bought.
            priceUI.gameObject.SetActive(!CarSell.isBuyIt(carName));
        }
    }

    internal void SetNowSelectedCar(string nowSelectCar)
    {
        nowSelected.gameObject.SetActive(carName == nowSelectCar);
    }

    public void PressEvent()
    {
        GetComponentInParent<CarUI_ScrollList>().selectCar = carName;
    }
}
