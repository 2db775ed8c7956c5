/*
 * Shows one purchasable weapon row: SetGun fills it from the synced price and the weapon info,
 * UpdateCanSelect decides from the money left whether the row can be picked and blackens the row
 * when it cannot, and a click goes to the owning group's SetSelect only while the row is
 * selectable.
 */
using UnityEngine;
using UnityEngine.UI;

public class Net_CS_BuyWeaponeItem : MenuPress
{
    internal Net_CS_BuyWeapone.Group ourGroup;
    public GameObject       imgSelect;
    public int              price;
    public Text             priceTxt;
    public Text             txt;
    public Image            icon;
    public WeaponeInfo      info;

    bool                    isCanSelect;
    Color                   baseTxtColor;
    Color                   txtPriceColor;

    /// <summary>
    /// isCanSelect starts false, so clicks do nothing until UpPriceUI has run UpdateCanSelect at
    /// least once.
    /// </summary>
    internal override void MakeActive (bool isMouseKlick)
    {
        if (!isCanSelect)
            return;

        ourGroup.SetSelect (this);
    }

    void Awake ()
    {
        imgSelect.gameObject.SetActive (false);
        baseTxtColor = txt.color;
    }

    public void SetGun ( Net_CS.UseWeapones synkWeapone , WeaponeInfo setInfo, Net_CS_BuyWeapone.Group setGroup)
    {
        ourGroup = setGroup;
        info     = setInfo;
        price    = synkWeapone.price;

        priceTxt.text = hString.SeparateByStep (price.ToString(), 3, " ");
        // The price colour is captured here, from the prefab value, so it can be restored after
        // the row has been blackened.
        txtPriceColor = priceTxt.color;
        txt.text      = setInfo.name;
        icon.sprite   = info.icon;

        gameObject.SetActive (true);
    }


    internal void UpdateCanSelect(int curHaveMoney, Net_CS_BuyWeaponeItem groupSelectItem)
    {
        // A row without weapon info is always selectable, and its colours are left untouched.
        if ( info == null)
        {
            isCanSelect = true;
            return;
        }

        // The group's current selection stays selectable even when money drops below its price, so
        // it can still be clicked again to clear it.
        isCanSelect = price <= curHaveMoney || groupSelectItem == this;
        icon.color  = isCanSelect? Color.white : Color.black;

        txt.color   = isCanSelect? baseTxtColor: Color.black;
        txt.color   = isCanSelect? baseTxtColor: Color.black;
        priceTxt.color   = isCanSelect? txtPriceColor: Color.black;
    }
}
