/*
 * Holds the male and female skin catalogues as a scene singleton. Each SexType owns Groups keyed
 * by PlayerSkin.Type, and each Group owns Items. OnEnable publishes the instance through me and
 * rebuilds the child-to-parent links, which Item.curType and isOwnOrZeroPrice walk upward.
 * GetGroup and GetDefSkin find entries by type and sex, and a Group can pick one of its skins
 * weighted by popularity. An Item can be built from a PlayerSkin prefab, copying its price, LOD
 * meshes, mask and popularity.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class PlayerSkins : MonoBehaviour
{
    internal static PlayerSkins me;
    public SexType male;
    public SexType feMale;

    /// <summary>
    /// The parent fields are internal, so Unity does not serialize them; they are rebuilt here on
    /// every enable, in edit mode too, before anything reads parent.
    /// </summary>
    void OnEnable()
    {
        me = this;
        // Sex.Count is the loop bound, so this visits Male and FeMale.
        for (int i = 0; i < (int)Sex.Count; i++)
        {
            var sexType = GetSexType((Sex)i);
            foreach (var group in sexType.groups)
            {
                group.parent = sexType;
                foreach (var skin in group.skins)
                {
                    skin.parent = group;
                }
            }
        }
    }

    [System.Serializable]
    public class SexType
    {
        public PlayerSkins.Sex sexType;
        public List<Group> groups = new List<Group>();
    }


    [System.Serializable]
    public class Group
    {
        [HideInInspector]
        public string name;
        internal SexType parent;

        public PlayerSkin.Type type;
        public List<Item> skins = new List<Item>();
        /// <summary>
        /// -1 means no default skin; GetDefSkin also rejects an index at or past skins.Count.
        /// </summary>
        public int defSkinIdx = -1;
        public Item selectSkin;
        /// <summary>
        /// Upper bound of the popularity draw; GetRandomSkinByPopularity expects it to match the
        /// sum of the skins' popularity values.
        /// </summary>
        public float totalPopularity = 0;
        internal Item TryFindByName(string itemName)
        {
            foreach (var skin in skins)
            {
                if (skin.name == itemName) return skin;
            }
            return null;
        }
        /// <summary>
        /// Walks the skins while accumulating popularity and returns the first skin whose range
        /// from count to count + popularity holds the drawn value. Example: popularities 2 and 3
        /// with total 5 and a draw of 3.4; the first range 0..2 misses, count becomes 2, and the
        /// second range 2..5 hits. A draw beyond the summed popularity reaches the error log and
        /// falls back to nHelp.GetRandom.
        /// </summary>
        internal Item GetRandomSkinByPopularity()
        {
            if (nHelp.isEmpty(skins)) return null;

            var usePopularity = mRandom.Range(0f, totalPopularity);
            var count = 0f;
            foreach(var el in skins)
            {
                if(usePopularity >= count && usePopularity <= count + el.popularity)
                {
                    return el;
                }
                count += el.popularity;
            }

            Debug.LogError("GetRandomSkinByPopularity, fail to return skin, usePopularity: " + usePopularity + " totalPopularity: " + totalPopularity + " group: "+type + " sexType: "+parent.sexType);
            return nHelp.GetRandom(skins);
        }
    }


    [System.Serializable]
    public class Item
    {
        /// <summary>
        /// Reads through parent, so it needs the link set by OnEnable or the constructor.
        /// </summary>
        internal PlayerSkin.Type curType { get { return parent.type; } }
        public string name;
        internal Group parent;
        public List<PlayerSkin.Type> replace = new List<PlayerSkin.Type>();

        public SkinnedMeshData lod0 = new SkinnedMeshData();
        public SkinnedMeshData lod1 = new SkinnedMeshData();
        public int price;
        public bool isDeamons;
        public Sprite iconSprite;
        public string textureName;
        public float footOffsetY;
        public Color lodColor;
        public Texture maskTexture;
        public Vector4 layer;
        public float popularity = 0f;
        public Item() { }
        public Item(Group setGroup, PlayerSkin skin = null)
        {
            parent = setGroup;
            if (skin)
            {
                textureName = skin.iconTexture ? "SkinIcons/" + skin.iconTexture.name : string.Empty;
                name = skin.name;
                price = skin.price;
                isDeamons = skin.costDiamonds;
                replace = skin.replace.ToList();
                iconSprite = null;

                // setGroup.skins.Count is the index this item gets once it is appended to
                // setGroup.skins, so the default index is right only if it is added next.
                if (skin.isDef) setGroup.defSkinIdx = setGroup.skins.Count;
                PlayerFootSize foot = skin.GetComponent<PlayerFootSize>();
                footOffsetY = foot ? foot.sizeSm : 0;
                lodColor = skin.lodColor;
                lod0.Init(setGroup, skin.gameObject);
                // The first child, when present, supplies the second LOD mesh; with no children
                // lod1 is initialised from null.
                lod1.Init(setGroup, skin.transform.childCount == 0 ? null : skin.transform.GetChild(0).gameObject);
                maskTexture = skin.maskTexture;
                layer = skin.maskLayer;
                popularity = skin.Popularity;
            }
        }

        /// <summary>
        /// Prices below 1 count as free. Otherwise ownership is looked up by name under the sex of
        /// the owning SexType, so both parent links must be set.
        /// </summary>
        internal bool isOwnOrZeroPrice()
        {
            return price < 1 || PlayerSkinsOwn.isOwn(name, parent.parent.sexType);
        }
    }

    public enum Sex
    {
        Male,
        FeMale,
        Count,
    }



    /// <summary>
    /// Returns the first group of the given type for that sex. With createIfNotExtist it appends a
    /// new group named after the type and already linked to its SexType; otherwise it returns null.
    /// </summary>
    internal Group GetGroup(PlayerSkin.Type type, Sex sex, bool createIfNotExtist = false)
    {
        var sexType = GetSexType(sex);

        foreach(var el in sexType.groups)
        {
            if (el.type == type) return el;
        }

        if (createIfNotExtist)
        {
            var item = new Group { type = type, parent = sexType };
            item.name = type.ToString();
            sexType.groups.Add(item);
            return item;
        }

        return null;
    }

    public Item GetDefSkin(Sex sex, PlayerSkin.Type curType)
    {
        var group = GetGroup(curType, sex);
        if (group == null || group.defSkinIdx == -1 || group.defSkinIdx >= group.skins.Count) return null;
        return group.skins[group.defSkinIdx];
    }

    /// <summary>
    /// Every value other than Male, including Count, maps to the female catalogue.
    /// </summary>
    internal SexType GetSexType(Sex sex)
    {
        if (sex == Sex.Male) return male;
        return feMale;
    }
}
