/*
 * Shows one vinyl sprite as a tile in a picker. The preview is scaled to fit the tile without
 * changing its aspect ratio, and a price in coins or diamonds appears unless the sprite is owned
 * or free. Activating the tile adds the sprite to the garage's car paint as a new layer, or
 * applies it to the layer being edited. Awake caches the panel's original color, and
 * SetContentActive restores it when the tile is not selected.
 */
using Debug = UnityEngine.Debug;
using UnityEngine.Analytics;
using UnityEngine.Serialization;
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class CarPaintSprite : MenuButton
{
    public RawImage panel;
    public Image image;
    public RawImage rawImage;

    public Image img_diamond;
    public Image img_coin;
    public Text txt_cost;
    public GameObject costPanel;

    [NonSerialized] internal Color panelColor;
    [NonSerialized] internal Sprite sprite;
    [NonSerialized] internal CarPaintSprites.SpriteInfo spriteInfo;

    void Awake()
    {
        isStaickPos = true;
        panelColor = panel.color;
        image.color = Color.white;
    }

    internal void SetSprite(CarPaintSprites.SpriteInfo setSP)
    {
        spriteInfo = setSP;
        InitParent();
        sprite = spriteInfo.sprite;
        // The material is replaced by an instance before the isInvert flag is set on it, so the
        // flag changes only this tile's copy and not the material it was instantiated from.
        rawImage.material = Instantiate(rawImage.material);
        spriteInfo.SetInvert2Mat(rawImage.material);
        rawImage.GetComponent<LoadTextureFromResource>().SetTextureName(spriteInfo.fullPath);
        if (sprite)
        {
            image.sprite = sprite;
            image.material = Instantiate(image.material);
            spriteInfo.SetInvert2Mat(image.material);
        }

        // This uses Unity's implicit bool on the Sprite. With no sprite the Image is hidden, and
        // rawImage shows the texture named by fullPath.
        image.gameObject.SetActive(sprite);

        costPanel.SetActive(!setSP.isOwnOrZeroPrice());
        img_coin.gameObject.SetActive(setSP.useCoins);
        img_diamond.gameObject.SetActive(!setSP.useCoins);
        txt_cost.text = setSP.price + "";

        float ratio = spriteInfo.GetSizeAcpect();
        RectTransform rt = sprite ? image.GetComponent<RectTransform>() : rawImage.GetComponent<RectTransform>();
        Vector2 fullSize = rt.sizeDelta;
        // With no cost panel the whole tile's size is the fitting area instead of the preview
        // element's own size.
        if (!costPanel.activeSelf)
            fullSize = GetComponent<RectTransform>().sizeDelta;
        // Thin strips (ratio above 3) keep a 2-unit margin and other shapes 15. For example, a
        // 130x130 area minus 15 gives 115x115; ratio 2 exceeds 1, so the size becomes 115x57.5 and
        // the position becomes (7.5, -36.25).
        int outline = ratio > 3 ? 2 : 15;
        fullSize -= new Vector2(outline, outline);
        float fullRatio = fullSize.x / fullSize.y;
        if (ratio > fullRatio)
            rt.sizeDelta = new Vector2(fullSize.x, fullSize.x / ratio);
        else
            rt.sizeDelta = new Vector2(fullSize.y * ratio, fullSize.y);
        rt.anchoredPosition = new Vector2((outline + fullSize.x - rt.sizeDelta.x) * 0.5f, -((outline + fullSize.y - rt.sizeDelta.y) * 0.5f));
    }

    protected override bool isContainValue()
    {
        return false;
    }

    internal override void MakeActive(bool isMouseKlick)
    {
        CarGarageUI garage = GetComponentInParent<CarGarageUI>();
        if (garage.carPaint)
        {
            // A new layer is created through AddItem when nothing is being edited or paint is
            // shown in add mode. Either way, the following lines apply the sprite to
            // garage.editItem.
            if (garage.editItem == null || garage.paintShowAsAdd)
            {
                Funnels.SetTuningNowIn(Funnels.Steps.st5_Added_Vinil);
                garage.SetLastSetItem(garage.carPaint.AddItem(spriteInfo));
            }
            garage.editItem.SetSpriteInfo(spriteInfo);
            garage.SetEditItem(garage.editItem);
            // The non-short-circuit | evaluates both sides. The picker two levels up closes when
            // this tile was already focused or the activation came from a mouse click.
            if (focusManger.curActive == this | isMouseKlick)
                transform.parent.parent.gameObject.SetActive(false);
        }
        base.MakeActive(isMouseKlick);
    }
    internal override void SetContentActive(bool set)
    {
        // A selected tile turns green, and a deselected one gets back the color cached in Awake.
        // This runs only in play mode.
        if (Application.isPlaying)
            panel.color = isSelected ? new Color(0f, 0.6f, 0f, 1f) : panelColor;
        UpPanelColor(panel, null);
    }
}
