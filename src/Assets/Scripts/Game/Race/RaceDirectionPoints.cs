/*
 * Holds one race's checkpoint chain, built from child RaceDirection objects. Init wires the spawn
 * points, links the base points in hierarchy order and sums the distances between them. It then
 * clones the base points for extra laps and fills in each point's remaining distance. TakePoint is
 * the callback every point calls. It advances curPoint, counts laps and fires the lap and finish
 * callbacks. Sprint and respawn flags and prefab links also round-trip through XML, and enabled
 * instances are listed in the static instances.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public class RaceDirectionPoints : MonoBehaviour {

	//----- data
	internal delegate void CallBack();
	internal delegate void CallBackTakePoint(RaceDirection point);
	public bool isSprint;
	public float dist;
	public float distWithLaps;
	public List<RaceDirection> additionalLapsPoints = new List<RaceDirection>();
	internal int lapsCount = 1;
	internal RaceDirection[] basePoints;
	internal bool isFinish;
	internal int lapsComplite;
	private int takedPointsCount;
	internal RaceDirection curPoint;
	private StartPoses.Item loadPos;
	internal CallBack FinishCallBack;
	internal CallBack LapsCompliteCallBack;
	internal CallBackTakePoint TakePointCallBack;
	internal PrefabLinks prefabLinks;
	public bool useRespaum;
	public bool dontUseOnline;
	public List<CarControl> canUseCars = new List<CarControl>();
	internal RaceSpawnPoint lastSpawnPoint;

	internal static List<RaceDirectionPoints> instances = new List<RaceDirectionPoints>();
	/// <summary>
	/// After the finish curPoint is null, so the last base point's position is used instead.
	/// </summary>
	public Vector3 curPointPos { get { return curPoint == null ? basePoints.Last().transform.position : curPoint.transform.position; } }

	/// <summary>
	/// Destroys the extra-lap clones, unlinks the last base point and recomputes remaining
	/// distances for a single pass.
	/// </summary>
	private void RemoveAdditionalPoints() {
		if (additionalLapsPoints.isEmpty()) {
			return;
		}
		lapsCount = 0;
		distWithLaps = dist;
		for (int i = 0; i < additionalLapsPoints.Count; i++) {
			Destroy(additionalLapsPoints[i].gameObject);
		}
		additionalLapsPoints.Clear();
		if (basePoints.Length > 0) {
			basePoints.Last().SetNext(null);
		}
		CaclDist2Finish();
	}

	private void OnEnable() {
		instances.AddIfNotExits(this);
	}
	private void OnDisable() {
		instances.Remove(this);
	}

	/// <summary>
	/// Remaining path distance is the straight-line gap to the current point plus that point's
	/// distToFinish. Example: 30 away from a point with distToFinish 400 gives 430. With no current
	/// point it returns 0.
	/// </summary>
	internal float GetDistToFinish(Vector3 pos) {
		if (curPoint == null) {
			return 0;
		} else {
			float dist = (curPoint.transform.position - pos).magnitude;
			return curPoint.distToFinish + dist;
		}
	}

	public void Init(int setLapsCount = 1) {
		// Spawn points get useRespaum as it stands at this moment, so LoadXml has to run before
		// Init for a loaded value to apply.
		RaceSpawnPoint[] spawns = GetComponentsInChildren<RaceSpawnPoint>(true);
		foreach (var sp in spawns) {
			sp.Init(this, useRespaum);
		}

		// The true argument includes inactive children. The chain follows hierarchy order, not
		// track distance.
		basePoints = GetComponentsInChildren<RaceDirection>(true);
		for (int i = 0; i < basePoints.Length; i++) {
			var d = basePoints[i];
			d.takeCallBack = TakePoint;
			if (i + 1 < basePoints.Length) {
				d.SetNext(basePoints[i + 1]);
			} else {
				// The last point has no next to face, so it copies the rotation of the point
				// before it.
				d.transform.rotation = basePoints[i-1].transform.rotation;
			}
			d.gameObject.SetActive(false);
		}

		curPoint = basePoints.Length > 0 ? basePoints[0] : null;
		// Base distances must exist before SetLapsCount, because the clones extend distWithLaps
		// from dist. CaclDist2Finish needs the final total, so it runs last.
		CalcBasePointsDist();
		SetLapsCount(setLapsCount);
		CaclDist2Finish();
	}

	internal void ActivateFirstPoint() {
		if (curPoint) {
			curPoint.gameObject.SetActive(true);
		}
	}

	private void CaclDist2Finish() {
		for (int i = 0; i < basePoints.Length; i++) {
			RaceDirection d = basePoints[i];
			// Example: distWithLaps 2000 and distToStart 600 give distToFinish 1400.
			d.distToFinish = distWithLaps - d.distToStart;
		}
		for (int i = 0; i < additionalLapsPoints.Count; i++) {
			RaceDirection d = additionalLapsPoints[i];
			d.distToFinish = distWithLaps - d.distToStart;
		}
	}

	private void TakePoint(RaceDirection dir) {
		takedPointsCount++;
		// A lap completes when the count of taken points reaches a whole multiple of the base
		// point count, up to lapsCount. Example: with 5 points and 2 laps, the 5th and 10th takes
		// complete laps.
		for (int lap = 0; lap < lapsCount; lap++) {
			if ((lap + 1) * basePoints.Length == takedPointsCount) {
				lapsComplite++;
				Debug.Log("Cmplite Laps, cur lapsComplite: " + lapsComplite);
				if (LapsCompliteCallBack != null) {
					LapsCompliteCallBack();
				}
				break;
			}
		}

		// Only the final point in the chain has no next, so taking it finishes the race.
		if (dir.next) {
			curPoint = dir.next;
			GameUI.me.ShowBonus(new Color(0.7f, 1.0f, 1.0f));
			if (TakePointCallBack != null) {
				TakePointCallBack(dir);
			}
		} else {
			curPoint = null;
			isFinish = true;

			if (FinishCallBack != null) {
				FinishCallBack();
			}
		}
	}

	private void CalcBasePointsDist() {
		dist = distWithLaps = 0;
		if (basePoints.Length == 0) {
			return;
		}

		// prev_pos starts at the last point, so the first point's distToStart is the gap from the
		// last point to it. dist is then the full closed loop. Example: A(0,0,0), B(3,0,0),
		// C(3,0,4) gives A 5, B 8, C 12, and dist 12.
		Vector3 prev_pos = basePoints.Last().transform.position;
		for (int i = 0; i < basePoints.Length; i++) {
			RaceDirection d = basePoints[i];
			Vector3 pos = d.transform.position;
			dist += (pos - prev_pos).magnitude;
			d.distToStart = dist;
			prev_pos = pos;
		}
		distWithLaps = dist;
	}

	private void SetLapsCount(int setLapsCount) {
		if (isSprint) {
			setLapsCount = 1;
		}
		// lapsCount starts at 1, so a request for 1 lap, or any sprint, adds no clones.
		if (lapsCount == setLapsCount) {
			return;
		}
		if (basePoints.Length == 0) {
			return;
		}

		lapsCount = setLapsCount;
		RaceDirection last = basePoints.Last();

		setLapsCount--;
		// Each pass clones every base point in order and appends the clones to the chain.
		// distWithLaps grows by each new link and becomes the clone's distToStart. Clones start
		// inactive.
		while (setLapsCount > 0 && last) {
			for (int p = 0; p < basePoints.Length; p++) {
				RaceDirection pc = Instantiate(basePoints[p], basePoints[p].transform.parent) as RaceDirection;
				pc.takeCallBack = TakePoint;
				last.SetNext(pc);
				distWithLaps += (last.transform.position - pc.transform.position).magnitude;
				pc.distToStart = distWithLaps;
				pc.transform.rotation = last.transform.rotation;
				pc.gameObject.SetActive(false);

				last = pc;
				additionalLapsPoints.Add(pc);

				// The clone's spawn point takes its rotation from the original spawn point.
				pc.ourPoint.Init(this, useRespaum, basePoints[p].ourPoint);
			}
			setLapsCount--;
		}
	}

	//------ save/load

	internal string SaveRace() {
		XmlDocument doc = new XmlDocument();
		// The XML holds only the sprint and respawn flags and, when the component exists, the
		// prefab links.
		XmlElement root = doc.Add("root");

		root.SetBool("sprint", isSprint);
		root.SetBool("useRespaum", useRespaum);

		var links = GetComponent<PrefabLinks>();
		if (links) {
			links.SaveToXml(root.Add("links"));
		}

		return doc.OuterXml;
	}

	internal void LoadXml(string xmlData) {
		XmlDocument doc = new XmlDocument();
		// With no resolver, the XML is loaded without resolving external resources.
		doc.XmlResolver = null;
		if (!string.IsNullOrEmpty(xmlData)) {
			doc.LoadXml(xmlData);
		}
		XmlElement root = (XmlElement)doc.FirstChild;

		isSprint = root.GetBool("sprint", false);
		useRespaum = root.GetBool("useRespaum", false);

		// When there is no links element, prefabLinks is left as it was.
		XmlElement links = root.GetCanNull("links");
		if (links != null) {
			prefabLinks = gameObject.GetOrAddComponent<PrefabLinks>();
			prefabLinks.LoadFromXml(links);
		}
	}
}
