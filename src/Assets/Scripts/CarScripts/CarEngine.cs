/*
 * Simulates a car engine's rpm, automatic gearbox and engine audio on top of a CarPh physics car.
 * Init binds the engine to its car. On each physics tick, ManualFixedUpdate derives a target rpm
 * from forward velocity and gear, smooths rpm toward it, runs the gearbox, and then turns raw
 * throttle and brake input into car.val_up and car.val_break. UpdateSound finishes the start-up
 * that SetState(Starting) begins and maps rpm onto volume and pitch. Static lists cache every
 * engine found on cars and the subset allowed in races.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CarEngine : MonoBehaviour
{
	/// <summary>
	/// Lazily filled cache shared by all instances. Once it is non-empty, later calls return it
	/// without rescanning, so cars added afterwards are not included.
	/// </summary>
	private static List<CarEngine> engines = new List<CarEngine>();

	private static List<CarEngine> enginesForRace = new List<CarEngine>();

	public AudioSource source;

	[Header("---- Runtime ----")]
	public float rpm;

	public int cur_gear;

	public float rpm_alpha;

	private float TimeStarting;

	public State cur_state;

	/// <summary>
	/// Nonzero only during the first 100 time units after a gear change. While it is nonzero, the
	/// throttle is cut in UpdateCarBase.
	/// </summary>
	private float alpha_change_gear;

	/// <summary>
	/// A value near zero counts as unset: UpdateGear then stamps the current time into it.
	/// </summary>
	private float time_change_gear;

	private bool is_fly;

	private CarPh car;

	private CarControl carControl;

	public AnimationCurve forward = new AnimationCurve();

	public AnimationCurve back = new AnimationCurve();

	public AnimationCurve volumeCurve = new AnimationCurve();

	public AnimationCurve pitchCurve = new AnimationCurve();

	public float[] gears = new float[6];

	public bool canUseInRace = true;

	public float raceTimeMultiply = 1f;

	private float last_chane_low_live;

	[Header("  runtime Sounds")]
	public float max_rmp = 9000f;

	public float use_volume = 1f;

	public float use_pith = 1f;

	/// <summary>
	/// Ratio used instead of gears[] when cur_gear is -1 (reverse).
	/// </summary>
	private float gear_back = 4f;

	/// <summary>
	/// Final multiplier applied to every gear ratio when computing rpm.
	/// </summary>
	private float top_gear = 3.5f;

	/// <summary>
	/// Random bonus, re-rolled every 200 time units by GetLowLiveAlpha.
	/// </summary>
	private float low_live = 1f;

	public enum State
	{
		NotEnabled,
		Starting,
		Enabled
	}

	public CarEngine()
	{
		// Gear 0 has ratio 0 and acts as neutral. Index 1 is first gear and index 5 is top gear.
		gears[0] = 0f;
		gears[1] = 4.2f;
		gears[2] = 3.1f;
		gears[3] = 2.2f;
		gears[4] = 1.6f;
		gears[5] = 1f;
	}

	/// <summary>
	/// Must run before ManualFixedUpdate, because every later step reads car and carControl.
	/// </summary>
	public void Init(CarPh phCar)
	{
		car = phCar;
		carControl = car.car;
		source.Play();
	}

	internal void ManualFixedUpdate(ref Vector3 linear)
	{
		is_fly = car.is_fly;
		// UpdateGear runs before UpdateCarBase, so gear decisions see the val_up written on the
		// previous tick.
		float newRPM = GetNewRPM(ref linear);
		// Passes 90 to FloatStep2 while airborne and 60 on the ground.
		rpm = CarPhWheel.FloatStep2(rpm, newRPM, is_fly ? 90 : 60, 0.02f);
		UpdateGear();
		UpdateCarBase(ref linear);
		alpha_change_gear = (nTime.GameThisFrame - time_change_gear) / 100f;
		if (alpha_change_gear > 1f)
		{
			alpha_change_gear = 0f;
		}
	}

	private void UpdateCarBase(ref Vector3 linear)
	{
		// num is the throttle output and num2 the brake output. Both start from raw input and are
		// rewritten by the cases below.
		float num = car.user_input.v_up;
		float num2 = car.user_input.v_break;
		// num3 is speed times 3.6; it stays signed, so a negative value means moving backwards.
		float num3 = car.speed * 3.6f;
		if (num == 0f)
		{
			if (num2 > 0f)
			{
				// Braking with no throttle below 20 (this includes any backwards speed) becomes
				// reverse drive: the back curve is scaled by minus the brake, and the brake itself
				// is cleared.
				if (num3 < 20f)
				{
					num = back.Evaluate(Mathf.Abs(num3) / 100f);
					num *= 0f - num2;
					num2 = 0f;
				}
			}
			else if (Mathf.Abs(num3) < 15f)
			{
				// With no input below 15 in magnitude, a hold brake is applied: num3 = 10 gives
				// 0.01, while num3 = 1 or num3 = -5 gives full brake 1.
				num2 = ((num3 < 2f) ? 1 : 0.01f);
			}
		}
		else
		{
			num = forward.Evaluate(Mathf.Abs(num3) / 100f);
			num *= car.user_input.v_up;
		}
		num *= car.user_input.v_azot_mul;
		if (carControl.live < 50f)
		{
			num *= GetLowLiveAlpha();
		}
		// Drive force is zero while a gear change is in progress (alpha_change_gear nonzero).
		car.val_up = num * ((Mathf.Abs(alpha_change_gear) < Mathf.Epsilon) ? 1f : 0f);
		car.val_break = num2;
		if (num3 > 100f)
		{
			// Above 100 the velocity is damped slightly each tick: num3 = 115 gives 0.5, so the
			// factor is 0.9995; from 130 upward the factor stays at 0.999.
			float num4 = (num3 - 100f) / 30f;
			num4 = Mathf.Clamp(num4, 0f, 1f);
			num4 = 1f - num4 * 0.001f;
			linear *= num4;
		}
	}

	private float GetLowLiveAlpha()
	{
		if (nTime.GameThisFrame - last_chane_low_live > 200f)
		{
			last_chane_low_live = nTime.GameThisFrame;
			// Because the range goes below zero, the roll clamps to 0 for about three eighths of
			// the range.
			low_live = Mathf.Clamp01(UnityEngine.Random.Range(-0.3f, 0.5f));
		}
		// Example: live 35 with low_live 0 gives 0.05 + 0.5 × 0.95 = 0.525. Any low_live of 0.475
		// or more gives full power.
		return Mathf.Clamp01(0.05f + Mathf.Clamp01(carControl.live / 70f) * 0.95f + low_live);
	}

	private void UpdateGear()
	{
		// While airborne the timer is re-stamped every tick, so the 1000-unit wait below never
		// passes and no shifts happen in the air.
		if (Mathf.Abs(time_change_gear) < Mathf.Epsilon || is_fly)
		{
			time_change_gear = nTime.GameThisFrame;
		}
		if (nTime.GameThisFrame - time_change_gear > 1000f)
		{
			// Engages first gear from neutral or reverse when the previous tick produced forward
			// drive.
			if (cur_gear < 1 && car.val_up > 0f)
			{
				if (!carControl.view.kamaz)
				{
					CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, CarData.me.car_sound.CarSoundGear);
				}
				if (carControl.view.kamaz)
				{
					CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, CarData.me.car_sound.KamazSoundGaz);
					CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, CarData.me.car_sound.KamazSoundGear);
				}
				cur_gear = 1;
				time_change_gear = nTime.GameThisFrame;
			}
			// Engages reverse from any forward gear when the previous tick produced backward
			// drive.
			if (cur_gear > -1 && car.val_up < 0f)
			{
				CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, CarData.me.car_sound.CarSoundGear);
				if (carControl.view.kamaz)
				{
					CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, CarData.me.car_sound.KamazSoundGear);
				}
				cur_gear = -1;
				time_change_gear = nTime.GameThisFrame;
			}
			float num = 4500f;
			float num2 = 7500f;
			// Shifts up above 7500 rpm and down below 4500 rpm, but only under drive. Downshifting
			// is blocked when forward-driving in gear 1 or reverse-driving in gear -1.
			if ((rpm > num2 || rpm < num) && Mathf.Abs(car.val_up) > 0.001f && (car.val_up <= 0f || cur_gear != 1 || !(rpm < num)) && (car.val_up >= 0f || cur_gear != -1 || !(rpm < num)))
			{
				int num3 = cur_gear + ((rpm > num2) ? 1 : (-1));
				// Keeps cur_gear within -1 to gears.Length - 1, which GetCurCoff relies on for
				// indexing.
				if (num3 >= -1 && num3 < gears.Length)
				{
					if (!carControl.view.kamaz)
					{
						if (carControl.view.sport)
						{
							CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, CarData.me.car_sound.CarSoundGaz);
						}
						CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, CarData.me.car_sound.CarSoundGear);
					}
					if (carControl.view.kamaz)
					{
						CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, CarData.me.car_sound.KamazSoundGaz);
						CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, CarData.me.car_sound.KamazSoundGear);
					}
					cur_gear = num3;
					time_change_gear = nTime.GameThisFrame;
				}
			}
		}
	}

	private float GetNewRPM(ref Vector3 linear)
	{
		if (cur_state != State.Enabled)
		{
			return 0f;
		}
		float num = Mathf.Abs(linear.z);
		// Falls back to a radius of 30 when the car has no wheels.
		float num2 = ((car.wheels.Length != 0) ? car.wheels[0].radius_with_tire_mm : 30f);
		float num3 = num / num2;
		float curCoff = GetCurCoff();
		// Wheel angular speed × ratio × top_gear × 60/2π. Example: linear.z 10 over radius 0.35
		// gives 28.57; multiplied by 4.2, by 3.5 and by 9.549, that is about 4010 rpm.
		float num4 = num3 * curCoff * top_gear * 60f / ((float)Math.PI * 2f);
		// Near-zero throttle or a NaN result gives a random idle of 750–1100. Airborne gives a
		// random 8500–9000, which sends the gearbox up.
		return (float.IsNaN(num4) || Mathf.Abs(car.user_input.v_up) < 0.05f) ? mRandom.Range(750f, 1100f) : ((!is_fly) ? num4 : ((float)mRandom.Range(8500, 9000)));
	}

	internal void SetState(State seState)
	{
		cur_state = seState;
		if (cur_state == State.Starting)
		{
			if (carControl.sound)
			{
				carControl.sound.SetEnableSignalSoundIfNeed();
			}
			// Above 20 life, a start-up sound is picked from the view flags. Otherwise, only when
			// within 100 of the camera, SetEnableNotRisingSound is switched on.
			if (carControl.live > 20f)
			{
				if (!carControl.view.kamaz && !carControl.view.sport && !carControl.view.jip)
				{
					CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, CarData.me.car_sound.StartUpSoundSelo);
				}
				if (carControl.view.sport || carControl.view.jip)
				{
					CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, CarData.me.car_sound.StartUpSoundCar);
				}
				if (carControl.view.kamaz)
				{
					CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, CarData.me.car_sound.StartUpSoundKamaz);
				}
			}
			else if (carControl.distToCam < 100f)
			{
				carControl.sound.SetEnableNotRisingSound(setEnable: true);
			}
			// UpdateSound measures the 270-unit start-up delay from this time.
			TimeStarting = nTime.GameThisFrame;
		}
	}

	private float GetCurCoff()
	{
		if (cur_gear != -1)
		{
			return gears[cur_gear];
		}
		return gear_back;
	}

	internal void UpdateSound()
	{
		// After the delay, the start-up either fails or succeeds. Below 25 life, the Range01 roll
		// is compared with 0.3 under 15 life and 0.7 otherwise, so weaker cars fail more often.
		if (cur_state == State.Starting && nTime.GameThisFrame - TimeStarting > 270f)
		{
			float num = ((carControl.live < 15f) ? 0.3f : 0.7f);
			if (carControl.isDead || (carControl.live < 25f && mRandom.Range01() > num))
			{
				SetState(State.NotEnabled);
			}
			else
			{
				SetState(State.Enabled);
			}
		}
		// Audio is silenced on the server, beyond 1.3 × the source's maxDistance from the camera,
		// or when the car is dead.
		if (NetManager.isServer || carControl.distToCam > source.maxDistance * 1.3f || carControl.isDead)
		{
			if (source.enabled)
			{
				source.enabled = false;
			}
		}
		else if (carControl.hadnle_sit && !carControl.hadnle_sit.who_sit_here)
		{
			if (source.enabled)
			{
				source.enabled = false;
			}
		}
		else
		{
			float num2 = 9000f;
			// rpm is clamped to 0–9000 and normalised, so 4500 rpm samples both curves at 0.5.
			rpm_alpha = Mathf.Clamp(rpm, 0f, num2) / num2;
			use_volume = volumeCurve.Evaluate(rpm_alpha);
			carControl.sound.SetEnableJetSound(use_volume > 0.58 && carControl.view.sport);
			// Very quiet results disable the source instead of playing at near-zero volume.
			if (use_volume > 0.05f)
			{
				source.volume = use_volume;
				source.pitch = use_pith = pitchCurve.Evaluate(rpm_alpha);
				if (!source.enabled)
				{
					source.enabled = true;
				}
			}
			else if (source.enabled)
			{
				source.enabled = false;
			}
		}
	}

	internal static List<CarEngine> GetEnginesFromCars()
	{
		if (nHelp.isEmpty(engines))
		{
			List<ControlArray.ControlItem> controls = ControlArray.byType(ControlArray.Type.Car).controls;
			// The default engine from CarData is always the first entry.
			engines.Add(CarData.me.DefEngine);
			foreach (ControlArray.ControlItem item in controls)
			{
				CarControl carControl = item.control as CarControl;
				if (carControl && carControl.ph_car && carControl.ph_car.engine)
				{
					nHelp.AddIfNotExits(engines, carControl.ph_car.engine);
				}
			}
		}
		return engines;
	}

	/// <summary>
	/// Builds the car list first if needed, then keeps only engines with canUseInRace. The result
	/// is cached the same way as engines.
	/// </summary>
	internal static List<CarEngine> GetEnginesForRade()
	{
		if (nHelp.isEmpty(enginesForRace))
		{
			GetEnginesFromCars();
			foreach (CarEngine engine in engines)
			{
				if (engine.canUseInRace)
				{
					enginesForRace.Add(engine);
				}
			}
		}
		return enginesForRace;
	}
}
