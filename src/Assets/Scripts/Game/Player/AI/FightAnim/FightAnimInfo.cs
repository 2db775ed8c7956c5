/*
 * Holds a static table of melee attack animations (reach, power, striking bone, side, cooldown)
 * and picks the next attack for an AI hand. The table is built lazily on first access: Add creates
 * an entry from the current curBone, and the chained setters (Bone, Popular, MinTime and the like)
 * adjust that same entry. FindByTypeAndDist filters the table against the hand's last shot, the
 * time since legs were last used, per-entry cooldowns and the distance to the target. It then
 * picks one survivor at random, falling back to a jab on the opposite side.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;


public class Fight_AnimInfo
{
	public enum AnimType
	{
		KB_m_BackKick_R = 1,
		KB_m_HighKick_R,
		KB_m_HighKick_R_2,
		KB_m_HighKickRound_L_1,
		KB_m_HighKickRound_R_1,
		KB_m_Jab_RLhookRMidKick_combo,
		KB_m_KickUppercut_R,
		KB_m_KneeLeft,
		KB_m_KneeRight,
		KB_m_LowKickL_Special,
		KB_m_LowKickRound_R,
		KB_m_MidKick_L,
		KB_m_MidKick_L_2,
		KB_m_MidKick_LL_2_combo,
		KB_m_MidKick_R,
		KB_m_MidKick_R_2,
		KB_m_MidKickBack_L,
		KB_m_MidKickBack_R,
		KB_m_MidKickRoud_L_1,
		KB_m_MidKickRoud_R_1,
		KB_m_MidKickStraight_R,
		KB_m_MidRabbitKick_R,
		KB_m_MidRabbitKick_R_combo,
		KB_m_RoundhouseKickRight,
		KB_m_SideKickLeft,
		KB_MidKickStraightLong,
		KB_p_HighKick_R_1,
		KB_p_HighKickStraight_R,
		KB_p_LowKick_L_1,
		KB_p_LowKick_R_1,
		KB_p_LowKick_R_2,
		KB_p_MidKick_L_1,
		KB_p_MidKick_R_1,
		KB_p_MidKickFront_L,
		KB_p_MidKickFront_R,
		KB_p_MidKickStraight_R,

		KB_m_Backelbow_L = 100,
		KB_m_Backelbow_R,
		KB_m_Backelbow_Uppercut_R,
		KB_m_BackfistRound_L,
		KB_m_BackfistRound_L2,
		KB_m_BackfistRound_R,
		KB_m_BackfistRoundFar_R,
		KB_m_Backswing_L,
		KB_m_Backswing_R,
		KB_m_ElbowRound_L,
		KB_m_ElbowRound_L2,
		KB_m_ElbowRound_R,
		KB_m_Hook_L,
		KB_m_Hook_LR_combo,
		KB_m_Hook_R,
		KB_m_Jab_L,
		KB_m_Jab_LR_combo,
		KB_m_Jab_R,
		KB_m_Jab_RLhook_combo,
		KB_m_OneTwo,
		KB_m_Overhand_L,
		KB_m_Overhand_R,
		KB_m_Uppercut_L,
		KB_m_Uppercut_R,
		KB_p_DoubleHooks,
		KB_p_DoubleJab,
		KB_p_Elbow_L,
		KB_p_Elbow_R,
		KB_p_Elbow_Top_L,
		KB_p_Elbow_Top_R,
		KB_p_Hook_L,
		KB_p_Hook_R,
		KB_p_Jab_L_1,
		KB_p_Jab_LL_combo,
		KB_p_Jab_LR_combo,
		KB_p_Jab_LRL_combo,
		KB_p_Jab_R_1,
		KB_p_MidHook_L,
		KB_p_MidHook_R,
		KB_p_MidJab_L,
		KB_p_MidJab_R,
		KB_p_MidUppercut_L,
		KB_p_MidUppercut_R,
		KB_p_OneTwo,
		KB_p_OneTwoThree,
		KB_p_RabbitPunch_End,
		KB_p_RabbitPunch_Loop = 147,
		KB_p_Uppercut_L,
		KB_p_Uppercut_R
	}
	/// <summary>
	/// Built once by Init; the only creation path is the infos getter or FindByTypeAndDist, both of
	/// which call Init first.
	/// </summary>
	static List<Fight_AnimInfo> _infos;
	/// <summary>
	/// Build-time cursor read by Add: every entry added while it is RightFoot is flagged as legs,
	/// and it is also the default striking bone.
	/// </summary>
	static HumanBodyBones curBone;
	internal AnimType animType;
	internal AnimType onlyAfter;
	internal float Dist;
	internal float power;
	internal HumanBodyBones bone;
	internal HumanBodyBones secondBone;
	/// <summary>
	/// Scratch flag written by the first pass of FindByTypeAndDist and read by its second pass; it
	/// means nothing outside that call.
	/// </summary>
	bool _lastMarkAsUsable;
	internal float LastTimeUse;
	internal bool isLeft;
	internal bool isLegs;
	internal float popular = 1.0f;
	/// <summary>
	/// Cooldown in the same units as nTime.GameThisFrame; a value of zero or below (MinTime(-1f))
	/// turns the cooldown check off.
	/// </summary>
	float minTime = 3000;

	public static List<Fight_AnimInfo> infos {
		get {
			Init();
			return _infos;
		}
	}

	static void Init()
	{
		if (_infos != null) return;

		_infos = new List<Fight_AnimInfo>();

		curBone = HumanBodyBones.RightFoot;
		// Each line is Add(reach, power, type) followed by optional setters applied to the new
		// entry, so a later Bone overrides the default curBone.
		Add(  1.3f, 7, AnimType.KB_m_KneeRight)  .Popular(40).Bone(HumanBodyBones.RightLowerLeg);

		Add(1, 6, AnimType.KB_m_MidKickStraight_R);
		Add(1.25f, 6, AnimType.KB_m_MidRabbitKick_R);
		Add(1f, 6, AnimType.KB_m_RoundhouseKickRight);
		Add(1.25f, 6, AnimType.KB_m_SideKickLeft).Bone(HumanBodyBones.LeftFoot);
		Add(1.95f, 8, AnimType.KB_MidKickStraightLong);
		Add(1.25f, 6, AnimType.KB_p_HighKick_R_1);
		Add(1f, 5, AnimType.KB_p_HighKickStraight_R);
		Add(1f, 4, AnimType.KB_p_MidKickFront_R);
		Add(0.95f, 4, AnimType.KB_p_MidKickStraight_R);

		curBone = HumanBodyBones.RightHand;
		// hook
		Add(  1.35f, 5, AnimType.KB_m_Hook_L).Bone(HumanBodyBones.LeftHand);
		Add(  1.25f, 5, AnimType.KB_m_Hook_R);

		// jab
		Add(  1f,    4, AnimType.KB_m_Jab_L)  .MinTime(-1f).Bone(HumanBodyBones.LeftHand);
		Add(  1.2f,  4, AnimType.KB_m_Jab_R)  .MinTime(-1f);

		// elbow
		Add(  0.6f,  4, AnimType.KB_p_Elbow_L).Bone(HumanBodyBones.LeftLowerArm).Popular(70);;
		Add(  0.6f,  4, AnimType.KB_p_Elbow_R).Bone(HumanBodyBones.RightLowerArm).Popular(70);;

		// Uppercut
		Add(  0.6f,  3, AnimType.KB_p_MidUppercut_L) .Bone(HumanBodyBones.LeftHand).Popular(30f);
		Add(  0.65f,  3, AnimType.KB_p_MidUppercut_R).Popular(30f);
	}

	static Fight_AnimInfo Add(float dist, int power, AnimType t)
	{
		// isLegs comes only from curBone, so a later Bone call does not change it. For example,
		// SideKickLeft still counts as legs even though its bone is LeftFoot.
		Fight_AnimInfo a = new Fight_AnimInfo() { animType = t, Dist = dist, power = power };
		a.isLegs = curBone == HumanBodyBones.RightFoot;
		a.Bone(curBone);
		_infos.Add(a);
		return a;
	}

	Fight_AnimInfo Popular(float set)
	{
		// Stored as a fraction: Popular(40) gives 0.4.
		popular = set / 100.0f;
		return this;
	}

	Fight_AnimInfo Bone(HumanBodyBones set)
	{
		bone = set;
		// The side is worked out again on every Bone call, so the last bone set decides whether an
		// entry counts as a left-side strike.
		isLeft = set == HumanBodyBones.LeftHand || set == HumanBodyBones.LeftLowerArm ||
		         set == HumanBodyBones.LeftLowerLeg || set == HumanBodyBones.LeftFoot;
		return this;
	}

	Fight_AnimInfo OnlyAfter(AnimType set)
	{
		onlyAfter = set;
		return this;
	}

	Fight_AnimInfo SecondBone(HumanBodyBones set)
	{
		secondBone = set;
		return this;
	}

	Fight_AnimInfo MinTime(float setMinTime)
	{
		minTime = setMinTime;
		return this;
	}

	/// <summary>
	/// Returns null only in debug mode with an unmatched id, or when the jab fallback finds no jab
	/// entry in the table.
	/// </summary>
	public static Fight_AnimInfo FindByTypeAndDist(PlayerWeaponeHand hand, float distToTarget = -1.0f)
	{
		Init();
		// Debug override: when the hand's isDebugSelectAnim is set, the entry whose enum value
		// matches it is returned and all other rules are skipped.
		if (hand.isDebugSelectAnim != -1)
		{
			for (int i = 0; i < _infos.Count; i++)
			{
				Fight_AnimInfo ai = _infos[i];
				if ((int)ai.animType == hand.isDebugSelectAnim) return ai;
			}

			Debug.Log("playerWeaponeHand.isDebugSelectAnim not equel -1, is: " + hand.isDebugSelectAnim +
			          ", but this anim not, try convert to AnimType: " + (AnimType)hand.isDebugSelectAnim);
			return null;
		}

		// -1 jub, and other exception
		if (distToTarget < 0f) return GetJustJub(hand);
		
		int numMatch = 0;
		Fight_AnimInfo selected = null;

		// Leg attacks are allowed only after more than 1500 time units have passed since the hand
		// last used its legs.
		bool legsWasEnabled = nTime.GameThisFrame - hand.lastTimeUseLags > 1500f;
		
		for (int i = 0; i < _infos.Count; i++)
		{
			Fight_AnimInfo ai = _infos[i];
			ai._lastMarkAsUsable = false;
			// Skips an entry that was used within its cooldown; an entry whose LastTimeUse is zero
			// has never been used and always passes.
			if (ai.LastTimeUse > Mathf.Epsilon && ai.minTime > 0 && nTime.GameThisFrame - ai.LastTimeUse < ai.minTime)
				continue;
			// Forces the sides to alternate: an entry on the same side as the last shot is
			// rejected.
			if (hand.lastShotIsLeft == ai.isLeft) continue;
			if (hand.lastType == ai.animType) continue;
			if (!legsWasEnabled && ai.isLegs) continue;
			// A distance of exactly 0 skips the reach check, so every entry passes on distance.
			if (distToTarget > 0f && !ai.isUsable(distToTarget)) continue;

			ai._lastMarkAsUsable = true;
			numMatch++;
		}

		if (numMatch == 0)
		{
			return GetJustJub(hand);
		}

		if (numMatch > 0)
		{
			// rnd is used as a zero-based index among the marked entries; the second pass counts
			// only marked entries until it reaches that index.
			int rnd = mRandom.Range(0, numMatch);
			int countIt = 0;
			for (int i = 0; i < _infos.Count; i++)
			{
				Fight_AnimInfo ai = _infos[i];
				if (ai._lastMarkAsUsable)
				{
					if (countIt == rnd)
					{
						selected = ai;
						break;
					}

					countIt++;
				}
			}
		}

		return selected;
	}

	static Fight_AnimInfo GetJustJub(PlayerWeaponeHand hand)
	{
		// Picks the jab on the side opposite the last shot, because Jab_R has a right bone and
		// Jab_L has a left bone.
		AnimType justJub = hand.lastShotIsLeft ? AnimType.KB_m_Jab_R : AnimType.KB_m_Jab_L;

		for (int i = 0; i < _infos.Count; i++)
		{
			Fight_AnimInfo ai = _infos[i];
			if (ai.animType == justJub)
			{
				return ai;
			}
		}

		return null;
	}

	bool isUsable(float distToTarget)
	{
		// Only foot bones count as legs here, so KneeRight (bone RightLowerLeg) uses the wider
		// hand window even though its isLegs is true.
		bool isLeg = bone == HumanBodyBones.LeftFoot || bone == HumanBodyBones.RightFoot;
		// The target must be within reach (Dist of at least distToTarget) and no more than offset
		// closer than full reach. For example, a hand entry with Dist 1.25 accepts distances above
		// 0.75 and up to 1.25.
		if (Dist < 0 || Dist < distToTarget) return false;
		// offset for legs = 0.1f;
		float offset = isLeg ? 0.1f : 0.5f;
		if (Dist - distToTarget < offset) return true;
		return false;
	}
}
