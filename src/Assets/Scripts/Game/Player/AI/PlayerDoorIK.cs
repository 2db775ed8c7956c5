/*
 * Drives a car door's yaw over fixed steps toward open (50 degrees) or closed, while acting as an
 * IK target for the player's hand at the door handle. SetOpenDoor sets the state, registers this
 * component with the left or right hand IK, and runs one step immediately. FixedUpdate then
 * advances the yaw along a speed curve until the door reaches its limit, the player walks away or
 * moves, or both door parts are destroyed. makeUnused is the single teardown path: it removes the
 * hand targets and clears the door references.
 */
using UnityEngine;

public class PlayerDoorIK : TargetIK
{
	public const float open_ange = 50f;
	
	public enum State {
		Unused,
		OpenDoor,
		CloseDoor
	}
	
	State state;
	CarDetail detail;
	CarDoor door;
	public PlayerControl player;
	/// <summary>
	/// Set by NowExitFromCar; while it is true the hands are not attached to the door and a jump
	/// exit uses its own speed curve.
	/// </summary>
	bool now_exist_from_car;
	float start_time;
	bool use_handle_close;
	static int inn;

	void OnDisable()
	{
		state = State.Unused;
		detail = null;
		door = null;
		now_exist_from_car = false;
		use_handle_close = false;
	}

	internal State GetCurState() { return state;}
	
	internal void Init(PlayerControl setPlayer)
	{
		player = setPlayer;
	}
	
	public override Vector3 GetPosToIK()
	{
		if(!door) Debug.Log("Upsss, door is null");
		// While the player is seated (parent_control set), the hand goes to the close handle
		// instead of the outer handle.
		if(!use_handle_close) return door.GetHandlePos();
		return door.GetHandleClose();
	}

	void FixedUpdate()
	{
		if (state == State.Unused)
		{
			enabled = false;
			return;
		}
		
		if (detail.first.is_destroy && detail.second.is_destroy)
		{
			makeUnused();
			return;
		}

		// this variator : my humane movement to door
		// Or now just 0..1 for test
		float generelAlpha = System.Math.Min(1f, (nTime.GameThisFrame - start_time) / 1000f);
		
		if(CheckDistFail(generelAlpha)) return;
		
		// The curve value is added to or taken from the yaw on every fixed step, so it acts as a
		// per-step speed, not as a target angle.
		float spd = GetCurveSpeed().Evaluate(generelAlpha);
		
		// current Yaw from 0 to limmit (50)
		float yaw = System.Math.Abs(detail.GetYaw());
		
		if (state == State.OpenDoor)
		{
			if (yaw < open_ange)
			{
				yaw += spd;
			}

			if (yaw >= open_ange)
			{
				makeUnused();
				return;
			}
		}
		else if (state == State.CloseDoor)
		{
			yaw -= spd;

			// Below 1 degree the door snaps shut at yaw 0, plays the close sound and is fixed in
			// place before the state is released.
			if (yaw <= 1f)
			{
				CachParticles.me.PlayAll(detail.transform.position, Quaternion.identity, CarData.me.car_sound.CloseDoorCarSound);
				detail.SetYaw(0f);
				detail.Fix(false);
				makeUnused();
				return;
			}
		}

		// apply for future "Phus"
		detail.SetYaw(door.is_left ? yaw : -yaw);
	}

	AnimationCurve GetCurveSpeed()
	{
		if (now_exist_from_car && player.enterTo.exitType == PlayerEnterTo.CarExitType.CarExit_Jump)
		{
			return CarData.me.speed_open_door_when_jump;
		}
		return CarData.me.speed_open_door;
	}
	
