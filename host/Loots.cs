// The loot boxes of "Misc" (LootGlobalData): what a dead human or police officer drops, one box for each gun
// and the aspirin box; each bobs on its plane and is taken by walking onto its trigger, with a puff of particles.
using System.Linq;
using UnityEngine;

static class Loots
{
	internal static void Lay(Nuligine.Weapones weapones)
	{
		var taken = Kit.Prefab("LootTaken", g => Kit.Add<ParticleSystem>(g));
		var guns = weapones.humanWeapones.Where(w => w.type != Weapone.Type.Player_Hand).Select(w => Box(Loot.Type.Weapone, w.type, taken));
		Kit.Add<LootGlobalData>(Kit.Obj("LootGlobalData"), d => d.loots = guns.Append(Box(Loot.Type.Aspirine, Weapone.Type.Unknow, taken)).ToArray());
	}

	static Loot Box(Loot.Type type, Weapone.Type gun, GameObject taken)
	{
		return Kit.Prefab<Loot>("Loot_" + type + "_" + gun, (go, loot) =>
		{
			Kit.Add<BoxCollider>(go, c => c.isTrigger = true);
			loot.type = type;
			loot.weponeType = gun;
			loot.takeParticles = taken;
			loot.mesh = Kit.Child(go, "Mesh").transform;
			loot.plane = Kit.Child(go, "Plane").transform;
			loot.moveCurve = Kit.Add<MoveUpDown>(go, m => m.curve = AnimationCurve.Linear(0, 0, 1, 0.2f));
		});
	}
}
