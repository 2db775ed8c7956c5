/*
 * Describes one wearable item: its slot, the other slots it hides, its price in coins or diamonds,
 * its icons, popularity weight, mask and LOD colour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerSkin : Anim2Shader
{
	public Type curType;
	public List <Type> replace = new List <Type>();
	public int cost;
	public bool costDiamonds;
	public Texture iconTexture;
	public Sprite iconSprite;
	public bool isDef;
	private bool isSelected;
	public Texture maskTexture;
	public Vector4 maskLayer;
	[Range(0, 100)]
	public float Popularity = 50;
	public Color lodColor = Color.black;

	internal bool useCoins => !costDiamonds;
	internal int price => cost;

	/// <summary>
	/// Count is not a slot. It sizes the per-slot arrays and marks a type name that failed to
	/// parse.
	/// </summary>
	public enum Type
	{
		Head,
		Hat,
		TShort,
		Pants,
		Shoes,
		Mask,
		Glasses,
		Heir,
		Hand_Left,
		Hand_Right,
		Neck,
		BodyArmor,
		BackPack,
		Body,
		Count
	}
}
