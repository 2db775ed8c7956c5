/*
 * Turns the equipped body-armor skin into an armor level, and reduces bullet damage to torso bones
 * while the armor has durability left.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PlayerArmor
{
	public PlayerControl player;
	public int bodyArmorLevel;
	public int headArmorLevel;

	public float bodyArmorLive = 100f;
	public float headArmorLive = 100f;
	
	internal void OnDisableReset()
	{
		bodyArmorLive = 100f;
		bodyArmorLevel = 0;
		headArmorLive = 100f;
		headArmorLevel = 0;
	}

	public void UpdateLevels()
	{
		string bodySkinName = player.saveLoad.GetCurSkinByType(PlayerSkin.Type.BodyArmor)
			?.skin?.name;
		int setBodyArmorLevel = 0;
		
		// A missing skin or vest_0 means no armor; an unrecognised name is logged and also gives
		// level 0.
		if (bodySkinName is null or "vest_0")
		{
			setBodyArmorLevel = 0;
		}
		else if (bodySkinName == "vest_1")
		{
			setBodyArmorLevel = 1;
		}
		else if (bodySkinName == "vest_2")
		{
			setBodyArmorLevel = 2;
		}
		else if (bodySkinName == "vest_3")
		{
			setBodyArmorLevel = 3;
		}
		else
		{
			Debug.LogError("Unknown bodySkinName skin: " + bodySkinName);
		}
		
		SetBodyArmorLevel(setBodyArmorLevel);
	}

	void SetBodyArmorLevel(int setLevel)
	{
		// Durability resets to 100 only when the level actually changes.
		if (bodyArmorLevel != setLevel)
		{
			bodyArmorLevel = setLevel;
			bodyArmorLive = 100f;
		}
	}

	public float GetBulletHitMul(HumanBodyBones hitHitBone, float damage)
	{
		if (bodyArmorLevel == 0 || bodyArmorLive <= 0) return 1f;

		switch (hitHitBone)
		{
			case HumanBodyBones.Spine:
			case HumanBodyBones.Chest:
			case HumanBodyBones.Neck:
			case HumanBodyBones.Hips:
				// For example, level 2 and damage 40 take 24 from durability (40 × 0.6), and the
				// hit is scaled by 0.46.
				bodyArmorLive -= damage * (0.5f + bodyArmorLevel * 0.05f);
				if (bodyArmorLive < 1)
				{
					bodyArmorLive = 0;
					// When durability falls below 1 the vest is unequipped, but the multiplier is
					// still applied to this hit.
					player.saveLoad.SetSelectSkin(PlayerSkin.Type.BodyArmor, null);
				}

				return 0.6f - bodyArmorLevel * 0.07f;
		}

		return 1f;
	}
}
