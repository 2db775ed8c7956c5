/*
 * Runs a car's looping sounds: horn, wind, engine noise, jet, damper, alarm signal, not-rising,
 * police siren and dirt. Each SetEnable* method stores a flag and calls CheckNeedUpdate. When a
 * sound is turned on, it creates that sound's AudioSource from a CarData.me prefab under car.body
 * the first time, then starts it. Update ramps each source's volume up while its flag is set, or
 * fades and stops it while the flag is clear. It then calls CheckNeedUpdate, which disables the
 * component once nothing is audible or requested, so Update only costs time while a sound is
 * active. CarMovedToCache silences everything at once.
 */
using UnityEngine;

public class CarSound : MonoBehaviour
{
	CarControl car;
	public string engineType;
	string hornType = "";
	string WindType = "";
	string EngineNoiseType = "";
	string JetType = "";
	string DamperType = "";
	string SignalType = "";
	string NotRisingType = "";
	string PoliceType = "";
	string DirtType = "";

	AudioSource horn;
	AudioSource WindSound;
	AudioSource EngineNoiseSound;
	AudioSource JetSound;
	AudioSource DamperSound;
	AudioSource SignalSound;
	AudioSource NotRisingSound;
	AudioSource PoliceSound;
	AudioSource DirtSound;
	bool hornEnabled;
	bool WindEnabled;
	bool _engineNoiseEnabled;
	bool JetSoundEnabled;
	bool DamperSoundEnabled;
	bool NotRisingSoundEnabled;
	bool PoliceSoundEnabled;
	bool DirtSoundEnabled;

	public CarSirena sirena;

	/// <summary>
	/// Looks for CarControl on this object first, then on its parents. The SetEnable* methods
	/// depend on car.body being reachable.
	/// </summary>
	void OnEnable()
	{
		car = GetComponent<CarControl>();
		if (!car)
		{
			car = GetComponentInParent<CarControl>();
		}
	}

	/// <summary>
	/// Clears every enable flag, zeroes every volume and stops every source. The next
	/// CheckNeedUpdate call therefore finds nothing to keep the component running. The signal sound
	/// has no flag, so only its source is silenced.
	/// </summary>
	internal void CarMovedToCache()
	{
		hornEnabled = false;
		if (horn)
		{
			horn.volume = 0;
			horn.Stop();
		}


		WindEnabled = false;
		if (WindSound)
		{
			WindSound.volume = 0;
			WindSound.Stop();
		}


		_engineNoiseEnabled = false;
		if (EngineNoiseSound)
		{
			EngineNoiseSound.volume = 0;
			EngineNoiseSound.Stop();
		}

		JetSoundEnabled = false;
		if (JetSound)
		{
			JetSound.volume = 0;
			JetSound.Stop();
		}

		DamperSoundEnabled = false;
		if (DamperSound)
		{
			DamperSound.volume = 0;
			DamperSound.Stop();
		}

		if (SignalSound)
		{
			SignalSound.volume = 0;
			SignalSound.Stop();
		}

		NotRisingSoundEnabled = false;
		if (NotRisingSound)
		{
			NotRisingSound.volume = 0;
			NotRisingSound.Stop();
		}


		PoliceSoundEnabled = false;
		if (PoliceSound)
		{
			PoliceSound.volume = 0;
			PoliceSound.Stop();
		}


		DirtSoundEnabled = false;
		if (DirtSound)
		{
			DirtSound.volume = 0;
			DirtSound.Stop();
		}
	}

	/// <summary>
	/// Sets enabled to true if any source is louder than 0.01 or any flag is set, and to false
	/// otherwise. The signal sound has no flag and Update never changes its volume, so it keeps the
	/// component enabled while its volume stays above 0.01.
	/// </summary>
	void CheckNeedUpdate()
	{
		bool needDo = false;

		if (horn && horn.volume > 0.01f)
		{
			needDo = true;
		}

		if (hornEnabled)
		{
			needDo = true;
		}


		if (WindSound && WindSound.volume > 0.01f)
		{
			needDo = true;
		}

		if (WindEnabled)
		{
			needDo = true;
		}


		if (EngineNoiseSound && EngineNoiseSound.volume > 0.01f)
		{
			needDo = true;
		}

		if (_engineNoiseEnabled)
		{
			needDo = true;
		}




		if (JetSound && JetSound.volume > 0.01f)
		{
			needDo = true;
		}

		if (JetSoundEnabled)
		{
			needDo = true;
		}

		if (DamperSound && DamperSound.volume > 0.01f)
		{
			needDo = true;
		}

		if (DamperSoundEnabled)
		{
			needDo = true;
		}

		if (SignalSound && SignalSound.volume > 0.01f)
		{
			needDo = true;
		}


		if (NotRisingSound && NotRisingSound.volume > 0.01f)
		{
			needDo = true;
		}

		if (NotRisingSoundEnabled)
		{
			needDo = true;
		}





		if (PoliceSound && PoliceSound.volume > 0.01f)
		{
			needDo = true;
		}

		if (PoliceSoundEnabled)
		{
			needDo = true;
		}


		if (DirtSound && DirtSound.volume > 0.01f)
		{
			needDo = true;
		}

		if (DirtSoundEnabled)
		{
			needDo = true;
		}

		enabled = needDo;
	}

