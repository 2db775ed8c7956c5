/*
 * Coordinates a FinalIK full-body biped solver for a player: the two hand holders, the body holder
 * and the door IK component. Init creates any missing holder objects and the door component, and
 * SetPlayerSolvers binds each holder to its solver effector. Each fixed step, FixedUpAfterControls
 * attaches steering-wheel targets once the player is in the car, updates the holders, ramps up the
 * overall IK weight to a cap, and turns the solver on or off according to the hand weights.
 */
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;

public class PlayerIK : MonoBehaviour
{
	public interface IMaxWeidth
	{
		float GetMaxWeidth();
	}
	
	/// <summary>
	/// Registry of the enabled instances; entries are added in OnEnable and removed in OnDisable.
	/// </summary>
	static internal List<PlayerIK> arr = new List<PlayerIK>();

	internal Sitdown curSit;
	public PlayerControl player;
	public FullBodyBipedIK ik;

	// Therefore, it is due to the first or third person choice.
	public PlyaerHoldIK ik_hand_left;
	public PlyaerHoldIK ik_hand_right;
	public PlyaerHoldIK ik_body;
	public PlayerDoorIK door_ik;
	public AimIK Aim;
	/// <summary>
	/// A stack of weight caps; only the last one added limits the solver weight.
	/// </summary>
	internal List<PlayerIK.IMaxWeidth> max_weidth = new List<IMaxWeidth>();
	bool needInitHands;

	void OnEnable()
	{
		ik.enabled = false;
		arr.Add(this);
		if(door_ik) door_ik.enabled = true;
	}

	void OnDisable()
	{
		arr.RemoveFast(this);
		Aim.enabled = false;
		ik.enabled = false;
		ik.solver.IKPositionWeight = 0;
		ik_body.ResetIt();
		ik_hand_left.ResetIt();
		ik_hand_right.ResetIt();
		curSit = null;
		max_weidth.Clear();
		door_ik.enabled = false;
	}

	public PlyaerHoldIK GetTr(PlyaerHoldIK cur, string add_name, IKEffector setEffector)
	{
		// An existing holder is kept; otherwise a child object with a new holder is created under
		// the player.
		if (cur) return cur;
		var go = new GameObject(" * IK " + add_name);
		go.transform.SetParent(player.transform);
		var r = go.AddComponent<PlyaerHoldIK>();
		r.Init();
		return r;
	}

	internal void CheckOnEnable()
	{
		// IK is forced off while the player is ragdolled or climbing out through the car window.
		if(player.ragdoll.isRagdolled || (player.InCar.carState == PlayerInCar.CarState.StartCarExit && player.enterTo.exitType == PlayerEnterTo.CarExitType.Exit_FromWindow))
		{
			ik.enabled = false;
			return;
		}

		bool need = false;
		
		// Only the two hand effectors are checked: the solver runs while either of them has a
		// weight above 0.01.
		need = ik_hand_left.IsNeedEnableIK(need);
		need = ik_hand_right.IsNeedEnableIK(need);
		ik.enabled = need;
	}

	public void Init(PlayerControl setPlayer)
	{
		player = setPlayer;

		// first person
		ik = player.ik;

		// first person
		if (ik_hand_left) ik_hand_left.Init();
		if (ik_hand_right) ik_hand_right.Init();

		// first and third
		if (ik_body) ik_body.Init();

		// Go init
		ik_hand_left = GetTr(ik_hand_left, "Hand Left", player.ik.solver.leftHandEffector as IKEffector);
		ik_hand_right = GetTr(ik_hand_right, "Hand Right", player.ik.solver.rightHandEffector as IKEffector);
		ik_body = GetTr(ik_body, "Body", ik.solver.bodyEffector as IKEffector);
		
		// Holders are created before this point, because the door component registers itself with
		// them later.
		door_ik = gameObject.GetOrAddComponent<PlayerDoorIK>();
		door_ik.Init(player);
	}

	internal void SetPlayerSolvers()
	{
		// Must run before the holders update, since their Init leaves the effector empty.
		ik_hand_left.SetSolver(ik.solver.leftHandEffector);
		ik_hand_right.SetSolver(ik.solver.rightHandEffector);
		ik_body.SetSolver(ik.solver.bodyEffector);
	}

	// first person:
	internal void FixedUpAfterControls()
	{
		float distToCam = player.distToCam;
		// Steering-wheel targets wait until the car state is fully InCar, and are then attached
		// once per seat change.
		if (needInitHands && player.InCar.carState == PlayerInCar.CarState.InCar)
		{
			needInitHands = false;
			if (curSit && curSit.steering_wheel && curSit.steering_wheel.data)
			{
				if (ik_hand_left.handPoser)
				{
					TargetIK ik = curSit.steering_wheel.data.ik_left;
					ik_hand_left.AddTarget(ik);
				}
				if (ik_hand_right.handPoser)
				{
					TargetIK ik = curSit.steering_wheel.data.ik_right;
					ik_hand_right.AddTarget(ik);
				}
			}
		}
		
		ik_body.FixedUpAfterControls(distToCam);
		ik_hand_left.FixedUpAfterControls(distToCam);
		ik_hand_right.FixedUpAfterControls(distToCam);

		if (ik.solver.IKPositionWeight < 1f)
		{
			float max = max_weidth.isEmpty() ? 1f : max_weidth.Last_NoAlloc().GetMaxWeidth();
			// The weight grows by 0.07 per deltaTimeAlpha up to the latest cap, or up to 1 if no
			// cap has been added. It never lowers a weight that is already 1 or more.
			ik.solver.IKPositionWeight = Mathf.Clamp(ik.solver.IKPositionWeight + 0.07f * nTime.deltaTimeAlpha, 0f, max);
		}
		
		CheckOnEnable();
	}

	internal void SetSitData(Sitdown setSit)
	{
		if (curSit == setSit) return;
		
		// fix old
		if (curSit && curSit.steering_wheel && curSit.steering_wheel.data)
		{
			ik_hand_left.RemoveTarget(curSit.steering_wheel.data.ik_left);
			ik_hand_right.RemoveTarget(curSit.steering_wheel.data.ik_right);
		}

		curSit = setSit;
		// The new seat's wheel targets are attached later by FixedUpAfterControls; a null seat
		// leaves nothing pending.
		needInitHands = setSit;
	}

	public void AddMaxWeidth(IMaxWeidth maxW)
	{
		max_weidth.Add(maxW);
		// Applies the cap at once instead of waiting for the ramp.
		ik.solver.IKPositionWeight = maxW.GetMaxWeidth();
	}
}
