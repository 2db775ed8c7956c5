// The cars' shared data of scene "Misc" (CarData): their sounds, damage smoke, door and seat timing curves,
// the impact particles of a crash and the pool of crash sounds that a crash takes one of.
using System.Linq;
using UnityEngine;

static class Cars
{
	// Gives the CarData object (inactive till the scene wakes).
	internal static GameObject Lay()
	{
		ParticleSystem Particles(string name) => Kit.Prefab(name, g => Kit.Add<ParticleSystem>(g)).GetComponent<ParticleSystem>();
		var go = Kit.Obj("CarData");
		Kit.Add<CarData>(go, d =>
		{
			Kit.Sounds(d.car_sound);
			d.percent_50 = Particles("Smoke50");
			d.percent_30 = Particles("Smoke30");
			d.percent_15 = Particles("Smoke15");
			d.impactParticles = new[] { "ImpactLow", "ImpactMid", "ImpactHi" }.Select(Particles).ToArray();
			d.speed_open_door = d.speed_open_door_when_jump = AnimationCurve.Linear(0, 0, 1, 1);
			d.exitFromCarAlpha = d.Enter2CarAlpha = AnimationCurve.Linear(0, 0, 1, 1);
			d.EngineNoiseSoundCar = AnimationCurve.Linear(0, 1, 1, 1);
			// the engine of a car that has none (each shipped car has its own, loaded from its bundle): no race is run on it
			d.DefEngine = Kit.Prefab<CarEngine>("DefEngine", (g, e) => e.canUseInRace = false);
		});
		// two crash sounds, each an AudioSource with its CarSoundCollision
		for (int i = 0; i < 2; i++)
		{
			var snd = Kit.Child(go, "CollisionSound" + i);
			var source = Kit.Add<AudioSource>(snd, a =>
			{
				a.clip = AudioClip.Create("Crash", 44100, 1, 44100, false);
				a.playOnAwake = false;
			});
			Kit.Add<CarSoundCollision>(snd, c => c.sound = source);
		}
		return go;
	}
}
