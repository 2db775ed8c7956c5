using System.Collections.Generic;
using UnityEngine;

// The city cut into squares on XZ, each holding the traffic and pedestrian road blocks that cross it,
// so that spawning and drivers look only at the roads near a point. Built from the scene's traffic roads (AI_Trassa).
public class SectorsXZ
{
	private static SectorsXZ _me;
	internal static SectorsXZ me
	{
		get
		{
			if (_me == null) _me = new SectorsXZ();
			return _me;
		}
	}

	private const float size = 50f;

	private Dictionary<long, Sector> sectors = new Dictionary<long, Sector>();
	private List<AI_Trassa> builtFrom = new List<AI_Trassa>();
	private List<AI_TrassaBlocks> builtBlocks = new List<AI_TrassaBlocks>();

	internal List<Sector> GetSectorsByPosAndRadius(Vector3 pos, float radius)
	{
		if (IsChanged()) Build();
		var ret = new List<Sector>();
		int x0 = Cell(pos.x - radius), x1 = Cell(pos.x + radius);
		int z0 = Cell(pos.z - radius), z1 = Cell(pos.z + radius);
		for (int x = x0; x <= x1; x++)
			for (int z = z0; z <= z1; z++)
				if (sectors.TryGetValue(Key(x, z), out Sector s)) ret.Add(s);
		return ret;
	}

	private static int Cell(float v)
	{
		return Mathf.FloorToInt(v / size);
	}

	private static long Key(int x, int z)
	{
		return ((long)x << 32) | (uint)z;
	}

	private static bool isRoad(AI_Trassa t)
	{
		return t && (t.type == AI_Trassa.Type.Traffic || t.type == AI_Trassa.Type.Pedestrian);
	}

	// Roads were laid, removed or rebuilt since the squares were filled.
	private bool IsChanged()
	{
		int count = 0;
		foreach (AI_Trassa t in AI_Trassa.trasses)
		{
			if (!isRoad(t)) continue;
			if (count >= builtFrom.Count || builtFrom[count] != t || builtBlocks[count] != t.blocks) return true;
			count++;
		}
		return count != builtFrom.Count;
	}

	private void Build()
	{
		sectors.Clear();
		builtFrom.Clear();
		builtBlocks.Clear();
		foreach (AI_Trassa t in AI_Trassa.trasses)
		{
			if (!isRoad(t)) continue;
			if (t.blocks == null) t.Init();
			builtFrom.Add(t);
			builtBlocks.Add(t.blocks);
			bool isCar = t.type == AI_Trassa.Type.Traffic;
			foreach (AI_TrassaBlock b in t.blocks.blocks)
			{
				// every square the block's middle line passes through
				int steps = 1 + Mathf.FloorToInt(b.dist3 / (size / 2f));
				for (int i = 0; i <= steps; i++)
				{
					Vector3 p = Vector3.Lerp(b.pos_in3, b.pos_out3, i / (float)steps);
					long key = Key(Cell(p.x), Cell(p.z));
					if (!sectors.TryGetValue(key, out Sector s)) sectors[key] = s = new Sector();
					nHelp.AddIfNotExits(isCar ? s.carBlocksSector : s.humanBlocksSector, b);
				}
			}
		}
	}
}
