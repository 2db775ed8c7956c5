/*
 * Keeps one CurSkin per PlayerSkin.Type slot for a player, builds the renderers for each selected
 * item, and saves or loads the whole look as XML in PlayerPrefs, with one entry per sex. Load
 * first resets every slot to its default skin. It then lets each child SaveLoad component read the
 * root element, applies the names found under "skins", and finishes with UpVisibledItems. SetSkin
 * only records the item. Renderers are created, shown, hidden or destroyed later in UpVisible, so
 * every selection change has to be followed by UpVisibledItems, as SetSelectSkin and RandomView
 * do. The fresnel struct is shared by all slots and pushed to each slot's animated renderers.
 */
using System;
using System.Xml;
using UnityEngine;

public class PlayerSaveLoad : MonoBehaviour
{
    /// <summary>
    /// Stores 1 for female and 0 for male; a missing key reads as 0, which means Male.
    /// </summary>
    private const string isSelectFeMaleKey = "isSelectFeMale";
	public PlayerControl	player;
	public string			prefabName;
    public PlayerSkins.Sex curSex;
    public MeshRenderer previewInEditor;

	/// <summary>
	/// Has one entry per slot, indexed by (int)type; the elements stay null until Awake creates
	/// them, and GetCurSkinByType indexes this array directly.
	/// </summary>
	public CurSkin[] curSkins = new CurSkin[(int)PlayerSkin.Type.Count];
	/// <summary>
	/// The colour stays transparent black unless isOvveride is set (see SetFresnel).
	/// </summary>
	public struct Fresnel { public bool isOvveride; public Color color; public float pow; public float angle; }
	internal Fresnel fresnel;

	/// <summary>
	/// Tracks one slot. When skin differs from meshCreatedForSkin, the existing renderer belongs to
	/// an older selection, and UpVisible destroys it before building a new one.
	/// </summary>
	public class CurSkin : LoadMeshFromResource.IMeshLoaded
	{
		internal PlayerControl player;
		internal PlayerSkin.Type curType;
		private Anim2Shader anim_mr1, anim_mr2;
		private Renderer mr1, mr2;

		internal PlayerSkins.Item skin, meshCreatedForSkin;
		private LODGroup lodGroup;

		internal void SetVisibleMeshRender (bool setVisible)
        {
			if (mr1)
				mr1.enabled = setVisible;
			if (mr2)
				mr2.enabled = setVisible;
		}

		/// <summary>
		/// Returns early for the same item. The Shoes slot also sets the foot height to 0.03 plus
		/// footOffsetY/100 (footOffsetY 5 gives 0.08), or 0.03 when the slot is cleared.
		/// </summary>
		public void SetSkin (PlayerSkins.Item setSkin, PlayerSaveLoad saveLoad)
		{
			if (skin == setSkin)
				return;
			skin = setSkin;
			if (curType == PlayerSkin.Type.Shoes)
				player.physics.cur_foots_size_y = 0.03f + (skin != null ? skin.footOffsetY/100 : 0);
		}
		/// <summary>
		/// Does nothing unless the item names a lod0 resource. LOD0 is parented to the animator
		/// transform and LOD1 to LOD0. The new renderers then get the bone quality and the current
		/// fresnel, and the Body's LOD0 stops casting shadows.
		/// </summary>
		private void CreateViewMesh ()
		{
			if (skin != null && !string.IsNullOrEmpty(skin.lod0.resourceName))
			{
				meshCreatedForSkin = skin;
				anim_mr1 = anim_mr2 = null;
				mr1 = skin.lod0.CreateMeshRenderer(player, player.animator.transform, 0, ref anim_mr1, this);
				// Head items get only one LOD renderer.
				mr2 = mr1 && curType != PlayerSkin.Type.Head ? skin.lod1.CreateMeshRenderer(player, mr1.transform, 1, ref anim_mr2, this) : null;
				lodGroup = SkinnedMeshData.InitLodGroup(mr1, mr2, curType);
				UpdateCountBonesPerVertex();
				ApplyFresnel (ref player.saveLoad.fresnel);
				if (curType == PlayerSkin.Type.Body)
					mr1.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}
		}

		/// <summary>
		/// Is called back through the IMeshLoaded interface, because CreateMeshRenderer receives
		/// this object, so the LOD bounds are refreshed once the mesh arrives.
		/// </summary>
		public void Loaded(LoadMeshFromResource meshLoader)
		{
			lodGroup.RecalculateBounds();
		}

