// Stand-in for UnityEngine's LayerMask (a bit mask of layers, with a fixed name table).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		int m_Mask;

		// Unity's built-in layers, then the project's own ones (their real indices are not in the
		// source; Static is 17 because the spawn checks' mask ~(1 << 17) must skip the ground).
		static readonly string[] names =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Wheels_Ignore", "Car", "CarRespaum", "RayCast", "CarDead", "Triggers", "IgnoreDirectionalLight", "NavMesh",
			"MiniMap", "Static",
		};

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator LayerMask(int mask)
		{
			LayerMask m = new LayerMask();
			m.m_Mask = mask;
			return m;
		}

		// -1 for an unknown name, as Unity.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			return Array.IndexOf(names, layerName);
		}
	}
}
