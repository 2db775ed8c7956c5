/*
 * Describes one weapon on its prefab: shop group, price, icons, crosshair sprite, fire particles
 * and aim offsets. Instance members pick data for a caller: the icon to use for touch input, the
 * next particle in rotation, and the offset for the player's skeleton type. The static helpers map
 * a weapon type to its starting ammo, group and level. GetGroup searches the human weapons list on
 * a global object, so a type not listed there gets Unknow.
 */
using UnityEngine;

public class WeaponeInfo : MonoBehaviour
{
	public Group	group;
	public Weapone.Type type;
	public Sprite	pointer;
	public Sprite	icon;
	public Texture	iconTexture;
	public Texture	iconForTouchsOwerride;
	public bool		isCoins;
	public int		cost;
	public Transform	firePoint;
	public GameObject[]	firePartiles;
	public Vector3	baseRot;
	public Vector3	basePos;
	public Vector3	lookAtOffset;
	public Vector3	lookAtOffset_New;

	public float	humanDamage;
	public int		cost_CsMode;



	int				lastIndex;

	public Texture	getIconImg
	{
		get
		{
			// When a touch input object exists, the override texture is used if assigned,
			// otherwise the normal icon.
			if (Touchs.me)
				return iconForTouchsOwerride ? iconForTouchsOwerride : iconTexture;

			return iconTexture;
		}
	}

	internal GameObject	GetPartiles()
	{
		if (firePartiles==null || firePartiles.Length==0)
			return null;

		// The index advances before reading, so with 3 particles and the default 0 the calls
		// return entries 1, 2, 0, 1, and so on.
		lastIndex ++;
		if (lastIndex >= firePartiles.Length)
			lastIndex	= 0;

		var val	= firePartiles[ lastIndex ];
		return val;

	}

	public Transform	trOffset;
	public Transform	old_TrOffset;
	public Transform	trOffsetNew;

	public Vector3	GetLookAtOffset(PlayerControl player)
	{
		if (player.weaponeOffsetType == PlayerControl.WeaponeOffsetType.newSkelet)
			return lookAtOffset_New;

		return lookAtOffset;
	}

	public enum Group
	{
		Unknow,
		Guns,
		Light,
		Hi,
		Sniper,
		Bomb,
		Count,
	}

	public static short	GetCountBulletsWhenBuy(Weapone.Type type)
	{
		if (type == Weapone.Type.Player_Hand)
			return 0;
		
		// The zero value of the enum counts as no weapon and gets no ammo.
		if (type == default(Weapone.Type))
			return 0;

		// 32767 is short.MaxValue, the largest count the return type can hold.
		if (type == Weapone.Type.Player_M4A1)
			return 32767;

		if (type == Weapone.Type.Player_MP5)
			return 32767;

		if (type == Weapone.Type.Player_Bison)
			return 32767;

		if (type == Weapone.Type.Player_Ak47)
			return 32767;

		if (type == Weapone.Type.Player_Famas)
			return 32767;

		if (type == Weapone.Type.Player_Uzi)
			return 32767;

		if (type == Weapone.Type.Player_Pistol)
			return 32767;

		if (type == Weapone.Type.Player_Deagle)
			return 32767;

		if (type == Weapone.Type.Player_Usp)
			return 32767;

		if (type == Weapone.Type.Player_BombMagnet)
			return 32767;

		// Any other type, the car weapon types included, is logged and gets 0.
		Debug.Log("Fail to GetCountBulletsWhenBuy, type: " + type);
		return 0;
	}
	public static Group GetGroup(Weapone.Type type)
	{
		foreach (var info in Nuligine.me.weapones.humanWeapones)
		{
			if (info.type == type)
				return info.group;
		}

		return Group.Unknow;
	}
	public static int GetLevel(Weapone.Type type)
	{
		// Levels are 3 for Ak47, Famas and M4A1, 2 for Uzi, Bison and MP5, and 1 for Pistol,
		// Deagle and Usp. Hand, bomb magnet, the zero value and any other type get 0.
		if (type == Weapone.Type.Player_Hand || type == default(Weapone.Type))
			return 0;

		if (type == Weapone.Type.Player_Ak47
		||  type == Weapone.Type.Player_Famas
		||  type == Weapone.Type.Player_M4A1
		)
			return 3;

		if (type == Weapone.Type.Player_Uzi
		||  type == Weapone.Type.Player_Bison
		||  type == Weapone.Type.Player_MP5
		)
			return 2;

		if (type == Weapone.Type.Player_Pistol
		||  type == Weapone.Type.Player_Deagle
		||  type == Weapone.Type.Player_Usp
		)
			return 1;

		if (type == Weapone.Type.Player_BombMagnet)
			return 0;

		return 0;

	}
}