	void Update()
	{
		// Engine noise is not ramped. Its volume follows CarData's curve, sampled at the current
		// playback time of the clip.
		if (_engineNoiseEnabled && EngineNoiseSound.isPlaying)
		{
			var engineNoise = CarData.me.EngineNoiseSoundCar.Evaluate(EngineNoiseSound.time);
			EngineNoiseSound.volume = engineNoise;
		}



		// Engine noise stops at once when disabled instead of fading like the others.
		if (!_engineNoiseEnabled && EngineNoiseSound)
		{
			EngineNoiseSound.Stop();
		}



		if (horn)
		{
			// The volume grows only while it is below the cap, and the cap is checked before each
			// step. With deltaTimeAlpha at 1, the horn goes 0.1, 0.2, 0.3, 0.4 and then holds.
			if (hornEnabled && horn.volume < 0.4f)
			{
				horn.volume = Mathf.Clamp01(horn.volume + 0.1f * nTime.deltaTimeAlpha);
			}
			else if (!hornEnabled && horn && horn.volume > 0.01f)
			{//отключаем аудио источник клаксона
				// The fade rate of 0.3 is three times the rise rate. The source is stopped only
				// once the volume falls under 0.01, so a disabled horn keeps Update alive until
				// then.
				horn.volume = Mathf.Clamp01(horn.volume - 0.3f * nTime.deltaTimeAlpha);
				if (horn.volume < 0.01f)
				{
					horn.Stop();
				}
			}
		}



		if (WindEnabled && WindSound.volume < 0.06f)
		{
			WindSound.volume = Mathf.Clamp01(WindSound.volume + 0.026f * nTime.deltaTimeAlpha);
		}
		else if (!WindEnabled && WindSound && WindSound.volume > 0.01f)
		{//отключаем аудио источник
			WindSound.volume = Mathf.Clamp01(WindSound.volume - 0.03f * nTime.deltaTimeAlpha);
			if (WindSound.volume < 0.01f)
			{
				WindSound.Stop();
			}
		}




		// The cap is 0.01, so with deltaTimeAlpha at 1 a single step from 0 already reaches it.
		// The fade branch uses a lower limit, 0.005, than the stop test, 0.01.
		if (JetSoundEnabled && JetSound.volume < 0.01f)
		{
			JetSound.volume = Mathf.Clamp01(JetSound.volume + 0.01f * nTime.deltaTimeAlpha);
		}
		else if (!JetSoundEnabled && JetSound && JetSound.volume > 0.005f)
		{//отключаем аудио источник
			JetSound.volume = Mathf.Clamp01(JetSound.volume - 0.3f * nTime.deltaTimeAlpha);
			if (JetSound.volume < 0.01f)
			{
				JetSound.Stop();
			}
		}


		if (DamperSoundEnabled && DamperSound.volume < 0.021f)
		{
			DamperSound.volume = Mathf.Clamp01(DamperSound.volume + 0.018f * nTime.deltaTimeAlpha);
		}
		else if (!DamperSoundEnabled && DamperSound && DamperSound.volume > 0.01f)
		{//отключаем аудио источник
			DamperSound.volume = Mathf.Clamp01(DamperSound.volume - 0.03f * nTime.deltaTimeAlpha);
			if (DamperSound.volume < 0.01f)
			{
				DamperSound.Stop();
			}
		}



		// A step of 0.25 overshoots the 0.012 cap. From 0 with deltaTimeAlpha at 1, the volume
		// jumps straight to 0.25.
		if (NotRisingSoundEnabled && NotRisingSound.volume < 0.012f)
		{
			NotRisingSound.volume = Mathf.Clamp01(NotRisingSound.volume + 0.25f * nTime.deltaTimeAlpha);
		}
		else if (!NotRisingSoundEnabled && NotRisingSound && NotRisingSound.volume > 0.01f)
		{//отключаем аудио источник
			NotRisingSound.volume = Mathf.Clamp01(NotRisingSound.volume - 0.03f * nTime.deltaTimeAlpha);
			if (NotRisingSound.volume < 0.01f)
			{
				NotRisingSound.Stop();
			}
		}




		if (PoliceSoundEnabled && PoliceSound.volume < 0.01f)
		{
			PoliceSound.volume = Mathf.Clamp01(PoliceSound.volume + 0.1f * nTime.deltaTimeAlpha);
		}
		else if (!PoliceSoundEnabled && PoliceSound && PoliceSound.volume > 0.01f)
		{//отключаем аудио источник
			PoliceSound.volume = Mathf.Clamp01(PoliceSound.volume - 0.03f * nTime.deltaTimeAlpha);
			if (PoliceSound.volume < 0.01f)
			{
				PoliceSound.Stop();
			}
		}




		if (DirtSoundEnabled && DirtSound.volume < 0.01f)
		{
			DirtSound.volume = Mathf.Clamp01(DirtSound.volume + 0.035f * nTime.deltaTimeAlpha);
		}
		else if (!DirtSoundEnabled && DirtSound && DirtSound.volume > 0.01f)
		{//отключаем аудио источник
			DirtSound.volume = Mathf.Clamp01(DirtSound.volume - 0.3f * nTime.deltaTimeAlpha);
			if (DirtSound.volume < 0.01f)
			{
				DirtSound.Stop();
			}
		}

		// Runs after the volume changes so the decision uses this frame's volumes.
		CheckNeedUpdate();
	}


