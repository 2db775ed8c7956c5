/*
 * Minimap quick-buy buttons for the first local user's current control. A health refill shows
 * while health is below 90, and a nitro refill shows only for a CarControl. Each purchase goes
 * through Diamonds.MinusIfHave with a cost of 2.
 */
using UnityEngine;


public class MiniMapShop : MonoBehaviour
{
    public RectTransform live;
    public RectTransform azot;

    
    public void Update()
    {
        InputControl input = InputControl.GetFirstUser();
        Control curControl = input ? input.currentOrParent : null;

        float y = 0;
        float x = 0;

        if (curControl && curControl.live < 90)
        {
            live.gameObject.SetActive(true);
            live.anchoredPosition = new Vector2(0, 0);

            // A visible health button pushes the nitro button 90 units to the right.
            x += 90;
        }
        else
            live.gameObject.SetActive(false);


        if (curControl is CarControl)
        {
            azot.gameObject.SetActive(true);
            azot.anchoredPosition = new Vector2(x, -y);

            y += 50;
        }
        else
            azot.gameObject.SetActive(false);
    }



    public void DoLive()
    {
        InputControl input = InputControl.GetFirstUser();
        Control curControl = input ? input.currentOrParent : null;

        // The target is checked before charging, so nothing is spent without a control to apply it
        // to.
        if (curControl && Diamonds.MinusIfHave(2, "Live_MiniMap"))
            curControl.SetLive(100);
    }

    public void DoAzot()
    {
        InputControl input = InputControl.GetFirstUser();
        Control curControl = input ? input.currentOrParent : null;
        CarControl carControl = curControl as CarControl;

        if (carControl && Diamonds.MinusIfHave(2, "Azot_MiniMap"))
            WeaponeAzot1.FillNitro(carControl);
    }
}
