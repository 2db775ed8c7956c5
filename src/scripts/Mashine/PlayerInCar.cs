/*
 * Tracks the player's enter, sit and exit stages for cars and mirrors them into the animator.
 * ExitFromParent picks how the player leaves (normal, jump, kicked out or through the window) and
 * starts the exit. Animation callbacks then advance the state: OutAnimComplite, EnterAnimComplite
 * and ExitAnimComplite, with ExitComplete detaching the player from the car. For any exit other
 * than the normal one, ExitComplete hands the body to the ragdoll. StartAnimExit prepares the
 * launch velocity for a window exit.
 */
using UnityEngine;

public class PlayerInCar : MonoBehaviour
{
	public PlayerControl player;
	public CarState _carState;
	public bool stopEnterCar_WhenWeDropOutComplite;
	internal bool animExitEnd_NeedCallComplete;

	private static int car_id = Animator.StringToHash("Car");
	internal static int id_InCarRight = Animator.StringToHash("car_sit_right");
	internal static int id_car_sitting_low = Animator.StringToHash("car_sitting_low");
	internal static int id_car_hands_up = Animator.StringToHash("car_hands_up");

	public enum CarState
	{
		None,
		CarStartEnter = 10,
		InCar = 20,
		Peresadca = 30,
		StartCarExit = 40,
		OutOfCar = 60,
	}

	/// <summary>
	/// Setting the current value again does nothing; any real change clears the pending
	/// exit-complete flag and pushes the new state to the animator.
	/// </summary>
	public CarState carState
	{
		get => this._carState;
		set
		{
			if (this._carState == value) return;
			this.animExitEnd_NeedCallComplete = false;
			this._carState = value;
			this.SetCarState2SateMachine();
		}
	}

	internal void SetCarState2SateMachine(bool forcedReset = false)
	{
		Animator anim = this.player.animator;
		if (!this.player.AnimatorActive) return;

		anim.SetBool(id_InCarRight, this.player.enterTo.MinusOneIfRightSit() == -1);

		// The integer is only rewritten when it differs, unless forcedReset asks for it anyway.
		if (anim.GetInteger(car_id) != (int)_carState || forcedReset) anim.SetInteger(car_id, (int)_carState);
	}

	internal void UpSittingState()
	{
		var carControl = this.player.parent_control as CarControl;
		if (!carControl || !this.player.AnimatorActive) return;

		bool sitOnCoupedSeat = this.player.enterTo.sit_data.steering_wheel;

		this.player.animator.SetFloat(id_car_sitting_low, carControl.view.isSittingLow ? 1 : 0);
		this.player.animator.SetFloat(id_car_hands_up, sitOnCoupedSeat ? 1 : 0);
	}

	internal void ExitFromParent(bool exitFromWindow = false)
	{
		if (this.player.net_control && !this.player.net_control.hasAuthority)
		{
			Debug.Log("Try to ExitFromParent, ingore becase: but have no autorization");
			return;
		}
		if (this.carState == PlayerInCar.CarState.StartCarExit) return;

		if (this.carState == PlayerInCar.CarState.InCar)
		{
			if (exitFromWindow)
			{
				this.player.enterTo.exitType = PlayerEnterTo.CarExitType.Exit_FromWindow;
			}
			else
			{
				// Speed is converted from m/s to km/h, so 40 km/h is about 11.1 m/s; a fast car or
				// one with live below 15 makes a living player jump out, and a dead player is
				// kicked out.
				if (!this.player.isDead
					&& (Mathf.Abs(player.parent_control.body_linear.z) * 3.6f > 40f || player.parent_control.live < 15)
				)
				{
					this.player.enterTo.exitType = PlayerEnterTo.CarExitType.CarExit_Jump;
				}
				else
				{
					this.player.enterTo.exitType = this.player.isDead ? PlayerEnterTo.CarExitType.OutOfCar_Kik : PlayerEnterTo.CarExitType.Def;
				}
			}
			// The near door is handed over before the state changes, so the door IK can open it
			// for the exit.
			Sitdown sit = this.player.player_ik.curSit;
			if (sit) player.player_ik.door_ik.NowExitFromCar(sit.nearDoor);

			this.player.SetStateStartCarExit();

			if (this.player.net_control)
			{
				this.player.net_control.syncPlayer.CallCmd_PlayerExitFromCar(this.player.enterTo.exitType);
			}

			if (this.player.isPossibleToHandleParent() && this.player.parent_control is CarControl)
			{
				(this.player.parent_control as CarControl).NotUseHandBreakWhenEmpty = this.player.enterTo.exitType != PlayerEnterTo.CarExitType.Def;
			}
		}
	}

