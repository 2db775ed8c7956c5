/*
 * Lays out one button per car name in a grid cloned from a hidden template item, and tracks which
 * car is selected. SetCarList destroys the old buttons, builds new ones, then reassigns the
 * selection so the new buttons show the highlight and the change callback fires. Assigning
 * selectCar, which each item does when pressed, repeats the highlight pass over every button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CarUI_ScrollList : MonoBehaviour
{
    /// <summary>
    /// Template cloned for every entry; it is hidden itself, and its anchored position is the first
    /// slot of the grid.
    /// </summary>
    public CarUI_ScrollList_Item baseCarItem;
    List<CarUI_ScrollList_Item> carItems =new List<CarUI_ScrollList_Item>();
    internal List<string> carNames = new List<string>();
    public delegate void EventChangeSelectCar();
    public EventChangeSelectCar eventChangeSelectCar;

    string _selectCar;

    public int maxWCount;

    internal string selectCar
    {
        get { return _selectCar; }
        set 
        {
            _selectCar = value;
            foreach (var ui in carItems)
            {
                ui.SetNowSelectedCar(selectCar);
            }
            if (eventChangeSelectCar != null)
                eventChangeSelectCar();
            
        }
    }

    internal void SetCarList(List<string> setCarNames)
    {
        carNames = setCarNames;
        foreach (var i in carItems)
            Destroy(i.gameObject);
        carItems.Clear();
        baseCarItem.gameObject.SetActive(false);
        var baseAP = baseCarItem.rect.anchoredPosition;
        const float space = 15;
        var ap = baseAP;
        int howWSpace = 0;

        var maxWidth = GetComponent<RectTransform>().sizeDelta.x;
        var spaceWidth = space + baseCarItem.rect.sizeDelta.x;
        // When maxWCount is not positive, the column limit comes from the list width: a 1000-wide
        // list with 185-wide items gives spaceWidth 200 and (int)(5 - 0.4) = 4.
        var maxWSpaceCount = maxWCount > 0 ? maxWCount : (int)(maxWidth / spaceWidth - 0.4f);

        for (int j = 0; j < carNames.Count; j++)
        {
            CarUI_ScrollList_Item i = Instantiate(baseCarItem, baseCarItem.transform.parent);
            i.rect.anchoredPosition = ap;
            // A row holds maxWSpaceCount + 1 items: with 4, items 0 to 3 each step right by
            // spaceWidth and item 4 sits 800 right of the start, then the next row starts back at
            // the template x, lower by item height plus 15.
            if (howWSpace < maxWSpaceCount)
            {
                howWSpace++;
                ap.x += spaceWidth;
            }
            else
            {
                howWSpace = 0;
                ap.x = baseCarItem.rect.anchoredPosition.x;
                ap.y -= baseCarItem.rect.sizeDelta.y + space;
            }
            i.SetCarName(j, carNames[j]);
            i.gameObject.SetActive(true);
            carItems.Add(i);
        }
        // Reapplies the current selection to the new buttons and fires eventChangeSelectCar.
        selectCar = _selectCar;
    }

}
