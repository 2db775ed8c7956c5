// The clothes catalogue that PlayerSkins holds in "Misc": for each sex, groups of items by body slot with their
// price (coins or diamonds), popularity (random looks) and the group's default item. The men's first head is
// worn as a (blank) mesh; the other items carry none.
using UnityEngine;

static class Skins
{
	internal static void Catalogue(PlayerSkins skins)
	{
		var m = skins.male;
		Group(m, PlayerSkin.Type.Head, 0, Mesh(Item("head_01", 0), "Head"), Item("head_02", 200));
		Group(m, PlayerSkin.Type.Hat, -1, Item("cap_red", 150), Item("police_cap", 0));
		Group(m, PlayerSkin.Type.TShort, 0, Item("tshirt_white", 0), Item("tshirt_red", 300), Item("police_shirt", 0), Item("tshirt_gold", 5, true));
		Group(m, PlayerSkin.Type.Pants, 0, Item("jeans", 0), Item("police_pants", 0));
		Group(m, PlayerSkin.Type.Shoes, 0, Item("sneakers", 0, foot: 2), Item("boots", 150, foot: 4));
		Group(m, PlayerSkin.Type.BodyArmor, -1, Item("vest_1", 1000), Item("vest_2", 2000));
		var f = skins.feMale;
		Group(f, PlayerSkin.Type.Head, 0, Item("head_f01", 0), Item("head_f02", 200));
		Group(f, PlayerSkin.Type.TShort, 0, Item("top_white", 0), Item("dress_red", 400));
		Group(f, PlayerSkin.Type.Pants, 0, Item("skirt", 0));
		Group(f, PlayerSkin.Type.Shoes, 0, Item("heels", 0, foot: 5));
	}

	static PlayerSkins.Item Item(string name, int price, bool diamonds = false, float foot = 0)
	{
		return new PlayerSkins.Item { name = name, price = price, isDeamons = diamonds, footOffsetY = foot, popularity = 10, textureName = "SkinIcons/" + name };
	}

	// An item worn as a mesh (Resources "Skins/<name>", a blank placeholder) skinned to one bone of the human.
	static PlayerSkins.Item Mesh(PlayerSkins.Item item, string bone)
	{
		item.lod0 = new SkinnedMeshData { resourceName = "Skins/" + item.name, bonesNames = new[] { bone }, rootBoneName = bone, bindPoses = new[] { Matrix4x4.identity }, mats = new Material[0] };
		return item;
	}

	static void Group(PlayerSkins.SexType sex, PlayerSkin.Type type, int def, params PlayerSkins.Item[] items)
	{
		var group = new PlayerSkins.Group { name = type.ToString(), type = type, defSkinIdx = def };
		foreach (var item in items)
		{
			group.skins.Add(item);
			group.totalPopularity += item.popularity;
		}
		sex.groups.Add(group);
	}
}
