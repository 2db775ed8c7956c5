/*
 * Runs one checkpoint race mission. Awake builds the checkpoint chain, places the user's car at a
 * start pose and hooks the finish to the win animation. Update then does two checks each frame.
 * One fails the mission if the user moves away from the finish for too long. The other updates
 * shared static respawn state that isNeedShowTipForRespaum reads.
 */
using UnityEngine;

public class Race2 : MissionBase {

	//----- data
	public RaceDirectionPoints racePoints;

	/// <summary>
	/// Starts very large so the first CheckGoOut call always records a new best distance.
	/// </summary>
	private float lastMinDist2Finish = 9999999f;
	/// <summary>
	/// Time at which the current unbroken run of "needs respawn" results began, or 0 when none is
	/// running. SetNeedRespaum sets it only when it was 0, so it keeps the earliest frame.
	/// </summary>
	private static float needRespaumTime_OutOfRaceBox = 0;
	private static float lastTimeCheckRespaumTime = 0;
	private float timeNoMoveToFinish;
	/// <summary>
	/// True only while checks are still arriving (the last one was under 300 ago) and the need has
	/// lasted over 1500. A flag raised once and never checked again does not keep the tip shown.
	/// </summary>
	internal static bool isNeedShowTipForRespaum { get {
			return needRespaumTime_OutOfRaceBox > 0
				&& lastTimeCheckRespaumTime > 0
				&& nTime.GameThisFrame - lastTimeCheckRespaumTime < 300
				&& nTime.GameThisFrame - needRespaumTime_OutOfRaceBox > 1500;
		}
	}
	private float initTime;

	public void Awake() {
		racePoints = GetComponent<RaceDirectionPoints>();
		// Init must run before ActivateFirstPoint, because Init is what sets curPoint.
		racePoints.Init();
		racePoints.ActivateFirstPoint();

		SetUserCarToFirstPos_InEditorOnly();

		FadeUI.me.SetFade(false,1,1);

		// A win pays the event's WinCoins into the complete animation.
		racePoints.FinishCallBack = delegate() {
			int coins = eventDataItem.WinCoins;
			PlayCompliteAnimation(coins);
		};

		// Respawn checks and the respawn button both measure their start-up delays from this time.
		initTime = nTime.GameThisFrame;
	}
	protected override void OnDestroy() {
		base.OnDestroy();

		// If the user's current control is a CarControl, calls WakeUpBody on it when the mission
		// object goes away.
		if (InputControl.firstUser) {
			(InputControl.firstUser.currentOrParent as CarControl)?.WakeUpBody();
		}
	}


	private void SetUserCarToFirstPos_InEditorOnly() {
		// Picks a random start pose, detaches the player from any parent control, clears cars
		// within 150 of that pose and takes a car for the user. If canUseCars is non-empty, the
		// car must be one random entry from it; otherwise any car will do.
		StartPoses.Item startPos = GetComponent<StartPoses>().GetRandomPosRot();

		PlayerControl pl = InputControl.firstUser.currentPlayer;
		if (pl && pl.parent_control) {
			pl.SetParentControl(null);
		}
		Race.RemovePlayerCarIfGivedAtuomaticly();
		ControlArray.RemoveCarsNear(startPos.pos, 150, false);
		var useCar = racePoints.canUseCars.isEmpty() ? null : racePoints.canUseCars.GetRandom();

		Control control = Race.GetOrCreateCarForUser(ctrl => useCar == null || ctrl == useCar);
		CarControl car = control as CarControl;
		if (car) {
			// Cars are placed with Align; any other control type is set directly to the pose.
			car.Align(startPos.pos, Quaternion.Euler(startPos.rot), 3);
		} else {
			control.SetPosAndRot(startPos.pos, Quaternion.Euler(startPos.rot));
		}

		Cam.me.ResetRotation(control.body.rotation);
	}
	private void Update() {
		Control control = InputControl.firstUser.currentOrParent;
		// With no control, the world origin is used as the position.
		CheckGoOut(control ? control.body_pos : Vector3.zero);
		// Respawn checks wait until 2000 after Awake.
		if (racePoints.useRespaum && nTime.GameThisFrame - initTime > 2000) {
			CheckForRespaum(InputControl.firstUser.currentOrParent as CarControl, racePoints);
		}
	}

	/// <summary>
	/// Reports a need for respawn when there is no car (this clears it), when the car is flying, or
	/// when more than two wheels report contact with isGetPhMatFromPhMatByTriganleIndex set. If the
	/// points are missing or respawn is off, the need is cleared.
	/// </summary>
	internal static void CheckForRespaum(CarControl car, RaceDirectionPoints points) {
		//----- box reset to point
		if (!car) {
			SetNeedRespaum(false);
			return;
		}
		if (car.ph_car.is_fly) {
			SetNeedRespaum(true);
			return;
		}
		if (points && points.useRespaum) {
			//---- не оторвался ли от земли
			int levTakeGround = 0;
			foreach (CarWheel wheel in car.wheels) {
				ContactInfo ci = wheel.ph_wheel.contactInfo;
				if (ci.isInContact
					&& ci.isGetPhMatFromPhMatByTriganleIndex
				) {
					levTakeGround++;
				}
			}
			SetNeedRespaum(levTakeGround > 2);
		} else {
			SetNeedRespaum(false);
		}
	}

	private static void SetNeedRespaum(bool setNeed) {
		// Each call counts as a fresh check, so isNeedShowTipForRespaum can tell when checks have
		// stopped.
		lastTimeCheckRespaumTime = nTime.GameThisFrame;
		if (setNeed) {
			if (needRespaumTime_OutOfRaceBox < 1) {
				needRespaumTime_OutOfRaceBox = nTime.GameThisFrame;
			}
		} else {
			needRespaumTime_OutOfRaceBox = 0;
		}
	}

	/// <summary>
	/// Fails the mission once the user has been over 90 farther from the finish than their best
	/// distance, with the timer started more than 10000 earlier. The timer resets only when a new
	/// best is reached. Example: best 500, then 595 starts the timer; dropping back to 560 does not
	/// reset it; still being above 590 after 10000 fails the mission.
	/// </summary>
	private void CheckGoOut(Vector3 playerPos) {
		float thisDist = racePoints.GetDistToFinish(playerPos);
		if (thisDist <= lastMinDist2Finish) {
			lastMinDist2Finish = thisDist;
			timeNoMoveToFinish = 0;
		} else if (thisDist > lastMinDist2Finish && (thisDist - lastMinDist2Finish) > 90) {
			if (timeNoMoveToFinish < 1) {
				timeNoMoveToFinish = nTime.GameThisFrame;
			} else {
				if (nTime.GameThisFrame - timeNoMoveToFinish > 10000) {
					PlayFail();
				}
			}
		}
	}

	internal override bool canShowRespaumBut() {
		// The initTime > 1 test stops the button from showing before Awake has recorded a start
		// time.
		return initTime > 1 && nTime.GameThisFrame - initTime > 1000;
	}
}