	#region PublicFunctional

	/// <summary>
	/// Repeated calls with the same value return early, so nothing is created or replayed twice. If
	/// a sirena is assigned, the press is handed to it and no horn AudioSource is made here. The
	/// flag still keeps Update running.
	/// </summary>
	internal void SetEnableHorn(bool setEnable)
	{
		if (hornEnabled == setEnable)
		{
			return;
		}

		hornEnabled = setEnable;

		CheckNeedUpdate();

		if (sirena)
		{
			sirena.PlayerPressHorn(setEnable);
		}
		else if (setEnable)
		{
			if (!horn)
			{
				// The source starts at volume 0, so the horn fades in through Update instead of
				// starting at full volume.
				GameObject obj = Instantiate(CarData.me.GetHorn(hornType), car.body.transform) as GameObject;
				horn = obj.GetComponent<AudioSource>();
				horn.volume = 0;
			}

			if (!horn.isPlaying)
			{
				horn.Play();
			}
		}
	}

	internal void SetEnableWindSound(bool setEnable)
	{
		if (WindEnabled == setEnable)
		{
			return;
		}

		WindEnabled = setEnable;

		CheckNeedUpdate();

		// Disabling only clears the flag. The fade and Stop happen later in Update.
		if (setEnable)
		{
			if (!WindSound)
			{//если еще не создан объект звука
				GameObject obj = Instantiate(CarData.me.GetWindSound(WindType), car.body.transform) as GameObject;
				WindSound = obj.GetComponent<AudioSource>();
				WindSound.volume = 0;
			}

			if (!WindSound.isPlaying)
			{
				WindSound.Play();
			}
		}
	}

	/// <summary>
	/// Called from LiveChanget with a condition computed from health and distance, so it is toggled
	/// each time health changes.
	/// </summary>
	internal void SetEnableEngineNoiseForCar(bool setEnable)
	{
		if (_engineNoiseEnabled == setEnable)
		{
			return;
		}

		_engineNoiseEnabled = setEnable;

		CheckNeedUpdate();

		if (setEnable)
		{
			if (!EngineNoiseSound)
			{//если еще не создан объект звука
				GameObject obj = Instantiate(CarData.me.GetEngineNoiseForCar(EngineNoiseType), car.body.transform) as GameObject;
				EngineNoiseSound = obj.GetComponent<AudioSource>();
				EngineNoiseSound.volume = 0;
			}

			if (!EngineNoiseSound.isPlaying)
			{
				EngineNoiseSound.Play();
			}
		}
	}

	internal void SetEnableJetSound(bool setEnable)
	{
		if (JetSoundEnabled == setEnable)
		{
			return;
		}

		JetSoundEnabled = setEnable;

		CheckNeedUpdate();

		if (setEnable)
		{
			if (!JetSound)
			{//если еще не создан объект звука
				GameObject obj = Instantiate(CarData.me.GetJetSound(JetType), car.body.transform) as GameObject;
				JetSound = obj.GetComponent<AudioSource>();
				JetSound.volume = 0;
			}

			if (!JetSound.isPlaying)
			{
				JetSound.Play();
			}
		}
	}

