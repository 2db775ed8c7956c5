/*
 * Checks out the player's edited outfit. The constructor records the skin selected in each slot.
 * ShowBuy then puts every worn skin that is neither owned nor free into a cloned purchase dialog.
 * If nothing needs buying, the outfit is saved at once and ShowBuy returns true. Otherwise it
 * returns false and the dialog's buy or reset callback finishes the edit: buying grants checked
 * skins and reverts unchecked ones before saving, while resetting reloads the stored outfit.
 */
using UnityEngine;

public class EditPlayer_Buy
{
	const int costOneItem           = 50;
	const int costPaintBody         = 300;
	
	EditPlayer_UI editPlayer;
	PlayerSaveLoad saveLoad;

	/// <summary>
	/// Indexed by (int)skin type, as BuyItem reads it. The constructor fills it, so
	/// saveLoad.curSkins must have at least 14 entries.
	/// </summary>
	public PlayerSkins.Item[] wasSelectBeforeEdit = new PlayerSkins.Item[14];

	internal EditPlayer_Buy(EditPlayer_UI setEidtPlayer)
	{
		editPlayer = setEidtPlayer;
		saveLoad = editPlayer.preview.player.GetComponent<PlayerSaveLoad>();

		for (int i=0;i<wasSelectBeforeEdit.Length;i++)
			wasSelectBeforeEdit[i] = saveLoad.curSkins[i].skin;

	}

	public bool ShowBuy()
	{
		MenuBuy menuBuy = Nuligine.me.ui.menuBuy;
		// Deactivating the shared template first makes the clone start inactive. It is shown only
		// once it holds items to buy, and the template stays inactive afterwards.
		menuBuy.gameObject.SetActive(false);
		MenuBuy buy = GameObject.Instantiate<MenuBuy>(menuBuy, GameUI.me.rectUI);
		buy.set_text = "Save Player";

		EditPlayer_ItemUI[] ourItems = editPlayer.GetComponentsInChildren<EditPlayer_ItemUI>();
        AddNotOwnSkins(buy, ourItems);

		if(nHelp.isEmpty(buy.items))
		{
			GameObject.Destroy(buy.gameObject);
			SaveAndReload();
			return true; // all owns!
		}

		buy.gameObject.SetActive(true);

		buy.eventBuy = () =>
		{
			// Each listed item is either granted or reverted, and ownership is written once after
			// the loop, before the outfit is saved.
			foreach(MenuBuy_Item item in buy.items)
				BuyItem(item);
			PlayerSkinsOwn.me.SaveOwn();
			SaveAndReload();

			buy.wasBeforeThisGropu = editPlayer.wasBeforeThisGropu;
			editPlayer.gameObject.SetActive(false);
		};

		buy.eventResertAndGo2MainMenu = () =>
		{
			buy.wasBeforeThisGropu = editPlayer.wasBeforeThisGropu;

			Reset();
			editPlayer.gameObject.SetActive(false);
		};

		return false;
	}

	void SaveAndReload()
	{
		// The outfit is serialized and loaded back before being saved. In single-player mode the
		// same XML string is applied to the first user's live player, so that player matches the
		// edited preview.
		string saveString = saveLoad.SaveXml().OuterXml;
		saveLoad.LoadXml(saveString, true);
		saveLoad.Save();
		if (InputControl.firstUser && NetManager.isSingleMode)
		{
			PlayerControl player = InputControl.firstUser.currentPlayer;
			PlayerSaveLoad plSaveLoad = player ? player.gameObject.GetComponent<PlayerSaveLoad>() : null;
			if (plSaveLoad)
				plSaveLoad.LoadXml(saveString, true);
		}	
	}
	
	internal void Reset()
	{
		if (saveLoad)
			saveLoad.Load(null, false);
	}

	void BuyItem(MenuBuy_Item it)
	{
		PlayerSkins.Item skinItem = it.obj as PlayerSkins.Item;
        if (skinItem == null)
            return;

		// A checked entry is added to owned skins for the current sex. An unchecked one puts its
		// slot back to the skin recorded when editing began.
		if(it.isActive())
		{
			PlayerSkinsOwn.me.AddSkin(skinItem, saveLoad.curSex);
			return;
		}

		PlayerSkins.Item was = wasSelectBeforeEdit[(int)skinItem.curType];
		saveLoad.SetSelectSkin(skinItem.curType, was);
	}

	void AddNotOwnSkins(MenuBuy buy, EditPlayer_ItemUI[] itemUIs)
	{
		for(int i=0;i<saveLoad.curSkins.Length;i++)
		{
			PlayerSaveLoad.CurSkin cur = saveLoad.curSkins[i];
			if(cur.skin == null)
				continue;

			if(cur.skin.isOwnOrZeroPrice())
				continue;

			buy.AddIfNotExits(cur.skin, cur.skin.price, !cur.skin.isDeamons, cur.skin.name, cur.skin.iconSprite).textureFromResource.SetTextureName(cur.skin.textureName);
		}
	}

	
}