		/// <summary>
		/// LOD1 always skins with one bone. LOD0 depends on the player and the quality level: a
		/// user-controlled player gets Bone2 at level 0 and Bone4 otherwise. A player without
		/// parent_control gets Bone4 above level 2, Bone2 at level 2 and Bone1 below that. Every
		/// other player gets Bone1.
		/// </summary>
		internal void UpdateCountBonesPerVertex()
        {
			SkinnedMeshRenderer smr2 = mr2 as SkinnedMeshRenderer;
			if (smr2)
				smr2.quality = SkinQuality.Bone1;

			SkinnedMeshRenderer smr = mr1 as SkinnedMeshRenderer;
			if (!smr)
				return;

			SkinQuality quality = SkinQuality.Bone1;
			int setLevel = (int)SettingsQuality.type;
			if (player.isContainUser())
				quality = setLevel == 0 ? SkinQuality.Bone2 : SkinQuality.Bone4;
			else if (!player.parent_control)
            {
				if (setLevel > 2)
					quality = SkinQuality.Bone4;
                else if (setLevel > 1)
					quality = SkinQuality.Bone2;
			}
			smr.quality = quality;
		}

        /// <summary>
        /// Only TShort, Pants and Shoes write anything. Each writes its lod colour, mask texture
        /// and channel vector into the body's block under its own property names.
        /// </summary>
        internal void SetBlocksForBody(MaterialPropertyBlock block)
        {
			Color c = skin != null ? skin.lodColor : new Color(0f, 0f, 0f, 0f);
			if (curType == PlayerSkin.Type.TShort)
				block.SetColor("_Short", c);
			else if (curType == PlayerSkin.Type.Pants)
				block.SetColor("_Pants", c);

			// The channel vector is zeroed when the slot is empty or its renderer is deactivated,
			// for example when another slot's item overrides it.
			bool exists = skin != null && mr1 && mr1.gameObject.activeSelf;
			if (curType == PlayerSkin.Type.TShort)
			{
				if (skin?.maskTexture)
					block.SetTexture("_maskShort", skin?.maskTexture);
				block.SetVector("_selectChanelShort", exists ? skin.layer : Vector4.zero);
			}
			else if (curType == PlayerSkin.Type.Pants)
            {
				if (skin?.maskTexture)
					block.SetTexture("_maskPants", skin?.maskTexture);
				block.SetVector("_selectChanelPants", exists ? skin.layer : Vector4.zero);
			}
			else if (curType == PlayerSkin.Type.Shoes)
            {
				if (skin?.maskTexture)
					block.SetTexture("_maskShoes", skin?.maskTexture);
				block.SetVector("_selectChanelShoes", exists ? skin.layer : Vector4.zero);
			}
		}

		internal void Update(PlayerSaveLoad playerSaveLoad, float dist2cam)
		{
			if (curType != PlayerSkin.Type.Head || !mr1)
				return;
			bool isVisible = !mr1.isVisible ? player.head.isHeadVisible : false;
		}

		/// <summary>
		/// Applies to both LOD animators; a LOD that was never created is skipped.
		/// </summary>
		internal void ApplyFresnel(ref Fresnel fresnel)
		{
			ApplyFresnel(anim_mr1, ref fresnel);
			ApplyFresnel(anim_mr2, ref fresnel);
		}

		private void ApplyFresnel(Anim2Shader mr, ref Fresnel fresnel)
        {
			if (!mr)
				return;
			MaterialPropertyBlock block = mr.GetBlock();
			block.SetColor("_fresnelColor", fresnel.color);
			block.SetFloat("_fresnelPower", fresnel.pow);
			block.SetFloat("fresnelAngle", fresnel.angle);
			mr.meshRender.SetPropertyBlock(block);
		}

        /// <summary>
        /// Appends a skin element holding the slot type name and the selected item's name, or an
        /// empty name when nothing is selected.
        /// </summary>
        internal void SaveSelect(XmlElement xmlSkins)
        {
			XmlElement xml = nHelp.Add(xmlSkins, "skin");
			nHelp.SetString(xml, "type", curType.ToString());
			nHelp.SetString(xml, "select", skin != null ? skin.name : "");
		}

        /// <summary>
        /// An empty name selects the sex's default item. Otherwise the item is looked up by name in
        /// the sex's group, and the slot keeps its current item when that group does not exist.
        /// </summary>
        internal void LoadSelect(XmlElement xmlByType, PlayerSkins.Sex sex, PlayerSaveLoad saveLoad)
        {
			string select = nHelp.GetString(xmlByType, "select", "");
			if (string.IsNullOrEmpty(select))
				SetSkin(PlayerSkins.me.GetDefSkin(sex, curType), saveLoad);
			else {
				var group = PlayerSkins.me.GetGroup(curType, sex);
				if (group != null)
					SetSkin(group.TryFindByName(select), saveLoad);
			}
		}

