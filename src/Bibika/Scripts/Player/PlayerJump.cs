/*
 * Decides whether and how the player vaults an obstacle in front of them and drives the body
 * through that vault. TryDoJump stacks fourteen box probes up the player's front, picks a JumpType
 * from which probes are blocked, measures the obstacle face with two hand rays, and sends the type
 * to the animator. JumpAnimationStarted turns those measurements into small position offsets and
 * starts the jump state. UpdateJumping then applies the offsets over 30 calls and ends the jump
 * once the animator has left every jump state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class PlayerJump : MonoBehaviour
{
	public PlayerControl player;

	/// <summary>
	/// Filled by UpBoxCast with 14 probes, lowest first; the Try* methods read them by fixed index,
	/// so the count and order must stay in step with those ranges.
	/// </summary>
	List<BoxCast> boxCastsArr = new List<BoxCast>();
	public Quaternion useRotationWhenJump = Quaternion.identity;
	public Quaternion curRayCastRot = Quaternion.identity;
	Vector3 test_lhand;

	internal float beginJumpTime;

	/// <summary>
	/// One hit buffer shared by every BoxCast.Cast call; each cast overwrites the previous results
	/// and hits beyond 100 are dropped.
	/// </summary>
	static RaycastHit[] results = new RaycastHit[100];

	internal JumpType jumpType;

	/// <summary>
	/// Height correction from CalculateOffsetY, kept within -0.7..0.7 and copied into use_y_offset
	/// when the animation starts.
	/// </summary>
	private float difference_y_for_animation;
	private float use_y_offset_step;
	private float use_z_offset_step;

	[SerializeField]
	private float use_y_offset;
	[SerializeField]
	private float use_z_offset;
	[SerializeField]
	public int offset_step_count;

	private float maxY;

	float Y_offset;
	float Z_offset;

	internal bool isJumping = false;


	public bool isDebug = false;

	[Serializable]
	internal enum JumpType
	{
		None = 1,
		VeryLow = 2,//from 0 to 0.7
		Low = 3,//from 0.7 to 1.2
		Over = 4,//from 1.2 to 2
		Hide = 5, // >2
	}

	private static int id_Jump_Type = Animator.StringToHash("Jump_Type");

	private static int id_jump_none = Animator.StringToHash("Jump_None");
	private static int id_jump_move = Animator.StringToHash("Jump_Move");
	private static int id_jump_low = Animator.StringToHash("Jump_Low");
	private static int id_jump_medium = Animator.StringToHash("Jump_Medium");
	private static int id_jump_high = Animator.StringToHash("Jump_High");

	[Serializable]
	private struct BoxCast
	{
		public Vector3 pos;
		public Vector3 size;
		public Quaternion rot;
		public bool isCast;

		internal void DrawGizmos()
		{
			Color lastCol = Gizmos.color;

			Color col = isCast ? Color.red : Color.green;
			col.a = 0.4f;

			Gizmos.color = col;
			hGizmos.DrawCube(this.pos, this.rot, this.size);

			Gizmos.color = lastCol;
		}

		public void Cast(PlayerPhysics playerPhysics)
		{
			Vector3 half = this.size * 0.5f;
			// Sweeps only 0.1 forward along the box's own facing, so only geometry just in front
			// of the probe counts as blocking.
			int cnt = Physics.BoxCastNonAlloc(pos, half, this.rot * Vector3.forward, PlayerJump.results, this.rot, 0.1f);

			this.isCast = false;

			for (int i = 0; i < cnt; i++)
			{
				RaycastHit hit = results[i];

				if (hit.rigidbody == playerPhysics.player.body) continue;

				Control ctrl = hit.collider ? hit.collider.tryFindControl() : null;

				if (ctrl is PlayerControl) continue;

				// Written for every hit that is not this player, before the trigger test, so the
				// last such hit in the buffer decides the flag.
				playerPhysics.player.player_Jump.ObjectCar = ctrl is CarControl ? true : false;

				if (hit.collider && hit.collider.isTrigger) continue;

				this.isCast = true;
			}
		}
	}

	[FormerlySerializedAs("CanRestartJump")]
	public bool CanRestartJump_EventIfJumping;

	internal float Animtime;
	internal Vector3 rootAnimationOffset;

	bool rayCastFail;
	float distanceToRayPoint;
	internal bool ObjectCar;

	Vector3 cube_pos;
	Vector3 lastPlayerPos;

	public void TryDoJump()
	{
		// A jump already in progress blocks a new one unless the restart flag is set; SetStartAnim
		// clears that flag on every call.
		if ((isJumping && !CanRestartJump_EventIfJumping) || !this.player.isCanMove() || !this.player.AnimatorActive) return;

		// Order matters: the type needs fresh probes and the Y offset needs the type; CalcDir runs
		// last and may still replace the type with None or VeryLow.
		UpBoxCast();
		UpJumpType();

		CalculateOffsetY();

		CalcDir();

		player.animator.SetInteger(id_Jump_Type, (int)jumpType);
	}

	private void OnDrawGizmos()
	{
		if (!Application.isPlaying) return;

		hGizmos.DrawCube(this.test_lhand, this.player.body_rot, new Vector3(0.3f,0.3f,0.3f));
		foreach (BoxCast boxCast in boxCastsArr)
		{
			boxCast.DrawGizmos();
		}
	}

	internal void CalcDir()
	{
		if (jumpType == JumpType.VeryLow)
		{
			// VeryLow casts the hand rays at 0.2 above the body position, every other type at 0.7.
			Y_offset = 0.2f;
			Z_offset = 1.5f;
		}
		else
		{
			Y_offset = 0.7f;
			Z_offset = 0.1f;
		}

		curRayCastRot = player.body_rot;
		Vector3 dir = player.body_rot * Vector3.forward;

        {
			// Two rays 0.25 to either side of the body, each reaching 1 unit forward; both must
			// hit for the obstacle face to be measured.
			Ray lhandRay = new Ray(this.player.body_pos + player.body_rot * new Vector3(0.25f,Y_offset,0), dir);
			Ray rhandRay = new Ray(this.player.body_pos + player.body_rot * new Vector3(-0.25f, Y_offset, 0), dir);

			RaycastHit lhandHit;
			RaycastHit rhandHit;

			if (Physics.Raycast(lhandRay, out lhandHit, 1) && Physics.Raycast(rhandRay, out rhandHit, 1))
			{
				Debug.DrawLine(lhandRay.origin, lhandRay.GetPoint(lhandHit.distance), Color.blue);
				Debug.DrawLine(rhandRay.origin, rhandRay.GetPoint(rhandHit.distance), Color.red);

				Vector3 dirThisToLhand = lhandHit.point - rhandHit.point;

				dirThisToLhand.y = 0;

				dirThisToLhand = dirThisToLhand.normalized;

				// The left-minus-right vector runs along the face; flattened and turned -90
				// degrees about Y it points into the face, so the jump turns the body square to it
				// even when approached at an angle.
				Vector3 cur = Quaternion.Euler(0, -90, 0) * dirThisToLhand;

				this.curRayCastRot = Quaternion.LookRotation(cur);

				Vector3 dirNormalToPlane = Quaternion.Euler(0, 90, 0) * dirThisToLhand;
				Vector3 posBetweenTwoRayPoint = (lhandHit.point+ rhandHit.point) * 0.5f;

				// Horizontal distance only, so the height of the hit points does not affect the
				// forward offset.
				this.distanceToRayPoint= (nHelp.xz(this.player.body_pos)- nHelp.xz(posBetweenTwoRayPoint)).magnitude;
				Debug.DrawRay(posBetweenTwoRayPoint, dirNormalToPlane, Color.green);
				this.rayCastFail = false;

			}
            else
            {
				// With no face found, a standing player gets None and a moving one VeryLow,
				// overriding the probe result, and the forward offset is later worked out from
				// zero distance.
				this.distanceToRayPoint = 0;
				this.rayCastFail = true;
				if (!this.player.Move && rayCastFail) this.jumpType = JumpType.None;
				if (this.player.Move && rayCastFail) this.jumpType = JumpType.VeryLow;

				Debug.DrawRay(lhandRay.origin, lhandRay.direction, Color.blue);
				Debug.DrawRay(rhandRay.origin, rhandRay.direction, Color.red);
			}

		}
		
	}

	private void TryVeryLow()
	{
		// VeryLow needs probes 0 and 1 blocked and probes 3 to 8 all clear; probe 2 is not looked
		// at.
		for (int i = 0; i < 2; i++)
		{
			if (!boxCastsArr[i].isCast) return;
		}

		for (int i = 3; i <= 8; i++)
		{
			if (boxCastsArr[i].isCast) return;
		}

		this.jumpType = JumpType.VeryLow;
	}

	private void TryUseLow()
	{
		// Low needs probe 3 blocked and probes 5 to 8 clear.
		for (int i = 3; i < 4; i++)
		{
			if (!boxCastsArr[i].isCast) return;
		}

		for (int i = 5; i <= 8; i++)
		{
			if (boxCastsArr[i].isCast) return;
		}

		this.jumpType = JumpType.Low;
	}

	private void TryUseMedium()
	{
		// Over needs probe 5 blocked and probes 8 to 10 clear.
		for (int i = 5; i < 6; i++)
		{
			if (!boxCastsArr[i].isCast) return;
		}

		for (int i = 8; i < 11; i++)
		{
			if (boxCastsArr[i].isCast) return;
		}

		this.jumpType = JumpType.Over;
	}

	private void TryUseHi()
	{
		// Hide needs probes 6 and 7 blocked and probes 12 and 13 clear.
		for (int i = 6; i < 8; i++)
		{
			if (!boxCastsArr[i].isCast) return;
		}

		for (int i = 12; i < 14; i++)
		{
			if (boxCastsArr[i].isCast) return;
		}

		this.jumpType = JumpType.Hide;
	}

	private void CalculateOffsetY()
	{
		this.difference_y_for_animation = 0;
		if (jumpType == JumpType.None) return;

		// Takes the lowest probe that hit nothing. With an upright body, probe 4 sits 5 × 0.23 =
		// 1.15 above the body, so for Low the result is 1.15 - 1.2 = -0.05. When a car was hit,
		// the value stays 0.
		for (int i = 0; i < boxCastsArr.Count; i++)
		{
			BoxCast boxCast = boxCastsArr[i];
			if (jumpType == JumpType.Low && !boxCast.isCast && !ObjectCar)
			{
				this.difference_y_for_animation = boxCast.pos.y - this.player.body_pos.y - 1.2f;
				break;
			}

			if (jumpType == JumpType.Over && !boxCast.isCast && !ObjectCar)
			{
				this.difference_y_for_animation = boxCast.pos.y - this.player.body_pos.y - 1.63f;
				break;
			}

			if (jumpType == JumpType.Hide && !boxCast.isCast && !ObjectCar)
			{
				this.difference_y_for_animation = boxCast.pos.y - this.player.body_pos.y - 2.6f;
				break;
			}
		}

		this.difference_y_for_animation = Mathf.Clamp(this.difference_y_for_animation, -0.7f, .7f);
	}

	public void JumpAnimationStarted()
	{
		if (!player.isMale)
		{
			CachParticles.me.PlayAll(this.player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.WomanJumpSound);

		}

		if (player.isMale)
		{
			CachParticles.me.PlayAll(this.player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.HumanJumpSound);

		}

		// Emptying the list stops the gizmos from drawing the probes during the jump.
		boxCastsArr.Clear();
		useRotationWhenJump = curRayCastRot;
		this.SetStartAnim(true);

		this.use_y_offset = Mathf.Clamp(this.difference_y_for_animation,-0.7f,0.7f);
		// Stand-off kept from the face: 0.85 for Over, -0.08 for None and 0.28 otherwise.
		this.use_z_offset = this.jumpType == JumpType.Over ? 0.85f : 0.28f;

		if (this.jumpType == JumpType.None)
		{
			this.use_z_offset = -0.08f;
		}

		// Example: Over with the face 1.2 away gives 1.2 - 0.85 = 0.35 forward; with failed rays
		// the distance is 0, so Low gives -0.28, a small step back.
		this.use_z_offset = Mathf.Clamp(this.distanceToRayPoint-this.use_z_offset, -0.8f, 0.8f);

		this.offset_step_count = 30;

		// Spreads the offsets evenly over the 30 steps, e.g. 0.35 / 30 ≈ 0.0117 per call.
		this.use_y_offset_step = this.use_y_offset / this.offset_step_count;
		this.use_z_offset_step = this.use_z_offset / this.offset_step_count;

		this.rootAnimationOffset = Vector3.zero;

		// Resets the request so the animator does not retrigger the jump after entering it.
		this.player.animator.SetInteger(id_Jump_Type, 0);
	}

	private void UpJumpType()
	{
		// Tried from lowest to highest and stops at the first match, so an obstacle fitting
		// several patterns gets the lowest type.
		jumpType = JumpType.None;
		TryVeryLow();

		if (jumpType == JumpType.None)
		{
			TryUseLow();
		}
		if (jumpType == JumpType.None)
		{
			TryUseMedium();
		}
		if (jumpType == JumpType.None)
		{
			TryUseHi();
		}
	}

	private void UpBoxCast()
	{
		boxCastsArr.Clear();

		BoxCast boxCast = new BoxCast();

		// Starts 0.5 in front of the body; each probe is 0.22 tall with a 0.01 gap and is moved up
		// before it is cast, so probe i is centred (i + 1) × 0.23 up, from 0.23 for probe 0 to
		// 3.22 for probe 13.
		boxCast.pos = this.player.body_pos + this.player.body_rot * new Vector3(0, 0, 0.5f);
		boxCast.rot = this.player.body_rot;
		boxCast.size = new Vector3(0.35f, 0.22f, 1f);

		for (int i = 0; i < 14; i++)
		{
			boxCast.pos += this.player.body_rot * new Vector3(0, boxCast.size.y + 0.01f, 0);
			boxCast.Cast(this.player.physics);
			boxCastsArr.Add(boxCast);
		}
	}

	private bool isAnimatorNowJumping()
	{
		AnimatorStateInfo info0 = this.player.animator.GetCurrentAnimatorStateInfo(0);

		if (info0.shortNameHash == id_jump_none || info0.shortNameHash == id_jump_move ||
			info0.shortNameHash == id_jump_low || info0.shortNameHash == id_jump_medium ||
			info0.shortNameHash == id_jump_high)
		{
			return true;
		}

		// Also checking the next state counts a transition into a jump state as jumping, so
		// UpdateJumping does not end the jump while the animator is still blending into it.
		AnimatorStateInfo info1 = this.player.animator.GetNextAnimatorStateInfo(0);

		if (info1.shortNameHash == id_jump_none || info1.shortNameHash == id_jump_move ||
			info1.shortNameHash == id_jump_low || info1.shortNameHash == id_jump_medium ||
			info1.shortNameHash == id_jump_high)
		{
			return true;
		}

		return false;
	}

	internal void SetStartAnim(bool setStart)
	{
		// Without an active animator a jump cannot start, because nothing would later end it.
		if (!player.AnimatorActive) setStart = false;
		if (this.isDebug) Debug.Log("SetStartAnim " + setStart);
		CanRestartJump_EventIfJumping = false;

		this.isJumping = setStart;

		if (this.isJumping) this.beginJumpTime = nTime.Game;
		else if (player.AnimatorActive) this.player.animator.SetInteger(id_Jump_Type, 0);

		// Gravity is off during the jump so the scripted offsets and the animation alone decide
		// the height.
		this.player.body.useGravity = !this.isJumping;

		// Lowers the capsule foot offset to 0 while jumping and restores 0.2 afterwards.
		this.player.physics.capsule.footOffsetY = this.isJumping ? 0 : 0.2f;
		this.player.physics.capsule.totalSize = 1f;

		if (this.isDebug) Time.timeScale = 0.1f;    
    }

	public void EndJump()
	{
		if (this.isJumping) SetStartAnim(false);
	}

	internal void UpdateJumping()
	{
		if(isDebug)
        {
			float y = player.tr_view.position.y;
			if (y > this.maxY)
			{
				this.maxY = y;
			}
		}

		// Clearing the linear velocity each call keeps physics from moving the body during the
		// jump.
		this.player.body_linearW = Vector3.zero;
		// Turns the body 10% of the remaining angle toward the face direction per call, so the
		// turn eases in rather than snapping.
		this.player.body_rot = Quaternion.Slerp(this.player.body_rot, this.useRotationWhenJump, 0.1f);

		if (this.offset_step_count>0)
		{
			this.offset_step_count--;
			this.player.body_pos += this.player.body_rot * new Vector3(0, this.use_y_offset_step, this.use_z_offset_step);
		}

		// Late in a jump that is not None, the body also creeps forward by 0.0021 per call.
		if (nTime.GameThisFrame - this.beginJumpTime > 1600 && this.jumpType != JumpType.None)
		{
			this.player.body_pos += (this.player.body_rot * new Vector3(0, 0, 0.0021f));
		}

		if (!isAnimatorNowJumping())
		{
			EndJump();
		}
	}


}