	bool CheckDistFail(float startAlpha)
	{
		// A seated player (parent_control set) never breaks contact.
		if(player.parent_control) return false;
		
		bool move = player.input && (System.Math.Max(System.Math.Abs(player.input.buts.GetHorizontal()), System.Math.Abs(player.input.buts.GetVertical())) >= 0.1);
		Vector3 pos = GetPosToIK();
		// Contact breaks on any stick input of 0.1 or more on either axis, on a horizontal
		// distance of 1.5 or more from the handle, or when the player is ragdolled.
		bool dist_fail = move || Vector2.Distance(player.body_pos.xz(), pos.xz()) >= 1.5f || player.ragdoll.isRagdolled ;

		// lose door
		if (dist_fail)
		{
			makeUnused();
			player.enterTo.ResetInterTo();
		}

		return dist_fail;
	}

	internal void makeUnused()
	{
		if (state == State.Unused) return;
		// A closing door that is already nearly shut is fixed here as well, so an interrupted
		// close does not leave it loose.
		if (state == State.CloseDoor &&  detail && !detail.first.is_destroy && System.Math.Abs(detail.GetYaw()) < 1f)
		{
			detail.Fix(false);
		}

		// Dont forget remove ik component to this door!
		player.player_ik.ik_hand_left.RemoveTarget(this);
		player.player_ik.ik_hand_right.RemoveTarget(this);
		door = null;
		detail = null;
		state = State.Unused;
		enabled = false;
		now_exist_from_car = false;
	}

	internal void SetOpenDoor(CarDoor carDoor, bool need_to_be_open = false)
	{
		if(NetManager.lastWasServer) return;
		
		// fix local activ old door first
		makeUnused();

		// makeUnused has just cleared the state, so the state set here always takes effect.
		state = need_to_be_open == true ? State.OpenDoor : State.CloseDoor;
		enabled = true;
		door = carDoor ? carDoor.GetComponent<CarDoor>() : null;
		detail = door ? door.GetComponent<CarDetail>() : null;

		// if closed
		bool isCloseOpenDoor = state == State.OpenDoor && (!door || door.isOpened());
		// Gives up when there is no detail, when both parts are destroyed, or when asked to open a
		// door that is already open or missing.
		if (!detail || (detail.first.is_destroy && detail.second.is_destroy) || isCloseOpenDoor)
		{
			makeUnused();
			return;
		}

		if (!detail.isOnCar)
		{
			return;
		}
		
		detail.ForceDetachSecond();
		// Decided once per call: if the player is seated, the close handle is used for the whole
		// motion.
		use_handle_close = player.parent_control;
		
		// Add IK to this door, for dynamic hand pos change
		if (!now_exist_from_car)
		{
			if (door && door.is_left)
			{
				player.player_ik.ik_hand_left.AddTarget(this);
			}
			else
			{
				player.player_ik.ik_hand_right.AddTarget(this);
			}
		}

		PlaySoundOpenDoorIfneed();
		start_time = nTime.GameThisFrame;
		// Runs the first step right away, so the door starts moving in this frame instead of
		// waiting for the next fixed step.
		FixedUpdate(); // for immediate open before fixedDeltaTime
	}

	public void PlaySoundOpenDoorIfneed()
	{
		// The open sound plays only if the door starts from nearly shut (under 1 degree).
		if (System.Math.Abs(detail.GetYaw()) < 1f)
		{
			CachParticles.me.PlayAll(detail.transform.position, Quaternion.identity, CarData.me.car_sound.OpenDoorCarSound);
			CarControl cc = door ? door.GetComponentInParent<CarControl>() : null;
			if (cc && cc.sound)
			{
				cc.sound.SetEnableSignalSoundIfNeed();
			}
		}
	}

	public void NowExitFromCar(CarDoor nearDoor)
	{
		if (now_exist_from_car) return;
		
		// currently we don't use door for this type exit
		if (player.enterTo.exitType == PlayerEnterTo.CarExitType.Exit_FromWindow) return;
		// makeUnused clears now_exist_from_car, so the flag is set after it. SetOpenDoor's own
		// makeUnused then finds the state already Unused and returns early, which keeps the flag.
		makeUnused();
		now_exist_from_car = true;
		SetOpenDoor(nearDoor, true);
	}
}