        /// <summary>
        /// A changed selection destroys the old renderer first, so clearing a slot to null leaves
        /// it with no mesh. A set item is hidden when another slot's item replaces this type, and
        /// otherwise shown or built.
        /// </summary>
        internal void UpVisible(PlayerSaveLoad playerSaveLoad)
        {
			if (skin != meshCreatedForSkin && mr1)
            {
				Destroy(mr1.gameObject);
				mr1 = mr2 = null; anim_mr1 = anim_mr2 = null;
				meshCreatedForSkin = null;
			}

			if (skin != null)
            {
				if (playerSaveLoad.isOverrides(curType))
				{
					if (mr1)
						mr1.gameObject.SetActive(false);
				}
				else
				{
					if (mr1)
						mr1.gameObject.SetActive(true);
					else CreateViewMesh();
				}
			}
		}

        /// <summary>
        /// Is called on the Body slot: it writes the TShort, Pants and Shoes settings into the
        /// blocks of both body LODs.
        /// </summary>
        public void UpBodyBlocks(PlayerSaveLoad playerSaveLoad)
        {
			CurSkin tshort = playerSaveLoad.GetCurSkinByType(PlayerSkin.Type.TShort);
			CurSkin pants = playerSaveLoad.GetCurSkinByType(PlayerSkin.Type.Pants);
			CurSkin shoes = playerSaveLoad.GetCurSkinByType(PlayerSkin.Type.Shoes);
			if (anim_mr1)
			{
				tshort.SetBlocksForBody(anim_mr1.GetBlock());
				pants.SetBlocksForBody(anim_mr1.GetBlock());
				shoes.SetBlocksForBody(anim_mr1.GetBlock());
			}
			if (anim_mr2)
			{
				tshort.SetBlocksForBody(anim_mr2.GetBlock());
				pants.SetBlocksForBody(anim_mr2.GetBlock());
				shoes.SetBlocksForBody(anim_mr2.GetBlock());
			}
		}
	}

    /// <summary>
    /// Each sex keeps a separate saved look.
    /// </summary>
    static string xml_key (PlayerSkins.Sex sex)
    {
		if (sex == PlayerSkins.Sex.FeMale)
			return "PlayerXml_FeMale";
		return "PlayerXml";
	}

	internal static PlayerSkins.Sex GetLastSavedSelectSex()
    {
		return PlayerPrefs.GetInt(isSelectFeMaleKey) == 1 ? PlayerSkins.Sex.FeMale : PlayerSkins.Sex.Male;
	}

