/*
 * One skin's button in the player editor. SetSkinItem fills its icon, texture and price panel from
 * a PlayerSkins.Item. Activating it plays the dress effect and asks the parent EditPlayer_UI to
 * select that skin for its parent type. The panel turns green while selected and otherwise returns
 * to the color captured in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditPlayer_SkinIcon : MenuButton
{
    public PlayerSkin.Type  forType;

    public RawImage         panel;
    public Image            image;
    public Image            img_diamond;
    public Image            img_coin;
    public Text             txt_cost;
    public GameObject       costPanel;

    internal Color          panelColor;
    internal Sprite         sprite;
    internal PlayerSkins.Item    skinItem;
    LoadTextureFromResource loadedTexture;

    void Awake()
	{
        isStaickPos = true;
		// Captured before any selection tint, so SetContentActive can restore it.
		panelColor = panel.color;

		if(image)
			image.color = Color.white;
	}

    internal void SetSkinItem(PlayerSkins.Item setItem)
	{
		skinItem = setItem;

        InitParent();
        
        if (!loadedTexture)
            loadedTexture = GetComponentInChildren<LoadTextureFromResource>();
        if (loadedTexture)
            loadedTexture.SetTextureName(setItem.textureName);


        sprite = skinItem.iconSprite;
        if (image)
        {
            image.sprite = sprite;
            // The cloned material lets this icon's material change without touching the one shared
            // with other icons.
            image.material = Instantiate(image.material);
        }

        // The price panel is hidden for owned or free skins. Exactly one of the coin or diamond
        // icons is shown, chosen by isDeamons.
        costPanel.SetActive(skinItem.isOwnOrZeroPrice() == false);

        img_coin.gameObject.SetActive(skinItem.isDeamons == false);
        img_diamond.gameObject.SetActive(skinItem.isDeamons == true);
        txt_cost.text = skinItem.price.ToString();
	}

    protected override bool isContainValue()
    {
        return false;
    }

    internal override void MakeActive(bool isMouseKlick)
    {
        CachParticles.me.PlayAll(Vector3.zero, Quaternion.identity, PlayerGlobalData.me.player_sound.DressSound);
        GetComponentInParent<EditPlayer_UI>().SetSelectSkin(skinItem.parent.type, skinItem);
		base.MakeActive(isMouseKlick);
	}
	
	internal override void SetContentActive(bool set)
	{
		if(Application.isPlaying)
        	panel.color = (isSelected)?new Color(0, 0.6f, 0, 1) : panelColor;
		UpPanelColor(panel, null);
	}

	
	
	
	
}
