/*
 * Animates a forklift's mast pitch and fork height, and keeps them in sync over the network. Local
 * input comes from mouse scroll or the SetTarget* methods. Targets are clamped, small changes are
 * ignored, and sends to the server through NetCarForkLift are throttled to one per 100 ms per
 * channel. Any throttled send is retried from Update. FixedUpdate takes the networked values when
 * a NetCarForkLift is linked, and the local targets otherwise. It steps the current values toward
 * them and writes them to the transforms. The server spawns the network object in Start, and
 * online clients look it up in OnEnable.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class CarSystem_ForkLift : MonoBehaviour
{
	public static float minPos = -0.2f;
	public static float maxPos = 3.0f;
	public static float maxAngle = 9f;

	public Transform rootPitch;
	public Transform move;
	public Transform liftMove;
	public float moveSpeed = 0.1f;
	public float rotSpeed = 0.1f;
	public float liftMoveMul = .6f;
	public float liftMoveOverVal = 1;
	public float targetPos;
	public float targetRot;
	public float curPos;
	public float curRot;
	Vector3 liftMoveBasePos;
	internal NetCarForkLift netForkLift;
	CarControl car;

	void Awake()
	{
		liftMoveBasePos = liftMove.localPosition;

		car = GetComponentInParent<CarControl>();
	}

	void Start()
	{
		if (NetManager.isServer)
		{
			netForkLift = Instantiate(NetManager.me.netCarForkLift);
			netForkLift.carGo = GetComponent<CarControl>().net_control.gameObject;
			NetworkServer.Spawn(netForkLift.gameObject);
		}

		// Unity runs OnEnable before Start, so this repeats the client lookup and the snap reset
		// after Start.
		OnEnable();
	}

	void OnDisable()
	{
		if (netForkLift && netForkLift.forkLift == this)
		{
			netForkLift.forkLift = null;
		}
		netForkLift = null;
	}

	void OnEnable()
	{

		if (car && car.net_control && NetManager.isOnlineClient && !netForkLift)
		{
			NetCarForkLift.TryFindForThisForkLift(this, car);
		}

		// Makes the next FixedUpdate jump straight to the target instead of sliding from a stale
		// value.
		wasInitedCurPosRot = false;
	}

	bool wasInitedCurPosRot;

	void FixedUpdate()
	{
		var setCurPos = targetPos;
		var setCurRot = targetRot;

		if (netForkLift)
		{
			setCurPos = (float)netForkLift.pos;
			setCurRot = (float)netForkLift.rot;
		}

		if (wasInitedCurPosRot)
		{
			curPos = nuBase.FloatStep(curPos, setCurPos, moveSpeed, 0);
			curRot = nuBase.FloatStep(curRot, setCurRot, rotSpeed, 0);
		}
		else
		{
			curPos = setCurPos;
			curRot = setCurRot;
			wasInitedCurPosRot = true;
		}

		rootPitch.localRotation = Quaternion.Euler(-curRot, 0, 0);
		move.localPosition = new Vector3(0, curPos, 0);
		// The inner section starts rising only after the forks pass liftMoveOverVal. With a curPos
		// of 2, an over-value of 1 and a multiplier of 0.6, it sits 0.6 above its base.
		if (curPos > liftMoveOverVal)
		{
			liftMove.localPosition = liftMoveBasePos + new Vector3(0, (curPos - liftMoveOverVal) * liftMoveMul, 0);
		}
		else
		{
			liftMove.localPosition = liftMoveBasePos;
		}
	}

	void Update()
	{
		// Only clients send targets or read mouse input.
		if (NetManager.lastWasServer)
			return;

		if (pendingPos && netForkLift && netForkLift.hasAuthority)
			SendPos();

		if (pendingRot && netForkLift && netForkLift.hasAuthority)
			SendRot();

		if (!Touchs.me && Input.mousePresent)
		{
			var user = InputControl.firstUser;
			if (user && user.currentOrParent == car)
			{
				SetTargetPos(targetPos + Input.mouseScrollDelta.y * 0.1f);
				SetTargetRot(targetRot + Input.mouseScrollDelta.x * 0.2f);
			}
		}
	}

	float lastTimeSend;
	float lastTimeSendRot;
	bool pendingPos;
	bool pendingRot;

	internal void SetTargetRot(float setRot)
	{
		var wasForkLiftRot = targetRot;

		// Pitch is clamped to the range 0 to maxAngle, which is 9. A change under 0.5 is undone,
		// so going from 3.0 to 3.3 leaves the target at 3.0 and sends nothing.
		targetRot = Mathf.Clamp(setRot, 0, maxAngle);

		if (Mathf.Abs(wasForkLiftRot - targetRot) < 0.5f)
		{
			//Значимых изменений нет 
			targetRot = wasForkLiftRot;
			return;
		}

		if (netForkLift && netForkLift.hasAuthority)
			SendRot();
	}

	// Sends the target to the server, or, within 100 ms of the last send, keeps it for Update to send.
	void SendRot()
	{
		pendingRot = nTime.GameThisFrame - lastTimeSendRot <= 100;
		if (pendingRot)
			return;
		lastTimeSendRot = nTime.GameThisFrame;
		netForkLift.Cmd_ForkLiftRot((Half)targetRot);
	}

	internal void SetTargetPos(float setPos)
	{
		var wasForkLiftPos = targetPos;

		// Height is clamped to the range minPos to maxPos, -0.2 to 3.0. Changes under 0.01 are
		// reverted and not sent.
		targetPos = Mathf.Clamp(setPos, minPos, maxPos);

		if (Mathf.Abs(wasForkLiftPos - targetPos) < 0.01f)
		{
			//Значимых изменений нет 
			targetPos = wasForkLiftPos;
			return;
		}

		if (netForkLift && netForkLift.hasAuthority)
			SendPos();
	}

	/// <summary>
	/// Uses the same 100 ms throttle and pending retry as SendRot, with its own timer, and sends
	/// the value as a Half.
	/// </summary>
	void SendPos()
	{
		pendingPos = nTime.GameThisFrame - lastTimeSend <= 100;
		if (pendingPos)
			return;
		lastTimeSend = nTime.GameThisFrame;
		netForkLift.Cmd_ForkLiftPos((Half)targetPos);
	}
}