	internal static void SetLastSavedSelectSex(PlayerSkins.Sex sex)
    {
		PlayerPrefs.SetInt(isSelectFeMaleKey, sex == PlayerSkins.Sex.FeMale ? 1 : 0);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Slot i gets type (PlayerSkin.Type)i, which keeps curSkins[(int)type] valid for lookups.
	/// Fresnel starts switched off.
	/// </summary>
	void Awake()
	{
        for (int i = 0; i < curSkins.Length; i++)
            curSkins[i] = new CurSkin() { player = player, curType = (PlayerSkin.Type)i };

		UpdateCountBonesPerVertex(needUpdateChilds:false);
		SetFresnel(false, Color.black);
		previewInEditor.sharedMaterials = new Material[0];
	}

	float lastTimeChange;
	int isRed;
	void Update()
	{
		float dist2cam = player.distToCam;
		foreach (var skin in curSkins)
			skin.Update(this, dist2cam);

		// Every 1500 ms the counter steps through 0, 1, 2 and back to 0.
		if (nTime.Ms - lastTimeChange > 1500)
        {
			lastTimeChange = nTime.Ms;
			isRed++;
            if (isRed == 3)
            {
				isRed = 0;
            }

        }
	}

	void OnDisable()
	{
		SetFresnel(false, Color.black);
	}

	/// <summary>
	/// Writes the Name and SexType attributes (1 for female) on the root. Every child SaveLoad,
	/// inactive ones included, then writes into the root, and the skins element comes last. Load
	/// reads back in the same order.
	/// </summary>
	internal XmlDocument SaveXml()
    {
		XmlDocument document = new XmlDocument();
		XmlElement root = nHelp.Add(document, "root");
		nHelp.SetString(root, "Name", prefabName);
		nHelp.SetInt(root, "SexType", curSex == PlayerSkins.Sex.FeMale ? 1:0);

		SaveLoad[] saveLoads = player.GetComponentsInChildren<SaveLoad>(true);
		foreach (var saveLoad in saveLoads)
			saveLoad.SaveLoad(root, true);

        SaveSelectSkins(root);

        return document;
	}

    private void SaveSelectSkins(XmlElement xml)
    {
		XmlElement xmlSkins = nHelp.Add(xml, "skins");
		for (int i = 0; i < curSkins.Length; i++)
			curSkins[i].SaveSelect(xmlSkins);
    }

    private void LoadSelectSkins(XmlElement xml)
    {
		// Type names that do not parse become Count and are skipped.
		for (XmlElement xmlSkin = (XmlElement)nHelp.Get(xml, "skins").FirstChild; xmlSkin != null; xmlSkin = (XmlElement)xmlSkin.NextSibling)
		{
			PlayerSkin.Type type = hEnum.ToEnum<PlayerSkin.Type>(nHelp.GetString(xmlSkin, "type", ""), PlayerSkin.Type.Count);
			if (type != PlayerSkin.Type.Count)
            {
				var skin = GetCurSkinByType(type);
				if (skin != null)
					skin.LoadSelect(xmlSkin, curSex, this);
			}
		}

		// The selections are stored at this point, but renderers and body blocks only change here.
		UpVisibledItems();
    }

	/// <summary>
	/// Stores the XML under the current sex's key. On an online client it also passes the same text
	/// to the first user's current player's net_control.
	/// </summary>
	internal void Save()
	{
		string xmlText = SaveXml().OuterXml;
		PlayerPrefs.SetString(xml_key(curSex), xmlText);
		PlayerPrefs.Save();
		if (NetManager.isOnlineClient && InputControl.firstUser && InputControl.firstUser.currentPlayer)
			if (InputControl.firstUser.currentPlayer.net_control)
				InputControl.firstUser.currentPlayer.net_control.Cmd_XmlData(xmlText);
	}

	/// <summary>
	/// Without a document, the sex comes from the last saved selection and the XML from that sex's
	/// PlayerPrefs entry. With a document, the sex is Male unless canLoadSexTypeFromXml allows the
	/// SexType attribute to set it. Every slot is reset to its default first, so slots absent from
	/// the XML end up with default items.
	/// </summary>
	internal void Load(XmlDocument doc = null, bool canLoadSexTypeFromXml = false)
	{
		if (doc == null)
        {
            curSex = PlayerSaveLoad.GetLastSavedSelectSex();
            doc = TryToLoadXML(curSex);
		}
		else curSex = PlayerSkins.Sex.Male;

		// An empty document, from missing or unparsable data, has no FirstChild, so the element
		// comes from nHelp.Get instead.
		XmlElement xmlFirstChild = doc.FirstChild != null ? (XmlElement)doc.FirstChild : nHelp.Get(doc, "nope");

		// Any SexType value other than 1 maps to Male.
		if (canLoadSexTypeFromXml && xmlFirstChild.HasAttribute("SexType"))
			curSex = (PlayerSkins.Sex)(nHelp.GetInt(xmlFirstChild, "SexType", 0) == 1 ? 1 : 0);

		foreach (var skin in curSkins)
			skin.SetSkin(PlayerSkins.me.GetDefSkin(curSex, skin.curType), this);

		SaveLoad[] saveLoads = player.GetComponentsInChildren<SaveLoad>(true);
		foreach (var saveLoad in saveLoads)
			saveLoad.SaveLoad(xmlFirstChild, false);

        LoadSelectSkins (xmlFirstChild);
    }

    /// <summary>
    /// An empty string skips parsing. A parse error is logged and replaced by an empty document, so
    /// Load still runs and starts from the default skins.
    /// </summary>
    public void LoadXml(string xmlData, bool canLoadSexTypeFromXml = true)
    {
        XmlDocument doc = new XmlDocument();
        try
        {
            if (xmlData.Length > 0)
                doc.LoadXml(xmlData);
        }
        catch (Exception e)
        {
            doc = new XmlDocument();
            Debug.Log("Fail to Load xml " + e + " xmlData " + xmlData);
        }

        Load(doc, canLoadSexTypeFromXml);
    }

	/// <summary>
	/// Returns an empty string when nothing is saved for that sex.
	/// </summary>
	internal static string GetPlayerXml(PlayerSkins.Sex sex)
	{
		string xmlData = string.Empty;
        if (PlayerPrefs.HasKey(xml_key(sex)))
            xmlData = PlayerPrefs.GetString(xml_key(sex));

		return xmlData;
	}

	/// <summary>
	/// Returns the parsed saved document, or an empty one when data is missing or fails to parse,
	/// so Load always receives a document.
	/// </summary>
	private static XmlDocument TryToLoadXML(PlayerSkins.Sex sex)
	{
		try
		{
			XmlDocument doc = new XmlDocument();
			string xmlData = GetPlayerXml(sex);
			if (xmlData.Length > 0)
			{
				try
				{
					doc.LoadXml(xmlData);
					return doc;
				}
                catch
                {
					Debug.LogWarning("Fail to load saves from Xml ");
					return new XmlDocument();
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log("Fail to Load xml " + e);
		}
		return new XmlDocument();
	}

	/// <summary>
	/// Returns true when any other slot's selected item lists this type in replace. For example, a
	/// Hat item whose replace list contains Heir makes isOverrides(Heir) true, and UpVisible then
	/// deactivates the Heir renderer.
	/// </summary>
	public bool isOverrides (PlayerSkin.Type curType)
	{
		foreach (var cur in curSkins)
			if (cur.curType != curType)
		{
				var s = cur.skin;
					if (s != null && nHelp.isExists(s.replace, curType))
						return true;
		}

		return false;
	}

    /// <summary>
    /// Renderers are rebuilt first, so the Body slot's LOD animators exist before UpBodyBlocks
    /// writes the clothing settings into them.
    /// </summary>
    private void UpVisibledItems()
    {
		foreach (var cur in curSkins)
        {
			cur.UpVisible(this);
		}

		GetCurSkinByType(PlayerSkin.Type.Body).UpBodyBlocks(this);

		Update();
		player.CheckIdleTypeMaleOrFeMale(false);
		ApplyFresnel();
		player.armor.UpdateLevels();
		player.head.UpVisibleItems();
	}

	/// <summary>
	/// Has no range check, so passing Type.Count indexes past the end of the array.
	/// </summary>
	public CurSkin GetCurSkinByType(PlayerSkin.Type type)
	{
		return curSkins[(int)type];
	}

	public void SetSelectSkin(PlayerSkin.Type type, PlayerSkins.Item skin)
	{
		curSkins[(int)type].SetSkin(skin, this);
		UpVisibledItems();
	}
	
	internal void UpdateCountBonesPerVertex (bool needUpdateChilds = true)
	{
	}

	/// <summary>
	/// Turning the override off also resets the colour to transparent black. The new values reach
	/// every slot at once.
	/// </summary>
	internal void SetFresnel(bool isOvveride, Color colorFresnel, float pow = 1, float angle = 1)
	{
		fresnel.isOvveride = isOvveride;
		fresnel.color = isOvveride ? colorFresnel : new Color(0, 0, 0, 0);
		fresnel.pow = pow;
		fresnel.angle = angle;
		ApplyFresnel();
    }

    private void ApplyFresnel()
    {
		foreach (var curSkin in curSkins)
			curSkin.ApplyFresnel(ref fresnel);
	}

	/// <summary>
	/// Passing Count picks the sex by a 50/50 roll. Each slot then gets a popularity-weighted
	/// random item, or null when the sex has no group for that slot, which removes the slot's mesh
	/// in UpVisible.
	/// </summary>
	public void RandomView(PlayerSkins.Sex setSex = PlayerSkins.Sex.Count)
	{
		if (setSex == PlayerSkins.Sex.Count)
			curSex = mRandom.Range01() > 0.5f ? PlayerSkins.Sex.Male : PlayerSkins.Sex.FeMale;
		else curSex = setSex;
		foreach (var s in curSkins)
		{
			PlayerSkins.Item skin = PlayerSkins.me.GetGroup(s.curType, curSex)?.GetRandomSkinByPopularity();
			s.SetSkin(skin, this);
		}

		UpVisibledItems();
	}

    /// <summary>
    /// Loads the TextAsset at the HumanSkins prefix plus the name, copies its text, and unloads the
    /// asset.
    /// </summary>
    public static string LoadXmlSkinFromResources(string skinName)
    {
		var resource = Resources.Load<TextAsset>(PlayerSavedSkins.loadResources+skinName);
		string xml = resource.text;
		Resources.UnloadAsset(resource);
		return xml;
	}

	/// <summary>
	/// Does nothing outside play mode.
	/// </summary>
	public void LoadSkinFromResources(string skin)
	{
		if (!Application.isPlaying)
			return;
		LoadXml(LoadXmlSkinFromResources(skin));
	}
}
