/*
 * Menu screen for editing the player's look on a preview player. Awake finds the preview, either a
 * child of this screen or the podium's component, and opens on the Hat type. SetCurType rebuilds
 * the icon grid for the chosen types from the current sex's skin groups. SetSelectSkin forwards a
 * pick to the preview's PlayerSaveLoad. The sex buttons keep each sex's unsaved look as XML in
 * memory, so switching back restores it until the menu is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EditPlayer_UI : MenuSetTopGroup
{

    internal static EditPlayer_UI me;

    internal EditPlayer_Preview preview;
	private EditPlayer_Buy buyMenu;

	public GameObject root;
	public EditPlayer_SkinIcon[] baseSkinIcons;
	public EditPlayer_ItemUI[] groupButtons;
	public Localize curSkinType;
	public Text curSkinIndex;
	public RectTransform maleFemaleGroup;
	public GameObject maleBut, feMaleBut;
	private bool wasAwake;

	/// <summary>
	/// Looked up on every access, so the preview and its player must already exist.
	/// </summary>
	private PlayerSaveLoad saveLoad { get { return preview.player.GetComponent<PlayerSaveLoad>();}}
	public List<EditPlayer_SkinIcon> createdIcons = new List<EditPlayer_SkinIcon>();

    internal override void ChangeNowActive(bool setNowActive, bool isBackPressed)
    {
        base.ChangeNowActive(setNowActive, isBackPressed);
		root.gameObject.SetActive(setNowActive);
    }

    /// <summary>
    /// The template icons are hidden because SetCurType clones them. OnEnable rebuilds the grid
    /// only after wasAwake is set.
    /// </summary>
    void Awake()
	{
		foreach (var item in baseSkinIcons)
			item.gameObject.SetActive(false);
		groupButtons = GetComponentsInChildren<EditPlayer_ItemUI>(true);
		preview = GetComponentInChildren<EditPlayer_Preview>(true);
		if (!preview && MenuPodium.me)
		{
			preview = MenuPodium.me.GetComponent<EditPlayer_Preview>();
			UpCamRot();
			if (preview)
				preview.UpPos();
		}
		curTypes.Clear();
		curTypes.Add(PlayerSkin.Type.Hat);
		wasAwake = true;
		SetCurType(curTypes);
	}

    void OnEnable()
    {
		me = this;
		base.OnEnable();
		if (preview)
		{
			UpCamRot();
		}
		EditCar_Preview.CheckCanVisible();
		MenuPodium.CheckCanVisible();
		// A new buy helper is created on each enable, and backPressed delegates to it.
		buyMenu = new EditPlayer_Buy(this);
		if (wasAwake)
			SetCurType(curTypes);
	}

	void OnDisable()
	{
		me = null;
		EditPlayer_Preview.CheckCanVisible();
		EditCar_Preview.CheckCanVisible();
		MenuPodium.CheckCanVisible();
		// Dropping the in-memory looks makes the next opening start from the saved PlayerPrefs
		// data.
		maleXml = femaleXm = null;
	}

	/// <summary>
	/// Aims the menu camera 5 cm below the podium's human position and gives it a fixed body box.
	/// </summary>
	internal void UpCamRot()
	{
		if (!MenuPodium.me)
			return;
		var mycam = GetComponentInChildren<Menu_RotCamUI>();
		if (mycam && preview)
		{
			if (!preview.player) return;

			mycam.target_pos = MenuPodium.me.pos_human.position;
			mycam.target_pos.y -= 0.05f;
			mycam.body_aabb = GetCurAABB();
		}
	}

	/// <summary>
	/// Returns a zero-height box centred at (0,1,0) with min (-0.5,1,-0.5) and max (0.5,1,0.5), or
	/// an empty AABB when the preview has no player.
	/// </summary>
	private AABB GetCurAABB()
	{
		AABB aabb = new AABB();
		
		if (preview.player)
		{
			Vector3 c = Vector3.zero + new Vector3(0, 1f, 0); Vector3 s = new Vector3(0.5f, 0f, 0.5f);
			aabb.SetMinMax(c - s, c + s);
		}

		return aabb;
	}

	/// <summary>
	/// Rejects the link with the current GUID, links whose file is not a PlayerControl, and players
	/// whose shop price is 0.
	/// </summary>
	private bool isValid(ControlLinks.Link link, string curGUID)
	{
		if (curGUID == link.GUID)
			return false;
		PlayerControl pc = link.file as PlayerControl;
		if (!pc || pc.view.priceInShop == 0)
		{
			return false;
		}
		return true;
	}

	private void UpNikName()
	{
		top_panel.SetGropuTxt(this, true, false);
	}

	internal override bool backPressed()
	{
		return buyMenu.ShowBuy();
	}

	/// <summary>
	/// Destroys the previous icons, then lays out one block of icons per type. The label uses only
	/// the first type.
	/// </summary>
	internal void SetCurType(List<PlayerSkin.Type> setEditTypes)
	{
		curSkinType.text = "skin_type_"+setEditTypes.First();
		foreach (var but in groupButtons)
			but.SetNowSelectType(setEditTypes);

		foreach (var icon in createdIcons)
			Destroy(icon.gameObject);
		createdIcons.Clear();

		curTypes = setEditTypes;

		float y = 0;
		PlayerSkins.Sex curSex = saveLoad.curSex;

		foreach (var curType in curTypes)
		{
			// A template whose forType is Count serves as a catch-all for types without their own
			// template.
			var baseImg = baseSkinIcons.FirstOrDefault(t => t.forType == curType);
			if (!baseImg)
				baseImg =  baseSkinIcons.FirstOrDefault(t => t.forType == PlayerSkin.Type.Count);

			if (baseImg == null)
			{
				Debug.LogError("Not Found Image in shop by type: "+ curType+" may be added new SinType, and need set PlayerSkin.Type.Count to Img in Edit_Player menu esc prefab");
				continue;
			}

			var baseRect = baseImg.GetComponent<RectTransform>();

			float x = baseRect.anchoredPosition.x;
			// The template's y offset is accumulated, so each type's block starts below the
			// previous one.
			y -= baseRect.anchoredPosition.y;

			float spaceX = baseRect.parent.parent.GetComponent<RectTransform>().sizeDelta.x;
			var skin = PlayerSkins.me.GetGroup(curType, curSex);

			if (skin != null)
			{
				for (int i = 0; i < skin.skins.Count; i++)
				{
					EditPlayer_SkinIcon newObject = Instantiate(baseImg, baseImg.transform.parent);
					newObject.SetSkinItem(skin.skins[i]);
					RectTransform rt = newObject.GetComponent<RectTransform>();
					rt.anchoredPosition = new Vector2(x, y);
					x += rt.sizeDelta.x + 10;
					// Starts a new row when the next icon would reach spaceX, or after the last
					// icon. For example, with a template x of 10, a width of 100 and spaceX 350,
					// icons go to 10, 120 and 230; then x becomes 340, 440 is at least 350, and
					// the row wraps.
					if (x + rt.sizeDelta.x >= spaceX || i + 1 == skin.skins.Count)
					{
						x = baseRect.anchoredPosition.x;
						y -= rt.sizeDelta.y + 10;
					}
					createdIcons.Add(newObject);
					newObject.gameObject.SetActive(true);
				}
			}
		}

		// Shows the button for the other sex: the male button is visible when female was the last
		// saved sex.
		maleBut.SetActive(PlayerSaveLoad.GetLastSavedSelectSex() == PlayerSkins.Sex.FeMale);
		feMaleBut.SetActive(!maleBut.activeSelf);
	}

	/// <summary>
	/// Shows a 1-based position such as "3 / 7", or an empty text when there is no item or no
	/// parent group.
	/// </summary>
	public void SetSelectSkin(PlayerSkin.Type type, PlayerSkins.Item skin)
	{
		preview.player.GetComponent <PlayerSaveLoad>().SetSelectSkin(type, skin);
		PlayerSkins.Group group = skin != null ? skin.parent : null;
		if (skin != null && group != null)
			curSkinIndex.text = (group.skins.IndexOf(skin) + 1) + " / " + group.skins.Count;
		else curSkinIndex.text = "";
	}

	string maleXml, femaleXm;
	/// <summary>
	/// Acts only when the current sex is female. It stores the female look before switching to the
	/// stored male look.
	/// </summary>
	public void PressOn_Male()
	{
		if (saveLoad.curSex == PlayerSkins.Sex.FeMale)
		{
			femaleXm = saveLoad.SaveXml().OuterXml;
			ActualSetSex(PlayerSkins.Sex.Male, maleXml);
		}
	}

	public void PressOn_Female()
	{
		if (saveLoad.curSex == PlayerSkins.Sex.Male)
		{
			maleXml = saveLoad.SaveXml().OuterXml;
			ActualSetSex(PlayerSkins.Sex.FeMale, femaleXm);
		}
	}

	/// <summary>
	/// The sex is persisted first because Load(null) reads it back through GetLastSavedSelectSex.
	/// With nothing stored, the saved PlayerPrefs look for that sex loads; otherwise the stored XML
	/// does, with its own SexType. The grid is then rebuilt for the new sex's groups.
	/// </summary>
	internal void ActualSetSex(PlayerSkins.Sex setSex, string xmlPev)
	{
		PlayerSaveLoad.SetLastSavedSelectSex(setSex);
		if (string.IsNullOrEmpty(xmlPev))
			saveLoad.Load(null, false);
		else saveLoad.LoadXml(xmlPev);
		SetCurType(curTypes);
	}

	/// <summary>
	/// Toggles the MeshRenderer on the last child of the preview player's tr_view.
	/// </summary>
	public void EnableDisableTestPreview()
	{
		Transform hat = preview.player.tr_view.transform;
		MeshRenderer mr = hat.GetChild(hat.childCount - 1).GetComponent<MeshRenderer>();
		mr.enabled = !mr.enabled;
	}

	private List<PlayerSkin.Type> curTypes = new List<PlayerSkin.Type>();
}