	internal void OutAnimComplite()
	{
		if (this.stopEnterCar_WhenWeDropOutComplite)
		{
			this.stopEnterCar_WhenWeDropOutComplite = false;
			// Restores the player at its current rotation, raised 1 unit above the body.
			Vector3 pos = this.player.body_pos + new Vector3(0, 1, 0);
			Quaternion rot = this.player.body_rot;

			Control.SetParentData data = new Control.SetParentData()
			{
				resetPosRot = true,
				pos = pos,
				rot = NetCompress.Rotation.Compress(rot)
			};
			this.player.SetParentControlV(data);
		}
		else this.carState = PlayerInCar.CarState.CarStartEnter;
	}

	internal void EnterAnimComplite()
	{
		this.carState = PlayerInCar.CarState.InCar;
		this.player.player_ik.SetSitData(player.enterTo.sit_data);
		this.player.player_ik.FixedUpAfterControls();
		this.player.player_ik.door_ik.SetOpenDoor(player.enterTo.sit_data.nearDoor, false);
		this.player.enterTo.NowInCar();
	}

	internal void ExitAnimComplite()
	{
		// The flag marks that ExitComplete is still owed; on the server or for a player not driven
		// by local input it is completed at once.
		this.animExitEnd_NeedCallComplete = true;
		if (NetManager.isServer || !this.player.isInputFromUser())
		{
			ExitComplete();
        }
    }

	internal void ExitComplete()
	{
		this.animExitEnd_NeedCallComplete = false;
		bool changeGravy = true;
		// The hips' world transform is saved before reparenting, so a ragdoll exit can put the
		// hips back and start from the current pose.
		var globRotHips = nHelp.GetGlobalTr(player.anims.hips);

		Control.SetParentData parentData = new Control.SetParentData()
		{
			resetPosRot = true,
			pos = player.body_pos,
			rot = NetCompress.Rotation.Compress(player.body_rot)
		};

		if (player.enterTo.sit_data) parentData.sitID = player.enterTo.sit_data.sitID;

		if (player.net_control)
		{
			if (NetManager.isServer) player.net_control.SetParentControl(parentData);
		}
		else
		{
			player.SetParentControlV(parentData);
		}

		if (player.enterTo.exitType != PlayerEnterTo.CarExitType.Def)
		{
			nHelp.SetGlobalTr(this.player.anims.hips, globRotHips);

			if (player.enterTo.exitType == PlayerEnterTo.CarExitType.Exit_FromWindow)
			{
				player.ragdoll.velocity_when_ragdolled = player.physics.carLinearWhenStartExitWindow;
			}

			player.ragdoll.Ragdoled();

			if (player.enterTo.exitType == PlayerEnterTo.CarExitType.OutOfCar_Kik)
			{
				player.ragdoll.MinTimeBeforeCanStandUp = mRandom.Range(2000, 3500);
			}
			else
			{
				player.ragdoll.MinTimeBeforeCanStandUp = mRandom.Range(1500, 3000);
			}
			// After a ragdoll exit the camera blend runs only in single mode.
			changeGravy = NetManager.isSingleMode;
		}

		if (player.isInputFromUser() && changeGravy) Cam.me.ApplyBlend(300f, true, true);

		// Advances the animator by 0.1 at once so the new state is applied before the next frame.
		player.animator.Update(0.1f);
	}

	public void StartAnimExit()
	{
		if (player.enterTo.exitType == PlayerEnterTo.CarExitType.Exit_FromWindow)
		{
			Debug.Log("Destroy car windows, after Anim:Exit_FromWindow");
			CarControl car = player.parent_control as CarControl;

			if (car)
			{
				foreach (CarWindow window in car.windows)
				{
					if (window) window.DestroyIfFront();
				}
			}

			float linear = Mathf.Abs(player.parent_control.body_linear.z);
			// The car's forward speed pitched up 5 degrees, plus a push of 8 minus up to 1 pitched
			// up 20 degrees. At 10 m/s, 10 × 0.7 clamps to 1, so the push is 7; at 1 m/s it is 8 -
			// 0.7 = 7.3.
			player.physics.carLinearWhenStartExitWindow = player.parent_control.body_rot * (Quaternion.Euler(-5, 0, 0) * new Vector3(0, 0, linear));
			float subtract = Mathf.Clamp01(player.physics.carLinearWhenStartExitWindow.magnitude * 0.7f);
			player.physics.carLinearWhenStartExitWindow += player.parent_control.body_rot * (Quaternion.Euler(-20, 0, 0) * (Vector3.forward * (8f - subtract)));
		}
	}
}
