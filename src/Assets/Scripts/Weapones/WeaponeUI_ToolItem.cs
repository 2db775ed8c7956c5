/*
 * A weapon button on the HUD. Each frame it shows the first user's selected weapon: its icon, a
 * fill level for its ammo and its magazine and reserve counts. It darkens while pressed.
 * SetShopSprite turns the same button into a shop entry, and cached counts let UpWeponeIcon skip
 * work when nothing has changed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WeaponeUI_ToolItem : MonoBehaviour
{
    public RawImage butImg;
    public RectTransform intersecton;
    public TextMeshProUGUI count;
    public TextMeshProUGUI count2;

    internal bool canvasEnable;

    Material butMat;
    Color baseButColor;
    Color pressButColor;

    bool nowPressed;

    internal Weapone weapone;
    TouchBut touchBut;
    void Awake()
    {
        baseButColor = butImg.color;
        // Uses its own material copy so fill and press changes do not reach other buttons sharing
        // that material.
        butMat = butImg.material = Instantiate(butImg.material);

        // The pressed tint is 70% of the base color.
        pressButColor = baseButColor * 0.7f;
        touchBut = GetComponent<TouchBut>();
        if (touchBut)
            touchBut.SetPercent(0);
    }

    /// <summary>
    /// -1 means nothing is cached, so the next UpWeponeIcon call redraws.
    /// </summary>
    int lastMagazineCount = -1;
    int lastTotalBulletsCount = -1;


    void Update()
    {
        var ui = InputControl.GetFirstUser();
        var ctrl = ui ? ui.currentOrParent : null;
        if (!ctrl)
            return;
        UpWeponeIcon(ctrl.selectWeapone, ctrl);
    }

    /// <summary>
    /// Acts only when the pressed state changes.
    /// </summary>
    internal void UpRessed(bool Pressed)
    {
        if (nowPressed != Pressed)
        {
            nowPressed = Pressed;
            butImg.color = nowPressed ? pressButColor : baseButColor;
            TouchItem.UpColorStatic(butMat, nowPressed);
        }
    }

    internal void SetShopSprite(Texture setSprite)
    {
        weapone = null;
        canvasEnable = true;
        butImg.texture = setSprite;

        lastMagazineCount = -1;
        lastTotalBulletsCount = -1;
        count.text = "Shop";
        count2.text = string.Empty;

    }


    internal void UpWeponeIcon(Weapone setWeapone, Control control)
    {
        // Returns early only when the same non-null weapon still has the cached counts.
        if (setWeapone == weapone
            && weapone
            && lastTotalBulletsCount == weapone.totalBulletsCount
            && lastMagazineCount == weapone.bulletsInMagazin)
            return;

        weapone = setWeapone;
        // A null weapon clears canvasEnable and leaves the old texture and texts in place.
        canvasEnable = weapone;
        if (!canvasEnable)
            return;

        butImg.texture = weapone.infoFrom ? weapone.infoFrom.getIconImg : null;

        if (weapone.isShowOnUIAmountOfItems())
        {
            if (touchBut)
                touchBut.SetPercent(weapone.totalBulletsCount / (float)weapone.maxTotalBulletsCount());
            else
                if (butMat)
                butMat.SetFloat(TouchItem._Percent, weapone.totalBulletsCount / (float)weapone.maxTotalBulletsCount());

            lastMagazineCount = weapone.bulletsInMagazin;
            lastTotalBulletsCount = weapone.totalBulletsCount;
            if (weapone.isUseMagazine())
            {
                count.text = lastMagazineCount.ToString();
                // Shows the loaded rounds and the rest as reserve: 45 in total with 15 loaded
                // shows 15 and 30; with no reserve the second text is empty.
                var second = lastTotalBulletsCount - lastMagazineCount;
                count2.text = second > 0 ? second.ToString() : string.Empty;
            }
            else
            {
                count.text = lastTotalBulletsCount.ToString();
                count2.text = string.Empty;
            }
            canvasEnable = true;
        }
        else
        {
            if (touchBut)
                touchBut.SetPercent(0);
            else
                butMat.SetFloat(TouchItem._Percent, 0f);

            // With -1 cached, the early-out comparison fails for any non-negative count, so for
            // such weapons the icon is rebuilt every frame.
            lastMagazineCount = -1;
            lastTotalBulletsCount = -1;
            count.text = count2.text = string.Empty;
        }
    }

}
