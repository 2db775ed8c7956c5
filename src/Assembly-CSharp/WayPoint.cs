using System.Collections.Generic;
using UnityEngine;

// A point of the road graph ("trassa"): its links to the next points, its half-width, and the distance along the road
// that AI_Trassa.Init marks from the start points.
public class WayPoint : MonoBehaviour
{
	internal static List<WayPoint> allWayPoints = new List<WayPoint>();

	public List<WayPoint> connect_to = new List<WayPoint>();
	[Tooltip("Половина ширины дороги")]
	public float radius = 2f;

	internal int flag;
	internal float dist;

	// Across the road, to the right of the way to the next point.
	internal Vector3 dir
	{
		get
		{
			WayPoint next = connect_to.Find(p => p);
			Vector3 fwd = next ? next.GetPosW() - GetPosW() : transform.forward;
			fwd.y = 0;
			return Vector3.Cross(Vector3.up, fwd).normalized;
		}
	}

	private void Awake()
	{
		nHelp.AddIfNotExits(allWayPoints, this);
	}

	private void OnDestroy()
	{
		allWayPoints.Remove(this);
	}

	internal Vector3 GetPosW()
	{
		return transform.position;
	}

	internal Vector3 GetLeft(float offset)
	{
		return GetPosW() - dir * (radius - offset);
	}

	internal Vector3 GetRight(float offset)
	{
		return GetPosW() + dir * (radius - offset);
	}

	// Marks the distance along the road of every point reached from this one (this one's own distance is kept);
	// a point reached again keeps its first distance, except the start of a loop, which gets the lap length.
	internal void CalcDist()
	{
		var stack = new Stack<WayPoint>();
		flag = 1;
		stack.Push(this);
		while (stack.Count > 0)
		{
			WayPoint point = stack.Pop();
			for (int i = 0; i < point.connect_to.Count; i++)
			{
				WayPoint next = point.connect_to[i];
				if (!next) continue;
				float d = point.dist + (next.GetPosW() - point.GetPosW()).magnitude;
				if (next.flag == 1)
				{
					if (next.dist <= 0) next.dist = d;
					continue;
				}
				next.flag = 1;
				next.dist = d;
				stack.Push(next);
			}
		}
	}

	// The next point to go to: one of the linked points that is there, at random when the road forks.
	internal WayPoint GetValidConnectTo()
	{
		WayPoint found = null;
		int count = 0;
		for (int i = 0; i < connect_to.Count; i++)
		{
			WayPoint next = connect_to[i];
			if (!next || !next.gameObject.activeInHierarchy) continue;
			count++;
			if (mRandom.Range(0, count) == 0) found = next;
		}
		return found;
	}
}
