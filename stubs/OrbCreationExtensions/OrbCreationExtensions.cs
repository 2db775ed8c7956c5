// Stand-in for Orbcreation's extension methods (find a child by name, round a float).
using System;
using UnityEngine;

namespace OrbCreationExtensions
{
	public static class GameObjectExtensions
	{
		public static GameObject FindFirstChildWithName(this GameObject go, string name)
		{
			Transform found = go.transform.FindFirstChildWithName(name);
			return found ? found.gameObject : null;
		}
	}

	public static class TransformExtensions
	{
		// Depth first through all descendants (not the transform itself).
		public static Transform FindFirstChildWithName(this Transform tr, string name)
		{
			for (int i = 0; i < tr.childCount; i++)
			{
				Transform child = tr.GetChild(i);
				if (child.name == name) return child;
				Transform deeper = child.FindFirstChildWithName(name);
				if (deeper) return deeper;
			}
			return null;
		}
	}

	public static class FloatExtensions
	{
		public static float Round(this float value, int decimals) => (float)Math.Round(value, decimals);
	}
}
