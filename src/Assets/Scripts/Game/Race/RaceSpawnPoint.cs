/*
 * A respawn marker. Within its RaceDirectionPoints it records the last spawn point taken in a
 * valid order. A spawn point owned by a RaceDirection forwards its trigger to that direction. A
 * standalone one is taken on user entry when the component is enabled.
 */
using UnityEngine;

public class RaceSpawnPoint : MonoBehaviour {

	internal RaceDirectionPoints racePoints;
	internal Quaternion spawnRot;
	private bool rotInited;

	internal RaceDirection thisDirection;
	
	void Start() {
		// Outside the editor and debug builds, the mesh is always hidden.
		if (!Application.isEditor && !Debug.isDebugBuild) {
			DisableGraphics();
		}
	}

	internal void Init(RaceDirectionPoints setPoints, bool useSpawn, RaceSpawnPoint copyFrom = null) {
		racePoints = setPoints;
		rotInited = true;
		// Lap clones copy the original's spawn rotation once that has been set. Otherwise the
		// marker's own current rotation is used.
		if (copyFrom && copyFrom.rotInited) {
			spawnRot = copyFrom.spawnRot;
		} else {
			spawnRot = transform.rotation;
		}
		this.enabled = useSpawn;
	}

	internal void DisableGraphics() {
		GetComponent<MeshRenderer>().enabled = false;
	}

	private void OnTriggerEnter(Collider coll) {
		if (thisDirection) {
			thisDirection.TriggerEnter(coll);
			return;
		}

		if (!this.enabled) {
			return;
		}

		if (hPhysics.TryGetHandleInput_FromUser(coll)) {
			TakeIt(false);
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Without isIgnoreChecks, the point is rejected in three cases: there is no current
	/// checkpoint, its sibling index is below the last spawn point's, or it is above the current
	/// checkpoint's. Example: with the last spawn point at sibling index 4, a point at index 3 is
	/// ignored.
	/// </summary>
	internal void TakeIt(bool isIgnoreChecks) {
		Debug.Log("TakeSpawnPoint, isIgnoreChecks " + isIgnoreChecks, gameObject);

		if (!isIgnoreChecks) {
			if (!racePoints.curPoint) {
				return;
			}
			//----- last взят, а тут тот что даже до него еще не был
			if (racePoints.lastSpawnPoint && transform.GetSiblingIndex() < racePoints.lastSpawnPoint.transform.GetSiblingIndex()) {
				return;
			}
			//----- взяли кусочек за которым должен быть другой (подлетели издалека к ближнему)
			if (transform.GetSiblingIndex() > racePoints.curPoint.transform.GetSiblingIndex()) {
				return;
			}
		}
		
		if (racePoints) {
			racePoints.lastSpawnPoint = this;
		}
	}
}
