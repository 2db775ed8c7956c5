/*
 * Builds a grid of shop cards from a template CarShop_Item child, one card for each car in
 * show_cars, and hides the template. Cards are placed left to right in five columns. When the
 * section becomes active, a rewarded video is cached.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarShop : MonoBehaviour
{
    public List<CarControl> show_cars = new List<CarControl>();

    CarShop_Item baseItem;
    private void Awake()
    {
        baseItem = GetComponentInChildren<CarShop_Item>();
        baseItem.gameObject.SetActive(false);
        float baseX = 12;
        float x = baseX;
        float y = -20;
        int num = 0;
        Vector2 sizes = GetComponent<RectTransform>().sizeDelta;
        foreach (CarControl car in show_cars)
        {
            num++;
            CarShop_Item item = Instantiate(baseItem, baseItem.transform.parent);
            item.SetCar(car);
            item.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
            // The column step is (width − 12) / 5. For a width of 612 the step is 120, so x runs
            // 12, 132, 252, 372, 492.
            x += (sizes.x - baseX) / 5;
            // The row changes only at the fifth card: the second row starts at y = −(height/2 +
            // 20).
            if (num == 5)
            {
                x = baseX;
                y = -(sizes.y / 2 + 20);
            }

        }
    }

    public void SetVisible(bool b)
    {
        gameObject.SetActive(b);
    }

    private void OnEnable()
    {
        Ads.me.CacheRewardedVideoIfNeed();
    }

}
