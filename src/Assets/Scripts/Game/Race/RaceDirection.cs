/*
 * A race checkpoint marker. The static Init finds every marker under a track, orders them by
 * distance along the track and links them into a ring with only the first one active. A marker is
 * taken when the user enters its trigger or when Race progress passes its distToStart. Taking it
 * hides it, activates the next one, plays particles, calls takeCallBack and marks its spawn point.
 * While active, the marker turns an arrow toward the camera and the next checkpoint.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RaceDirection : MonoBehaviour {

	public delegate void TakeCallBack(RaceDirection dir);
	public ParticleSystem TakeParticles;
	internal RaceDirection next;
	public float distToStart;
	public float distToFinish;
	public Transform nextPosMiniMapIcon;
	
	private bool isSprint;
	internal TakeCallBack takeCallBack;

	internal static RaceDirection[] arr;
	private static float trassaDist;
	public Transform lookAtCam;
	public Transform rotByDirection;
	public Transform lookAt_Test;
	internal RaceDirectionPoints racePoints;
	public RaceSpawnPoint ourPoint;

	private void Awake() {
		ourPoint.enabled = false;
		ourPoint.thisDirection = this;
		ourPoint.DisableGraphics();
	}

	private void Start() {
		RaycastHit hit;
		// Casts down from 5 above, over 10, against the static layer only. The marker snaps to 0.1
		// below the hit only when the ground is within 5; otherwise it stays put and a log line is
		// written.
		if (Physics.Raycast(new Ray(transform.position + new Vector3(0, 5, 0), Vector3.down), out hit, 10, 1 << hPhysics.layerStatic)) {
			float raycastDist = (hit.point - transform.position).magnitude;
			if (raycastDist < 5) {
				transform.position = hit.point - new Vector3(0, 0.1f, 0);
			} else {
				Debug.Log("Dist to ray cast for RaceDirection very far: " + raycastDist, this);
			}
		}
	}

	internal static void Init(AI_Trassa setTrassa) {
		arr = setTrassa.GetComponentsInChildren<RaceDirection>();
		trassaDist = setTrassa.all_dist;

		if (arr.Length == 0) {
			return;
		}

		AI_TrassaBlocks blocks  = setTrassa.blocks;
		foreach(var p in arr) {
			p.isSprint = setTrassa.isSprint();
			// Distance along the track is measured from the XZ position alone, so height does not
			// affect the order.
			p.distToStart = blocks.GetDistByPos(nHelp.xz(p.transform.position));
		}
		System.Array.Sort(arr, (a,b) => a.distToStart < b.distToStart ? -1 : 1);
		arr[0].gameObject.SetActive(true);

		// prev starts at the last element, so the first pass sets last.next = first and closes the
		// ring. SetActive(i == 0) leaves only the first marker active.
		RaceDirection prev = arr[arr.Length - 1];
		for (int i = 0; i < arr.Length; i++) {
			prev.SetNext(arr[i]);
			prev = arr[i];
			prev.gameObject.SetActive(i == 0);
		}
	}

	private void OnTriggerEnter(Collider coll) {
		// While the spawn point component is enabled, this is skipped;
		// RaceSpawnPoint.OnTriggerEnter forwards to TriggerEnter instead.
		if (ourPoint.enabled) {
			return;
		}
		TriggerEnter(coll);
	}

	internal void TriggerEnter(Collider coll) {
		if (hPhysics.TryGetHandleInput_FromUser(coll)) {
			TakeIt();
		}
	}

	private void Update() {
		if (Race.cur) {
			// A marker the player's progress has already passed is taken without a trigger.
			if (Race.complite_player > this.distToStart) {
				TakeIt();
			}
		}
		UpdateDirection();
	}

	private void UpdateDirection() {
		lookAtCam.LookAt(hCamera.firstCamPos);

		Transform lookAtPoint = next ? next.transform : lookAt_Test;
		if (!lookAtPoint) {
			rotByDirection.gameObject.SetActive(false);
			return;
		} else {
			rotByDirection.gameObject.SetActive(true);
		}

		// e1 points from this marker to the camera and e2 from the next point back to this one.
		// The arrow is rolled by the angle between them, signed by the cross product. Example:
		// with the camera on the far side of the marker from the next point, the two vectors
		// match, giving angle 0 and an unrotated arrow.
		Vector2 e1xz = nHelp.xz(hCamera.firstCamPos - this.transform.position).normalized,
				e2xz = nHelp.xz(this.transform.position - lookAtPoint.transform.position).normalized;
		float angZ = Vector2.Angle(e1xz, e2xz);
		if (nHelp.Cross(e1xz, e2xz) > 0) {
			angZ = -angZ;
		}
		rotByDirection.localRotation = Quaternion.Euler(0, 0, angZ);
	}

	private void TakeIt() {
		if (next) {
			// When the next marker lies behind this one, the lap is wrapping. Every marker gets
			// all_dist added so distances keep growing. Example: all_dist 1000, this at 950, next
			// at 20; after the shift, next is at 1020.
			if (next.distToStart < distToStart) {
				foreach (var d in arr) {
					d.distToStart += Race.cur.trassa_select.all_dist;
				}
			}

			// Past all_dist × lap_count the race is over, so the next marker is not activated and
			// the current point is cleared.
			if (Race.cur && next.distToStart > Race.cur.trassa_select.all_dist * Race.cur.trassa_select.lap_count) {
				if (racePoints) {
					racePoints.curPoint = null;
				}
			} else {
				next.gameObject.SetActive(true);
			}
		}
		this.gameObject.SetActive(false);
		
		if (TakeParticles != null && !NetManager.isServer) {
			CachParticles.me.PlayAll(transform, TakeParticles.gameObject);
		}

		if (takeCallBack != null) {
			takeCallBack(this);
		}

		if (ourPoint) {
			// isIgnoreChecks is true, so the spawn point becomes lastSpawnPoint without its order
			// checks.
			ourPoint.TakeIt(true);
		}
	}

	private void OnEnable() {
		if (Race.cur) {
			// On the final lap or a sprint, once the player's current-lap progress is past the
			// next marker, the marker's forward axis is set along the flat vector from the finish
			// to this marker.
			if (Race.isFinalLap || isSprint) {
				if (Race.complite_player_CurLap > next.distToStart) {
					Vector3 finishPos = Race.cur.trassa_select.finish_id.transform.position;
					Vector3 finishRot = nHelp.Mul(transform.position - finishPos, new Vector3(1, 0, 1)).normalized;
					transform.rotation = nQuat.FromAxes(Vector3.Cross(Vector3.up, finishRot), Vector3.up, finishRot);
				}
			}
		}
		// The minimap icon shows only when there is a next point, and sits on that point's pose.
		nextPosMiniMapIcon.gameObject.SetActive(next);
		if (next) {
			nHelp.SetPosRotFrom(nextPosMiniMapIcon.transform, next.transform);
		}
		if (racePoints) {
			racePoints.curPoint = this;
		}
	}

	internal void SetNext(RaceDirection setNext) {
		next = setNext;
		if (next) {
			// Faces the marker along the flat direction to the next point; height differences are
			// dropped.
			Vector3 dir = nHelp.xYz(next.transform.position - this.transform.position, 0).normalized;
			transform.rotation = Quaternion.LookRotation(dir);
		}
	}
}
