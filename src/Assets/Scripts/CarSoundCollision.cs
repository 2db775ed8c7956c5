/*
 * Plays collision sounds from a shared pool of positioned AudioSources. Every CarSoundCollision
 * registers itself in a static list. NewImpact throttles impacts per car, then picks the idle
 * source that played longest ago, moves it to the contact point and plays it louder for harder
 * hits. Strong hits also spawn one of three particle tiers. CarSoundCollisions instead picks one
 * sound from its own array by impact threshold.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarSoundCollision : MonoBehaviour
{
	static List<CarSoundCollision> arr = new List<CarSoundCollision>();
	public AudioSource sound;
	public float impact;
	float lastPlay;
	float mulVolume;

	void Awake()
	{
		arr.Add(this);
		// Stores the inspector volume as a multiplier, because each play overwrites sound.volume.
		mulVolume = sound.volume;
	}

	void OnDestroy()
	{
		arr.Remove(this);
	}

	public static void NewImpact(float imp, ContactPoint point, CarControl car)
	{
		// Ignores impacts below 250 and anything within 80 game-time units of this car's last
		// collision sound.
		if (imp < 250 || nTime.Game - car.lastCollisionSound < 80)
		{
			return;
		}

		if (car.distToCam > 80)
		{
			return;
		}

		car.lastCollisionSound = nTime.Game;

		CarSoundCollision oldSnd = null;

		for (int i = 0; i < arr.Count; i++)
		{
			var it = arr[i];
			if (!it.sound.isPlaying)
			{
				// Chooses the idle source with the oldest lastPlay. If every source is busy, the
				// impact plays no sound.
				if (oldSnd == null || it.lastPlay < oldSnd.lastPlay)
				{
					oldSnd = it;
				}
			}
		}

		if (oldSnd)
		{
			oldSnd.transform.position = point.point;
			oldSnd.sound.Play();
			oldSnd.lastPlay = car.lastCollisionSound;
			// Volume grows linearly up to an impact of 5000. For example, 2500 gives half the
			// stored volume, and anything from 5000 up gives the full stored volume.
			oldSnd.sound.volume = Mathf.Clamp01(imp / 5000) * oldSnd.mulVolume;

			if (imp > 300)
			{
				var par = CarData.me.impactParticles[0];

				// The particle tier is index 0 above 300, index 1 above 1500 and index 2 above
				// 3500. An impact of 2500 uses index 1.
				if (imp > 3500)
				{
					par = CarData.me.impactParticles[2];
				}
				else if (imp > 1500)
				{
					par = CarData.me.impactParticles[1];
				}

				CachParticles.me.PlayAll(point.point, Quaternion.identity, par.gameObject);
			}
		}
	}
}

public class CarSoundCollisions : MonoBehaviour
{
	[System.Serializable]
	public class CollisionSound
	{
		public AudioSource sound;
		public float impact;
	}

	public CollisionSound[] sounds;

	float lastPlay;

	void NewImpact(float imp, float point)
	{
		if (imp < 30 || nTime.Game - lastPlay < 60)
		{
			return;
		}

		CollisionSound lastSound = null;

		// Scans in array order and keeps the last entry whose threshold is below imp. With
		// ascending thresholds of 30, 100 and 500 and an impact of 200, the 100 entry plays.
		foreach (var it in sounds)
		{
			if (imp > it.impact)
			{
				lastSound = it;
			}
		}

		if (lastSound != null)
		{
			lastSound.sound.Play();
		}
	}
}
