/*
 * Moves one IK effector's target transform toward the most recently added TargetIK, and fades the
 * effector weights and an optional hand poser in and out. The targets list works as a stack:
 * adding moves a target to the top, removing lets the next one resume with a fresh fade.
 * FixedUpAfterControls runs every fixed step and drops the target when the camera is too far away
 * or when the target declines it. SetSolver must supply the effector before the update or the
 * weight checks run.
 */
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;

// done load targets IK and move transform to targets (here problem, bipet with us)
public class PlyaerHoldIK : MonoBehaviour
{
	public PlayerControl player;
	public IKEffector effector;
	public List<TargetIK> targets = new List<TargetIK>();
	public Transform tr;
	// if null - this hand doing anim
	public HandPoser handPoser;

	void Awake()
	{
		tr = transform;
		effector.target = tr;
	}

	public void ResetIt()
	{
		targets.Clear();
		effector.positionWeight = effector.rotationWeight = 0f;
		SetHandPoserAlpha(0);
	}

	internal void Init()
	{
		tr = this.transform;
		effector = null; // set next

		player = GetComponent<PlayerControl>();
		if (!player)
			player = GetComponentInParent<PlayerControl>();
	}

	internal void SetSolver(IKEffector set)
	{
		effector = set;
		effector.target = tr;
	}

	internal bool IsNeedEnableIK(bool cur)
	{
		return cur || effector.positionWeight > 0.01 || effector.rotationWeight > 0.01;
	}

	void SetHandPoserAlpha(float alpha)
	{
		if (handPoser == null || handPoser.poseRoot == null) return;
		handPoser.weight = alpha;
		handPoser.enabled = alpha > 0.001f;
	}

	internal void FixedUpAfterControls(float dist2cam)
	{
		// Only the last target in the list is followed.
		TargetIK target = targets.Last_NoAlloc();
		// while distance upper, for performance all hand set only body pos
		if (target && target.dist2cam > 0.1f)
		{
			// Beyond the target's distance times the quality factor, the hand is released; with
			// dist2cam 10 and a factor of 2, that happens past 20.
			float goMaxDist = target.dist2cam * SettingsQuality.type_1_to_2;
			if (dist2cam > goMaxDist)
			{
				target = null;
			}
		}
		
		if (target && !target.CheckPerformansForDisable(player)) target = null;
		if(target)
		{
			// Weights fade in at 0.1 per deltaTimeAlpha and fade out at half that speed.
			float add = 0.1f * nTime.deltaTimeAlpha;
			target.curAlpha = System.Math.Min(target.curAlpha + add, 1f);
			// curAlpha is both the blend fraction toward the target and the hand poser weight, so
			// the pose follows the approach.
			tr.position = Vector3.Slerp(tr.position, target.GetPosToIK(), target.curAlpha);
			effector.positionWeight = System.Math.Min(1f, effector.positionWeight + add);
			if(target.useRotation)
			{
				effector.rotationWeight = System.Math.Min(1f, effector.rotationWeight + add);
				tr.rotation = target.transform.rotation;
			}
			SetHandPoserAlpha(target.curAlpha);
		}
		else
		{
			float add = 0.05f * nTime.deltaTimeAlpha;
			effector.positionWeight = System.Math.Max(0f, effector.positionWeight - add);
			effector.rotationWeight = System.Math.Max(0f, effector.rotationWeight - add);
			SetHandPoserAlpha(effector.positionWeight);
		}
	}

	internal void AddTarget(TargetIK targetIk)
	{
		// server: work only with door animation
		if (!targetIk || NetManager.isServer) return;

		// Removing first lets a re-added target move to the top instead of appearing twice.
		targets.Remove(targetIk);
		targets.Add(targetIk);

		// force upadate hands positions
		if (targets.Count == 1)
		{
			// The first target snaps into place and is applied at once; a target stacked on top of
			// another fades in from 0.
			targetIk.curAlpha = 1f;
			FixedUpAfterControls(player ? player.distToCam : 0f);
		}
		else
		{
			targetIk.curAlpha = 0f;
		}

		UpHandPoserTarget();
	}

	internal void RemoveTarget(TargetIK t)
	{
		targets.Remove(t);
		if (targets.NotEmpty())
		{
			// The target now on top restarts its fade from 0.
			targets.Last_NoAlloc().curAlpha = 0;
		}

		UpHandPoserTarget();
	}

	void UpHandPoserTarget()
	{
		// Up hand poser
		if (handPoser == null) return;
		TargetIK target = targets.Last_NoAlloc();

		// The hand poser follows the top target's pose root and is disabled when there is none.
		handPoser.poseRoot = target ? target.useHandPoser : null;

		if (handPoser.poseRoot == null)
		{
			handPoser.enabled = false;
		}
	}
}
