using UnityEngine;

// The road graph kept as plain data (points linked by index) instead of WayPoint objects.
public class WayPointsBinary
{
	public class Item
	{
		internal Vector3 pos;
		// Across the road, to the right; radius is half the road's width.
		internal Vector3 dir;
		internal float radius;
		internal int[] connect_to;
		internal float dist;

		internal Vector3 GetLeft(float offset)
		{
			return pos - dir * (radius - offset);
		}

		internal Vector3 GetRight(float offset)
		{
			return pos + dir * (radius - offset);
		}
	}
}
