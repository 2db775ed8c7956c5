/*
 * Keeps one shared set of car assets: a default engine, impact and damage particles, door and fade
 * curves, and named sound prefabs. Other code reaches it through the static `me`. Each sound
 * getter searches one array of the nested `CarSoundData` by GameObject name. Two static helpers
 * scan the car controls from `ControlArray`. One collects the cars that share an engine. The other
 * turns a car file name into a display name.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarData : MonoBehaviour
{
	/// <summary>
	/// Set by the constructor, `OnEnable` and `Awake`, so the most recently constructed or enabled
	/// instance wins. `GetCarsByEngine` reads `DefEngine` through it, so it must be set before that
	/// call.
	/// </summary>
	internal static CarData me;

	/// <summary>
	/// Stands in for the engine of any car whose physics has no engine assigned, when cars are
	/// compared in `GetCarsByEngine`.
	/// </summary>
	public CarEngine DefEngine;
	public ParticleSystem[] impactParticles;
	public ParticleSystem percent_50, percent_30, percent_15;

	public AnimationCurve speed_open_door;
	public AnimationCurve speed_open_door_when_jump;
	public AnimationCurve exitFromCarAlpha;
	public AnimationCurve Enter2CarAlpha;
	public CarSoundData car_sound;
	public CarLockedUI carLockedUI;
	public Shader LodShader;

	public AnimationCurve EngineNoiseSoundCar;

	[System.Serializable]
	public class CarSoundData
	{
		public GameObject OpenDoorCarSound, CloseDoorCarSound;
		public GameObject[] WinSoundCarSound;
		public GameObject[] EngineNoiseForCar1;
		public GameObject[] horns;
		public GameObject[] JetSound;
		public GameObject NoiseForRadio;

		public GameObject CarSoundGaz;
		public GameObject KamazSoundGaz;
		public GameObject CarSoundGear;
		public GameObject KamazSoundGear;

		public GameObject StartUpSoundCar;
		public GameObject StartUpSoundSelo;
		public GameObject StartUpSoundKamaz;
		public GameObject[] NotRisingSoundCar;
		public GameObject[] SignalSoundCar;
		public GameObject[] SignalSoundPolice;
		public GameObject[] DamperSoundCar;

		public GameObject[] DirtSoundCar;
	}

	/// <summary>
	/// Assigning here as well as in `OnEnable` and `Awake` points `me` at this object from the
	/// moment it is constructed.
	/// </summary>
	CarData()
	{
		me = this;
	}

	void OnEnable()
	{
		me = this;
	}

	void Awake()
	{
		me = this;
	}

	/// <summary>
	/// Linear search for the first element whose name matches exactly, case included. If nothing
	/// matches, the first element is returned, so asking for "X" in [A, B] yields A. An empty array
	/// throws `IndexOutOfRangeException`. All the getters below follow the same rule on their own
	/// arrays.
	/// </summary>
	internal GameObject GetHorn(string byName)
	{
		GameObject[] horns = car_sound.horns;
		for(int i=0; i<horns.Length; i++)
		{
			GameObject f = horns[i];
			if (f.name == byName)
				return f;
		}
		return horns[0];
	}

	internal GameObject GetWindSound(string byName)
	{
		GameObject[] horns = car_sound.WinSoundCarSound;
		for (int i = 0; i < horns.Length; i++)
		{
			GameObject f = horns[i];
			if (f.name == byName)
				return f;
		}
		return horns[0];
	}

	internal GameObject GetEngineNoiseForCar(string byName)
	{
		GameObject[] horns = car_sound.EngineNoiseForCar1;
		for (int i = 0; i < horns.Length; i++)
		{
			GameObject f = horns[i];
			if (f.name == byName)
				return f;
		}
		return horns[0];
	}

	internal GameObject GetJetSound(string byName)
	{
		GameObject[] horns = car_sound.JetSound;
		for (int i = 0; i < horns.Length; i++)
		{
			GameObject f = horns[i];
			if (f.name == byName)
				return f;
		}
		return horns[0];
	}

	internal GameObject GetDamperSound(string byName)
	{
		GameObject[] horns = car_sound.DamperSoundCar;
		for (int i = 0; i < horns.Length; i++)
		{
			GameObject f = horns[i];
			if (f.name == byName)
				return f;
		}
		return horns[0];
	}

	internal GameObject GetSignalSound(string byName)
	{
		GameObject[] horns = car_sound.SignalSoundCar;
		for (int i = 0; i < horns.Length; i++)
		{
			GameObject f = horns[i];
			if (f.name == byName)
				return f;
		}
		return horns[0];
	}

	internal GameObject GetNotRisingSound(string byName)
	{
		GameObject[] horns = car_sound.NotRisingSoundCar;
		for (int i = 0; i < horns.Length; i++)
		{
			GameObject f = horns[i];
			if (f.name == byName)
				return f;
		}
		return horns[0];
	}

	internal GameObject GetSignalSoundPolice(string byName)
	{
		GameObject[] horns = car_sound.SignalSoundPolice;
		for (int i = 0; i < horns.Length; i++)
		{
			GameObject f = horns[i];
			if (f.name == byName)
				return f;
		}
		return horns[0];
	}

	internal GameObject GetDirtSoundCar(string byName)
	{
		GameObject[] horns = car_sound.DirtSoundCar;
		for (int i = 0; i < horns.Length; i++)
		{
			GameObject f = horns[i];
			if (f.name == byName)
				return f;
		}
		return horns[0];
	}

	/// <summary>
	/// Skips items whose control is not a `CarControl` or has no `ph_car`; Unity's bool conversion
	/// also treats destroyed objects as false. The result is a new list each call, and it is empty
	/// when nothing matches.
	/// </summary>
	internal static List<CarControl> GetCarsByEngine(CarEngine engine)
	{
		List<CarControl> ret = new List<CarControl>();
		List<ControlArray.ControlItem> cars = ControlArray.byType(ControlArray.Type.Car).controls;
		for (int i = 0; i < cars.Count; i++)
		{
			CarControl c = cars[i].control as CarControl;
			if (c && c.ph_car)
			{
				// A car with no engine counts as using `DefEngine`, so passing `DefEngine` also
				// returns every engineless car.
				if ((c.ph_car.engine ? c.ph_car.engine : CarData.me.DefEngine) == engine)
					ret.Add(c);
			}
		}
		return ret;
	}

	/// <summary>
	/// Returns the view name of the first item whose name equals the file name. If that item is not
	/// a `CarControl`, or no item matches, the input comes back unchanged.
	/// </summary>
	public static string GetCarNameByCarFileName(string carFileName)
	{
		List<ControlArray.ControlItem> cars = ControlArray.byType(ControlArray.Type.Car).controls;
		for (int i = 0; i < cars.Count; i++)
		{
			ControlArray.ControlItem ci = cars[i];
			if (ci.name == carFileName)
			{
				CarControl c = ci.control as CarControl;
				if (!c)
					return carFileName;
				return c.view.name;
			}
		}
		return carFileName;
	}
}
