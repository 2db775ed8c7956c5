/*
 * Runs a car each physics tick. It takes input from whoever sits at the steering-wheel seat, or
 * from the car's own input, and turns it into throttle, brake, steering and handbrake values on
 * ph_car. Physics then runs in two steps that are throttled by camera distance and visibility.
 * Collisions and impacts become health loss, and health changes drive engine smoke, the explosion
 * and wreck sequence, or a race kill component. Camera distance also switches LOD views, paint
 * render targets and nav mesh obstacle carving, and OnDisable clears per-use state when the car
 * goes back to a cache.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.Linq;
using System;

public class CarControl : Control
{

    #region Data


    [Serializable]
    public struct View
    {
        public string sellTexName; //texture name for sell
        public Sprite sellImg;

        internal string getSellTextureFullPath { get { return "CarIcons/" + sellTexName; } }

        //name in the Inspector
        public string name;

        public bool Race;

        public bool useCoins;

        public int Cost;
        internal CodeStage.AntiCheat.ObscuredTypes.ObscuredInt useSafeCost;

        [Flags]
        public enum GroupType
        {
            None = 0,
            Sport = 1,
            Selo = 2,
            Russian = 4,
            Jip = 8,
            Kamaz = 16,
            Spec_Tehnika = 32,
            Police = 64,
        }

        public GroupType groupType;
        public bool sport;
        public bool selo;
        public bool russian;
        public bool jip;
        public bool kamaz;

        public bool canGetBuyAds;
        public bool police;


        /// <summary>
        /// Builds the flags from the individual bool fields, not from the groupType field.
        /// </summary>
        internal GroupType GetGroupType()
        {
            GroupType grp = GroupType.None;
            if (sport)
                grp |= GroupType.Sport;
            if (selo)
                grp |= GroupType.Selo;
            if (russian)
                grp |= GroupType.Russian;
            if (jip)
                grp |= GroupType.Jip;
            if (kamaz)
                grp |= GroupType.Kamaz;
            if (kamaz)
                grp |= GroupType.Spec_Tehnika;
            if (police)
                grp |= GroupType.Police;
            return grp;
        }

        public Color menuColor;

        [Range(0, 1)]
        public float menuGloss;
        [Range(0, 1)]
        public float menuMettalic;

        public float sort_val;

        public bool notShowInCarMenu;

        public bool isSittingLow;


    }


    public View view;

	#endregion



	public CarLights lights;
	public Vector3 engine_pos;

	public CarWheel[] wheels = null;
	public CarPh ph_car;

	public CarWindow[] windows;


	public Transform view_LOD2;
	public Transform view_LOD1;
	public Transform view_Details_On;
	public Transform view_Details_Off;

	public CarMeshDistance[] meshDistances;

	internal Race_CarKill kill;
	internal Race_CarRespaum resp;
	private CollisionParticles collision_particles;
	internal CarBron bron;

	internal float add_fake_speed;
	internal float cam_add_fov;

	internal RadioStation curRadio;


	internal CarDamage damage;

	private CachObj.Item engine_particles;

	internal Sitdown hadnle_sit;//control that use this object like sitdown

	internal bool nowHandleUser;

	void InitDetails()
	{
		lod2_active = true;
		lod1_active = false;
		if (view_LOD1)
			view_LOD1.gameObject.SetActive(lod1_active);
		if (view_LOD2)
			view_LOD2.gameObject.SetActive(lod2_active);
	}


	internal override void  Awake()
	{
		 base.Awake();



		//cost can be changed from Inspector. it ok!
		view.useSafeCost = view.Cost;

		InitDetails();

		paintItems = GetComponent<CarPaintItems>();

		body.velocity -= new Vector3(0f, 0.15f, 0f);

		for (int v = 0; v < wheels.Length; v++)
			wheels[v].Init(this);

		// ph_car gets the same wheel array after every wheel has been given this car.
		ph_car.Init(this, wheels);

	    carMaterial = GetComponent<CarMaterial>();
    }

	protected internal override void SetInputState(InputControl set)
	{
		if (lights)
			lights.SetInputFromUser(isInputFromUser());
	}

	internal override void Start()
	{
		 base.Start();

		// Takes the first seat that has a steering wheel; if there is none, hadnle_sit stays null
		// and no occupant ever drives the car.
		hadnle_sit = sitdowns.FirstOrDefault(s => s.steering_wheel);
	}



	/// <summary>
	/// Clears everything that must not carry over when the same object is reused: lock, radio,
	/// smoke particles, collision layer, handbrake flag, race flag, damage meshes, alarm and
	/// physics state.
	/// </summary>
	protected override  void OnDisable()
	{
		 base.OnDisable();

		isLocked = false;

		curRadio = null;


		if (engine_particles != null) engine_particles.ReturnToCach_WaitPartiles();
		engine_particles = null;

		body.gameObject.layer = hPhysics.carLayer;

		this.body.detectCollisions = true;

		NotUseHandBreakWhenEmpty = false;


		wasAddedForRaceAutomaticly = false;

		sound.CarMovedToCache();

		if (damage)
		{
			if (damage.damage_meshs != null)
				damage.damage_meshs.Fix(true);
		}

		signalizationEnabled = false;

		ph_car.Reset();
	}

	protected override  void OnDestroy()
	{
		 base.OnDestroy();



		for (int v = 0; v < wheels.Length; v++)
			wheels[v] = null;
		wheels = null;

		if (kill != null)
			kill.DestroySelf();
		kill = null;
	}



	float last_time_up_ph;

	/// <summary>
	/// Returns true when the physics steps should be skipped this tick. Servers and menu cars never
	/// skip, and online clients skip every car that is not Near. In view, the skip window is
	/// distToCam-20 capped at 30; at distance 35 it is 15, and within 20 it is zero or negative, so
	/// nothing is skipped. Out of view, the window becomes 70 beyond 15, 52.5 beyond 10 and 35
	/// beyond 5.
	/// </summary>
	bool UpNeedSkipUpPhysics()
	{

		float maxTime = 30;

		if(NetManager.isServer || isUsedInMenu)
			return false;

		if(NetManager.lastWasOnlineClient) {
			if(Dist2CamType != DistType2Cam.Near)
				return true;
		}

		float curDelat = Math.Min(distToCam-20, maxTime);

		if(!is_view_visibled_in_cam) {

			maxTime = 70;

			if(distToCam > 15)
				curDelat = maxTime;
			else if(distToCam > 10)
				curDelat = maxTime * 0.75f;
			else if(distToCam > 5)
				curDelat = maxTime * 0.5f;


		}

		// last_time_up_ph moves only when physics actually runs, so the window is measured from
		// the last real update.
		if ((nTime.GameThisFrame - last_time_up_ph) < curDelat)
		{
			return true;
		}
		else
		last_time_up_ph = nTime.GameThisFrame;

		return false;

	}


	internal override void mFixedUpdate(bool calledFromParent)
	{
		CheckBodySleep();

		if (!isBodySleep && !isUsedInMenu)
			UpSleep();


		if(NetManager.lastWasOnlineClient)
		{
			// Online clients keep the rigidbody enabled within 50 when visible, or within 25 when
			// not. Farther cars only run the base update.
			bool view1 = distToCam < (is_view_visibled_in_cam ? 50 : 25f);
			SetBodyEnable(view1);

			if(!view1 && !isUsedInMenu)
			{
				base.mFixedUpdate(calledFromParent);
				return;
			}



		}


		bool skipUpdatePhyscis = UpNeedSkipUpPhysics();

		// Offline, a living car below 15 health loses 3 more health each time 5000 game-time units
		// pass.
		if (live < 15 && !NetManager.lastWasOnlineClient && !isDead && (nTime.GameThisFrame - timeMinusLiveWhen_LiveLessThan15) > 5000)
		{
			timeMinusLiveWhen_LiveLessThan15 = nTime.GameThisFrame;
			SetLive(live - 3);
		}


		nTime.Watch cw = nTime.Cur;


		Control ui = hadnle_sit ? hadnle_sit.who_sit_here : null;

		// The driver is ignored when the seat's occupant may not use its control right now.
		if (ui && !ui.ParentAskCanIUseControl()) ui = null; //not possible resolve recursion implicit (self write) with compileException

		nowHandleUser = ui && ui.isInputFromUser();

		InputIt(ui ? ui.input : null);

		// Step 1 needs an awake body; step 2 follows the camera update and is dropped entirely on
		// throttled ticks.
		if (!isBodySleep)
		{
			UpBodyInfo();
			ph_car.UpdateStep1(skipUpdatePhyscis);
		}



		if (nowHandleUser)
		{

			Cam.me.SetJolt(ph_car.GetCamJolt());

			if (input)
				Cam.me.ApplyCam(this, input.buts, body_pos, body_rot, false);
		}

		if (!skipUpdatePhyscis)
		{
			ph_car.UpdateStep2(this, skipUpdatePhyscis);
		}

		for (int v = 0; v < wheels.Length; v++)
			wheels[v].UpdateFromCarControl();

		ang = ph_car.GetAngeAlpha();



		Statistics.up_ph_time += cw.Ms;



		base.mFixedUpdate(calledFromParent);

		if(paintItems.needDraw)
		paintItems.DrawAll();


		if(test_NearControls) {

		List<Control>	nears = ControlHelp.FindCloseControls(this,1);
		for(int v=0;v<nears.Count;v++) { 
			Debug.Log("NearControl " + v + " " + nears[v].name +  "  " + nTime.Ms );

			nears[v] = null;
		}

		}


	}


	/// <summary>
	/// Scratch list shared by all cars; UpSleep clears it before and after each use.
	/// </summary>
	private static List<Rigidbody> alreadyChecked = new List<Rigidbody>();
	
	/// <summary>
	/// Copies the body pose to the view, then moves the wheels and, within 30 units, the steering
	/// wheel. It also refreshes LODs and the nav obstacle for the new distance.
	/// </summary>
	internal override void SetViewPosOnBody()
	{


		tr_view.SetPositionAndRotation(body_pos, body_rot);


		for (int v = 0; v < wheels.Length; v++)
			wheels[v].UpViewPos();

		if (steringWheel && distToCam < 30)
			steringWheel.ManualUpdate();


			UpdateDistacne();
			DistToCamChanged();
	}

	internal override bool TryBodyMoveToSleep(List<Rigidbody> alreadyChecked)
	{
		// A car driven by a user must be almost perfectly still before it may sleep; other cars
		// use a looser 0.05 limit.
		float mulSleep = nowHandleUser ? 0.003f : 0.05f;

		if (angM > mulSleep || linM > mulSleep)
			return false;

		// The timestamp is set even when nearby bodies turn out to be awake, so UpSleep waits
		// another 500 units before trying again.
		timeCheckBodySleep = nTime.GameThisFrame;



		// Collects the nearby rigidbodies into alreadyChecked; the car sleeps only if all of them
		// are asleep too.
		return ControlHelp.isNearAllSleep(this, 0.5f, alreadyChecked);

	}

	private void UpSleep()
	{
		float mul = nTime.GameThisFrame - timeCheckBodySleep;

		if (mul < 500) return;

		alreadyChecked.Clear();
			
		var w = nTime.Cur;

		// On success, every collected body has its forces reset and is put to sleep together, not
		// just this car.
		if (TryBodyMoveToSleep(alreadyChecked))
		{


			alreadyChecked.ForEach((r)=> {
				nHelp.ResetForces(r);
				r.Sleep();
			});


			isBodySleep = true;
		}

		alreadyChecked.Clear();

	}

	public float buttomY = 0.5f;

	private void InputIt(InputControl handleInput)
	{

		// The car's own input wins over the driver's input.
		InputControl input = (this.input) ?? handleInput;


		PlayerControl player = input ? input.currentPlayer : null;

		ph_car.to_point = input ? input.buts.move2point : new InputBut.Move2Point();
		// Pedals and sound are used only for a living car with unblocked input and a player who is
		// fully in the car; otherwise the else branch parks it.
		if (live > 0 && input != null && input.buts.isInputBlocked == false && player && player.InCar.carState == PlayerInCar.CarState.InCar)
		{

			var u = ph_car.user_input;


			u.v_up = input.buts.GetVal(InputBut.But.Car_Gaz);
			u.v_break = input.buts.GetVal(InputBut.But.Car_Tormoz);
			u.v_left = input.buts.GetVal(InputBut.But.Car_Left) - input.buts.GetVal(InputBut.But.Car_Right);
			u.v_hadbreak = input.buts.isPressed(InputBut.But.Car_HandBreak) ? 1f : 0f;
			u.v_azot_mul = azot_mul;

			u.v_add_fake_speed_z = 0f;

			u.is_bot_collision_with_some_car = false;

			if (this.input && input.ai.isAiRacing() && input.ai.GetAiRacing().is_bot_collision_with_some_car)
				u.is_bot_collision_with_some_car = true;

			if (input.type == InputControl.Type.Ai)
			{

				// AI cars get extra forward push while throttle is above 0.1 and forward speed
				// times 3.6 is under 120. For example, add_fake_speed 2 gives 0.6.
				if (add_fake_speed > 0 && 
					u.v_up > 0.1f && 
					body_linear.z > 0 && 
					body_linear.z * 3.6f < 120)
				{
						u.v_add_fake_speed_z = add_fake_speed * 0.3f;
						
				}

			}



			// While the engine is starting, pedal values are dropped; once enabled, throttle is
			// read again below.
			if (ph_car.engine.cur_state == CarEngine.State.Starting)
			{
				u.v_up = 0;
				u.v_break = 0;
			}

			isMale = player.isMale ? true : false;




			if (ph_car.engine.cur_state == CarEngine.State.Enabled)
			{
				u.v_up = input.buts.GetVal(InputBut.But.Car_Gaz);
			}


			// Any pedal input starts a stopped engine, wakes a sleeping body and restarts the
			// sleep timer, so a car being driven never falls asleep.
			if (Mathf.Abs(u.v_up) > 0.01f || Mathf.Abs(u.v_break) > 0.01f)
			{

				if (ph_car.engine.cur_state == CarEngine.State.NotEnabled)
				{
					ph_car.engine.SetState(CarEngine.State.Starting);

				}


				if(isBodySleep)
					WakeUpBody();
				timeCheckBodySleep = nTime.GameThisFrame;
			}

			// Police AI drivers skip this horn update.
			if (handleInput == null || handleInput.ai == null || !handleInput.ai.isPolice)
			{
				sound.SetEnableHorn(distToCam < 100f && input.buts.isPressed(InputBut.But.Car_Horn) && !NetManager.lastWasServer);
			}

			sound.SetEnableWindSound(distToCam < 100f && input.buts.isPressed(InputBut.But.Car_Gaz) && !NetManager.lastWasServer && live > 15f && ph_car.engine.use_volume > 0.48f);
		}
		else
		{
			ph_car.user_input.v_up = ph_car.user_input.v_break = 0f;
			// An empty car holds its handbrake unless NotUseHandBreakWhenEmpty is set.
			ph_car.user_input.v_hadbreak = NotUseHandBreakWhenEmpty ? 0f : 1f;
			sound.SetEnableHorn(false);
			sound.SetEnableWindSound(false);
		}


		// Brake lights update last, so they reflect the final pedal values of either branch.
		ph_car.user_input.UpLightBreak(lights);
	}


	internal override  void WakeUpBody()
	{
		 base.WakeUpBody();


		// Each wheel's cached physics data is cleared whenever the body wakes.
		for (int v = 0; v < wheels.Length; v++)
			wheels[v].ph_wheel.ResetCacheData();
	}


	private bool lod2_active = true;
	private float lastTimeUpdateObstacle;

	internal override  bool GetCanKill()
	{




		// An AI racer that has finished its race cannot be damaged.
		if(input && input.ai.isAiRacing()) {
			if(input.ai.GetAiRacing().is_finish)
				return false;
		}


	

		// The car also takes no damage while a kill or respawn component is attached, or while its
		// armour is in use.
		return
			kill == null &&
			resp == null &&
			(bron == null || (!bron.GetUse()));
	}

	internal override bool MinusLive(Vector3 position,float val,WhoKill who)
	{
	
	

		// The driver's AI is told the state from before this hit is applied.
		if (hadnle_sit && hadnle_sit.control && hadnle_sit.control.child_controls.Count > 0)
		{
			AI ai = hadnle_sit.control.child_controls[0].input.ai;


			if (ai)
				ai.LiveChanged(!isAlive,who);
		}

		

		if (GetCanKill())
		{

			


			if (isInputFromUser())
			{
	
	
				// For user-driven cars, damage scales with the difficulty multiplier times 0.7. A
				// multiplier of 1 turns 30 into 21.
				val *= Settings.curHardLevelMul*0.7f; 
			}


			SetLive(live - val);
		}

		return !isAlive;
	}



	internal void Resp()
	{
		Race_CarRespaum.RespaumIfNeed(this);
	}

	internal bool CanResp()
	{
		return resp == null && kill == null;
	}

	internal override bool isConllisionValid()
	{
		//damagers dont work when dead for engine bug
		return CanResp();
	}

	internal override void ChildStartExist(Control child)
	{
		ph_car.user_input.PlayerExit();
	}

	/// <summary>
	/// Ejects every occupant and stops the car. Non-server network copies skip this, and so does an
	/// AI-driven racer during a race. A user driver also loses the current mission and gets a
	/// camera blend.
	/// </summary>
	internal override void ContolFallDown()
	{
		if (net_control && !NetManager.isServer)
			return;

		InputControl handleInput = GetHandleInput();

		if(handleInput && !handleInput.isUser() && handleInput.ai.isAiRacing() && Race.cur) {
			return;
		}


		if (handleInput && handleInput.isUser())
		{
				EventsList.RemoveCurrentMission();
		}

		// The loop runs until child_controls is empty, so each SetParentControl(null) call must
		// take that child out of the list.
		while (child_controls.NotEmpty())
		{
			Control go_away = child_controls[0];
			go_away.SetParentControl(null);
			go_away.ContolFallDown();
		}

		nHelp.ResetForces(body);


		if (handleInput && handleInput.isUser())
		{
			Cam.me.ApplyBlend(0.01f, true, true);
		}
	}

	/// <summary>
	/// Each call scales the horizontal velocity by m while horizontal speed stays above
	/// minVelValue. For example, 10 becomes 9.3 with the default m.
	/// </summary>
	public void FrezeeMoveByXZ(float m = 0.93f, float minVelValue = 0.1f)
	{
		if (!body.IsSleeping())
		{
			if (nHelp.xYz(body.velocity, 0f).magnitude > minVelValue)
				body.velocity = nHelp.Mul(body.velocity, new Vector3(m, 1, m));

		}

	}

	public virtual void ResetBodyForces()
	{
		nHelp.ResetForces(body);
		body_linear = body_linearW = body_angularW = Vector3.zero;
	}

	[SerializeField]
	float hardness = 1f;

	protected override void LiveChanget(float wasLive, bool now_dead, bool  was_dead, bool  isInitLive,WhoKill who)
	{

		sound.LiveChanget(wasLive, now_dead, was_dead, isInitLive);

		if (!isAlive)
		{

			if (sound.sirena)
				sound.sirena.DisableSirena();


			// In races that have a fire zone, death adds a single Race_CarKill component instead
			// of the wreck sequence.
			if (Race.cur && Race.cur.isHaveFireZone())
			{
				if (resp == null && kill == null)
					kill = base.gameObject.AddComponent<Race_CarKill>() as Race_CarKill;

			}
			else
			{
				KillIt(isInitLive);
			}
		}



	    // Servers stop here, so smoke particles exist only on clients.
	    if (NetManager.isServer) return;

		GameObject needPartiles = null;

		if (live >= 0.1f)
		{


			// Smoke gets heavier as health falls below 50, 30 and 15. There is none at 50 or
			// above, or once health is under 0.1.
			if (live < 15)
				needPartiles = CarData.me.percent_15.gameObject;
			else if (live < 30)
				needPartiles = CarData.me.percent_30.gameObject;
			else if (live < 50)
				needPartiles = CarData.me.percent_50.gameObject;


		}


		// The particle object is swapped only when the wanted prefab differs from the one in use,
		// so unchanged thresholds cost nothing.
		if (needPartiles != (engine_particles != null ? engine_particles.fromObject : null))
		{

			if (engine_particles != null)
				engine_particles.ReturnToCach_WaitPartiles();
			engine_particles = null;

			if (needPartiles)
			{
				engine_particles = CachObj.me.Get(needPartiles,false);
				engine_particles.obj.transform.SetParent(tr_view);
				engine_particles.obj.transform.localRotation = Quaternion.identity;
				engine_particles.obj.transform.localPosition = engine_pos;
				engine_particles.SetActive(true);
			}
		}

	}

	void KillIt(bool isInitLive)
	{
		if (bron!=null) bron.DoNotUse();

		// Explosion, camera jolt and launch impulses happen only for a real death, not when live
		// is being initialised.
		if (!isInitLive)
		{
			

			ParticleSystem boom = Nuligine.me.destruction.CarExplosionLow;
			if (boom != null &&!NetManager.isServer)
				CachParticles.me.PlayAll(body.transform, boom.gameObject);


			if (isInputFromUser())
				Cam.me.SetJolt(80f);


			body.AddForceAtPosition(new Vector3(10, 30, 0), body.position, ForceMode.Impulse);
			body.AddForceAtPosition(new Vector3(0, 20, 0), body.position + new Vector3(-2, 0, 2), ForceMode.Impulse);

			body.AddTorque(new Vector3(2800, 0, 0), ForceMode.Impulse);
			body.velocity += new Vector3(0, 2, 0);

			float loc = mRandom.Range(2, 6);
			// The roll spin has a random sign, so wrecks tip to either side.
			if (mRandom.Range(0, 10) >= 5)
			{
				loc = -loc;
			}

			nHelp.SetLocalAngularVelocity(body,
			nHelp.GetLocalAnglarVeloctiy(body) +
			new Vector3(2, 2, loc));
		}


		for (int v = 0; v < child_controls.Count; v++)
		{
			int count = child_controls.Count;
			child_controls[v].SetLive(0, false, default(WhoKill));
			// Killing a child can remove it from child_controls; stepping v back keeps the next
			// child from being skipped.
			if (count != child_controls.Count) v--;
		}

		// Servers skip the visual wreck state of damage meshes, windows and wheels.
		if (NetManager.isServer) return;

		if (damage) damage.SetKilled();

		for (int v = 0; v < windows.Length; v++)
			windows[v].SetState(CarWindow.State.Destroed, isInitLive, false);

		foreach (CarWheel wheel in wheels) {
			if (wheel)
				wheel.SetKilled();
		}
	}

	#region Align
	/// <summary>
	/// Casts down up to maxY from one unit above pos along rot's up. On a hit, the car snaps to the
	/// hit point and tilts to the surface normal; a maxY of 0.01 or less skips the cast. The car is
	/// then raised by buttomY along its up, woken with a small upward velocity or put to sleep, and
	/// its view and physics caches are synced.
	/// </summary>
	internal void Align(Vector3 pos, Quaternion rot,float maxY = 8f, bool isWakeUp=true)
    {

		if(maxY > 0.01f) {
			RaycastHit hit = new RaycastHit();
			if(hPhysics.RaycastNoTriggers(new Ray(pos + rot * Vector3.up,Vector3.down),ref hit,maxY, body)) {
			
				pos = hit.point;
				rot = Quaternion.FromToRotation(rot * Vector3.up , hit.normal) * rot;
			}
		}



		SetPosAndRot(pos + rot * new Vector3(0,buttomY,0), rot);


		if (isWakeUp)
		{

			body.velocity = new Vector3(0f, 0.1f, 0f);
			WakeUpBody();

		}
		else
			body.Sleep();





		UpBodyInfo();

		this.distToCam = hCamera.GetMinDist(ref body_pos);

		if (ph_car)
			ph_car.WasMovedResetForces();


		SetViewPosOnBody();
    }



	#endregion

	bool lod1_active;



    void UpdateDistacne()
    {


		float dist = distToCam;

		// LOD2 is used beyond 60 units, and LOD1 is used nearer. LOD1 falls back to LOD2 until the
		// mesh loader has finished, and batch mode always forces LOD1.
		bool needLod2 = dist > 60f;
		bool needLod1 = !needLod2;



		if(needLod1) {

			if(!meshes_loader.isAllInited()) {
				needLod1 = false;
				needLod2 = true;
			}

		}

		
		if(NetManagerTools.isCommandLineArgBatchmode()) {
			needLod1 = true;
			needLod2 = false;
		}


		// GameObjects are toggled only when the wanted state changes.
		if (lod2_active != needLod2)
        {
            lod2_active = needLod2;

			if (view_LOD2)
				view_LOD2.gameObject.SetActive(lod2_active);
        }


		if (lod1_active != needLod1)
		{
			lod1_active = needLod1;

			if (view_LOD1)
			view_LOD1.gameObject.SetActive(lod1_active);
		}




		// Per-mesh distance handling runs only while the detailed LOD1 view is shown.
		if (lod1_active)
		{

			foreach (CarMeshDistance m in meshDistances)
			{
				if (m)
					m.ManualUpdate(ref dist);
			}
		}
    }

	public CarMaterial carMaterial;

	protected override void ViewVisibleInCamChanged() {

		var navObs = body.GetComponent<UnityEngine.AI.NavMeshObstacle>();

		if(!navObs) return;

		// The obstacle is enabled only for visible cars within 30 units, and its carving threshold
		// grows from 0.5 to 1.5 with distance. At distance 15, val is 0.5 and the threshold is
		// 1.0.
		float val = distToCam / 30;


		navObs.enabled = is_view_visibled_in_cam && val < 1f;

		float touDist = Mathf.Lerp(0.5f,1.5f,val);

		navObs.carvingMoveThreshold = touDist;



	}

	

	protected override void Dist2CamWasChanget(Control.DistType2Cam wasTypeBeforeChange)
	{
		// Entering Far_Unvisible frees the paint render texture and hides the view. Leaving it
		// redraws the paint before the view is shown again.
		if (Dist2CamType == Control.DistType2Cam.Far_Unvisible)
		{
			carMaterial.paintItems.UnloadRt();
			carMaterial.Apply();
		}
		else if (wasTypeBeforeChange == Control.DistType2Cam.Far_Unvisible)
		{
			carMaterial.paintItems.DrawAll();
			carMaterial.Apply();
		}



		tr_view.gameObject.SetActive(Dist2CamType != Control.DistType2Cam.Far_Unvisible);

		if(damage)
			damage.Dist2CamWasChanget(Dist2CamType,wasTypeBeforeChange);


		this.UpdateDistacne();
	}

	

	protected void DistToCamChanged()
	{

		// Despite its name, lastTimeUpdateObstacle holds a distance. The obstacle is refreshed
		// only after the camera distance has moved by more than 5 since the last refresh.
		if (Mathf.Abs(lastTimeUpdateObstacle - distToCam) > 5)
		{
			lastTimeUpdateObstacle = distToCam;
			ViewVisibleInCamChanged();
		}
	}

	internal bool NotUseHandBreakWhenEmpty;

	private float timeMinusLiveWhen_LiveLessThan15;

	internal override void ImpactCallBack(ref ImpactHandler.Data data)
	{
		// Shots deal 3% of the normal damage, and hits on this car's own occupant ragdoll deal
		// half.
		float shotVal = data.type == ImpactHandler.Type.Shot ? 0.03f : 1f;

		if (data.hitRagDollItem && data.hitRagDollItem.player.parent_control == this)
		{
			shotVal *= 0.5f;
			data.isHitRagdollInside = true;
		}

		if (damage && data.type == ImpactHandler.Type.Mine)
		damage.Mine(data.pos);

		if (damage && data.type == ImpactHandler.Type.Shot)
		damage.Bullet(data.pos);


		if (data.impVal > 1100)
		{
			// Damage rises from 25 at an impulse just over 1100 to 100 at 1700 and above. At 1300
			// it is 50, or 1.5 for a shot.
			float val = Mathf.Clamp01((data.impVal - 900) / 800) * 100;

			val *= shotVal;
			MinusLive(data.pos, val, data.who);
		}
	}



	internal bool wasAddedForRaceAutomaticly;
	float TimeStarting;
	public CarSound sound;
	public CarPaintItems paintItems;

	public SteeringWheel steringWheel;


	internal delegate void CollisionEventType(Collision c, bool isEnter, Transform position);

	internal CollisionEventType CollisionEvent;

	public override InputControl GetHandleInput()
	{
		if (!hadnle_sit) return null;
		Control sitCon = hadnle_sit.who_sit_here;
		if (!sitCon) return null;

		return sitCon.input;
	}

	public bool test_NearControls = false;

	internal void OnCollision(Collision coll, bool isEnter)
	{


		if (CollisionEvent != null)
			CollisionEvent(coll, isEnter, transform.GetChild(0));



		var impMax = nHelp.GetMaxImpact(coll);


		if (damage)
		{
			// Damage meshes may change impMax by reference before health loss is computed from it.
			damage.OnCollision(coll,ref impMax,isEnter);
		}


		float minTestImpVal = 1000f;
		Destruction dest = impMax.impulce > minTestImpVal ? impMax.point.otherCollider.GetComponent<Destruction>() : null;
		if (impMax.impulce > minTestImpVal & isEnter)
		{

			// Hits near the engine hurt more. The divisor is the clamped distance to the engine
			// (0.3 to 1), so the multiplier runs from 1 to about 3.33.
			float distMul =  1f/(Mathf.Clamp((locaToGlobal(engine_pos) - impMax.point.point).magnitude, 0.3f, 1f));

			if (dest)
			{
				distMul *= 0.3f;
			}
			
			// For example, an impulse of 2000 at 0.5 from the engine with hardness 1 gives 2000 ×
			// 2 × 0.002 = 8.
			float minusLive = impMax.impulce * hardness * distMul * 0.002f;



			Control who = impMax.TryFindControl();
			// A crash that would kill a car with at least 15 health leaves it at 5 instead, so one
			// impact cannot destroy a healthy car.
			if(live - minusLive <= 0 && live >= 15) {

			SetLive(5,false,WhoKill.Init(who,Weapone.Type.Unknow));
			}else
			MinusLive(impMax.point.point, minusLive,WhoKill.Init(who,Weapone.Type.Unknow));

		}


		if (isEnter && !NetManagerTools.isCommandLineArgBatchmode())
		{
			CarSoundCollision.NewImpact(impMax.impulce, impMax.point, this);
		}

		// An occupied car moving forward faster than 20 can throw its first occupant out after a
		// hit above 5000 impulse. This happens only when the forward speed dropped by at least 20,
		// the other body is not a light one under 400 mass, it has no Destruction component, and
		// the hit lands on the front within 1 unit sideways and beyond 1.5 forward.
		if (child_controls.NotEmpty() && body_linear.z > 20f)
		{
			if (impMax.impulce > 5000f)
			{



				var ob = impMax.point.otherCollider.attachedRigidbody;

				float myVel = nHelp.GetLocalVeloctiy(body).z;

				if (body_linear.z - myVel < 20) return;

				if (ob && ob.mass < 400)
				{

					return;

				}

				if(dest) //glass
				{
					return;
				}


				Vector3 localHit = nHelp.worldPositionToLocal(transform, impMax.point.point);

				if (Mathf.Abs(localHit.x) < 1f && localHit.z > 1.5f)//front
				{
					PlayerControl isPlayer = child_controls[0] as PlayerControl;

					if (isPlayer)
					{
						isPlayer.InCar.ExitFromParent(true);
					}
				}


			}
		}


	}

	internal float azot_mul = 1f;

    public bool signalizationEnabled;


    internal bool isMale;

    public MeshRenderer[] lodsRenderes;
    internal PhysicMaterialData phMatData;
}
