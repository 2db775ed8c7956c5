/*
 * Writes the price through hString.SeparateByStep with step 3 and a space, and shows exactly one
 * of the coin and diamond icons according to isDiamonds.
 */
using UnityEngine;
using UnityEngine.UI;

public class PriceUI : MonoBehaviour
{
    public GameObject imgCoins;
    public GameObject imgDiamond;
    public Text txtPrice;

    internal void SetPrice(int value, bool isDiamonds)
    {
        txtPrice.text = hString.SeparateByStep(value.ToString(), 3, " ", true);
        imgCoins.SetActive(!isDiamonds);
        imgDiamond.SetActive(isDiamonds);
    }
}