	internal void SetEnableDamperSound(bool setEnable)
	{
		if (DamperSoundEnabled == setEnable)
		{
			return;
		}

		DamperSoundEnabled = setEnable;

		CheckNeedUpdate();

		if (setEnable)
		{
			if (!DamperSound)
			{
				GameObject obj = Instantiate(CarData.me.GetDamperSound(DamperType), car.body.transform) as GameObject;
				DamperSound = obj.GetComponent<AudioSource>();
				DamperSound.volume = 0;
			}

			if (!DamperSound.isPlaying)
			{
				DamperSound.Play();
			}
		}
	}

	/// <summary>
	/// Включение сигнализации
	/// </summary>
	internal void SetEnableSignalSoundIfNeed()
	{
		// Acts only while car.signalizationEnabled is set, and clears it straight away. The alarm
		// can start only once per arming.
		if (!car.signalizationEnabled)
		{
			return;
		}

		car.signalizationEnabled = false;

		CheckNeedUpdate();
		if (!SignalSound)
		{
			var obj = Instantiate(CarData.me.GetSignalSound(SignalType), car.body.transform) as GameObject;
			SignalSound = obj.GetComponent<AudioSource>();
			// The signal starts at a fixed 0.15 with no fade-in, and Update never lowers it.
			SignalSound.volume = 0.15f;
		}

		if (!SignalSound.isPlaying)
		{
			SignalSound.Play();
		}
	}

	internal void SetEnableNotRisingSound(bool setEnable)
	{
		if (NotRisingSoundEnabled == setEnable)
		{
			return;
		}

		NotRisingSoundEnabled = setEnable;

		CheckNeedUpdate();

		if (setEnable)
		{
			if (!NotRisingSound)
			{
				GameObject obj = Instantiate(CarData.me.GetNotRisingSound(NotRisingType), car.body.transform) as GameObject;
				NotRisingSound = obj.GetComponent<AudioSource>();
				NotRisingSound.volume = 0;
			}

			if (!NotRisingSound.isPlaying)
			{
				NotRisingSound.Play();
			}
		}
	}

	/// <summary>
	/// Включение сирены полицейской машины
	/// </summary>
	internal void SetEnablePoliceSound(bool setEnable)
	{
		if (PoliceSoundEnabled == setEnable)
		{
			return;
		}

		PoliceSoundEnabled = setEnable;

		CheckNeedUpdate();

		if (setEnable)
		{
			if (!PoliceSound)
			{
				GameObject obj = Instantiate(CarData.me.GetSignalSoundPolice(PoliceType), car.body.transform) as GameObject;
				PoliceSound = obj.GetComponent<AudioSource>();
				PoliceSound.volume = 0;
			}

			if (!PoliceSound.isPlaying)
			{
				PoliceSound.Play();
			}
		}
	}

	/// <summary>
	/// Включение звука грязных колес
	/// </summary>
	internal void SetEnableDirtSound(bool setEnable)
	{
		if (DirtSoundEnabled == setEnable)
		{
			return;
		}

		DirtSoundEnabled = setEnable;

		CheckNeedUpdate();

		if (setEnable)
		{
			if (!DirtSound)
			{
				GameObject obj = Instantiate(CarData.me.GetDirtSoundCar(DirtType), car.body.transform) as GameObject;
				DirtSound = obj.GetComponent<AudioSource>();
				DirtSound.volume = 0;
			}

			if (!DirtSound.isPlaying)
			{
				DirtSound.Play();
			}
		}
	}

	/// <summary>
	/// Информация о текущем состоянии авто
	/// </summary>
	internal void LiveChanget(float wasLive, bool now_dead, bool was_dead, bool isInitLive)
	{
		if (!car)
		{
			return;
		}

		// Engine noise is on only when live is in the range above 15 up to 50, the camera is
		// closer than 100, and the engine state is not 0. For example, live 40 at distance 30 with
		// a running engine turns it on, while live 10 turns it off.
		SetEnableEngineNoiseForCar(car.live <= 50 && car.live > 15 && car.distToCam < 100 && (int)(car.ph_car.engine.cur_state) != 0);

		// Fires only for a loss of more than 11 in one change, while a user handles the car, and
		// not during the initial health setup. The effect comes from the woman or human list
		// depending on car.isMale.
		if (!isInitLive && car.nowHandleUser && (wasLive - car.live) > 11)
		{//Если получил урон сейчас то
			if (!car.isMale)
			{
				CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.WordForWoman[6]);
			}

			if (car.isMale)
			{
				CachParticles.me.PlayAll(car.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.WordForHuman[6]);
			}
		}

		// The alarm goes off when an armed car loses more than 5 health while its engine is in the
		// NotEnabled state.
		if (car.signalizationEnabled && (wasLive - car.live) > 5 && (int)car.ph_car.engine.cur_state == (int)CarEngine.State.NotEnabled)
		{
			SetEnableSignalSoundIfNeed();
		}
	}

	#endregion
}
