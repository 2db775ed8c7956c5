using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The AI's jobs (A1-A16) in the city of a game started as the player starts it: the traffic and police that
// the city lays (host Traffic) spawn around the player at home and live by their own brains.
public class AiTests : World
{
	PlayerControl Game(int frames = 150)
	{
		var player = Play();
		errors.Clear();
		EngineLoop.Frames(frames + 2);
		return player;
	}

	void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors));

	static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

	static AI_Human_Traffic[] Walkers() => All<AI_Human_Traffic>().Where(h => h.enabled && h.Input && !h.Input.ai.isPolice).ToArray();

	// The walker nearest to the player, once the traffic has made one (not one of the map's standing people: the walls
	// west of home stand before one of them).
	static AI_Human_Traffic NearestWalker(PlayerControl player)
	{
		AI_Human_Traffic[] Walking() => Walkers().Where(h => All<SpawnHuman>().All(s => (h.BodyPos - s.transform.position).magnitude > 0.5f)).ToArray();
		Assert.True(Until(() => Walking().Length > 0));
		return Walking().OrderBy(h => (h.BodyPos - player.body_pos).magnitude).First();
	}

	// The officer on foot patrolling the streets, once the police spawner has made and placed him.
	static AI_Police Patrol()
	{
		AI_Police cop = null;
		Assert.True(Until(() => cop = All<AI_Police>().FirstOrDefault(c => !c.IsPoliceInCar() && c.CurrentState == PoliceState.IamTraffic)));
		return cop;
	}

	// The camera's turn to a direction on the ground, clockwise in degrees.
	static float Bearing(Vector3 to)
	{
		var ahead = Cam.me.unityCam.transform.forward;
		return Vector3.SignedAngle(new Vector3(ahead.x, 0, ahead.z), new Vector3(to.x, 0, to.z), Vector3.up);
	}

	// The player walks up to the man and keeps at him (the mouse turns the camera to him, W walks), punching him with
	// his fists (Mouse0 within reach) if told, till the condition holds (at most that many frames); true if it holds.
	static bool GoAt(PlayerControl player, PlayerControl man, Func<bool> done, bool punch = true, int frames = 1500)
	{
		for (int i = 0; i < frames && !done(); i++)
		{
			var to = man.body_pos - player.body_pos;
			float turn = Bearing(to);
			Input.SetAxis("Mouse X", Mathf.Clamp(turn / 30, -1, 1));
			Input.SetKey(KeyCode.W, Mathf.Abs(turn) < 60 && to.magnitude > 0.9f);
			Input.SetKey(KeyCode.Mouse0, punch && to.magnitude < 1.5f && Mathf.Abs(turn) < 30 && !Input.GetKey(KeyCode.Mouse0));
			EngineLoop.Frame();
		}
		Input.SetAxis("Mouse X", 0);
		Input.SetKey(KeyCode.W, false);
		Input.SetKey(KeyCode.Mouse0, false);
		return done();
	}

	// The player walks up to the man and punches him till a blow lands.
	static void Punch(PlayerControl player, PlayerControl man)
	{
		float life = man.live;
		Assert.True(GoAt(player, man, () => man.live < life));
	}

	// A car of the street standing beside the player (from there, turned by yaw: the cars' pool hands it out and the
	// traffic places it, no input), and a tap of E: he walks to its driver's door and takes the wheel.
	static CarControl TakeCar(PlayerControl player, Vector3 from, float yaw)
	{
		var car = (CarControl)ControlArray.byType(ControlArray.Type.Car).GetOrCreateByName("Sedan").control;
		car.SetPosAndRot(player.body_pos + from + new Vector3(0, 0.5f, 0), Quaternion.Euler(0, yaw, 0));
		EngineLoop.Frames(5);
		Hold(KeyCode.E, 1);
		Assert.True(Until(() => player.InCar.carState == PlayerInCar.CarState.InCar, 600));
		return car;
	}

	// One frame of driving at a point: A or D by the side it lies on (D when it is behind), W up to the speed.
	static void DriveAt(CarControl car, Vector3 to, float speed)
	{
		var way = (to - car.body_pos).normalized;
		float side = Vector3.Dot(car.body_dir, way) < 0 ? 1 : Vector3.Cross(car.body_dir, way).y;
		Input.SetKey(KeyCode.A, side < -0.05f);
		Input.SetKey(KeyCode.D, side > 0.05f);
		Input.SetKey(KeyCode.W, car.body_linear.z < speed);
		EngineLoop.Frame();
	}

	// A car parked at one of the map's spots east of home (while none stands there, photo mode flies the camera away
	// and back for new rolls): the player walks to it and takes the wheel (E).
	static CarControl ParkedCar(PlayerControl player)
	{
		CarControl car = null;
		bool Parked() => (car = All<CarControl>().FirstOrDefault(c => c.body_pos.x > City.home.x && All<SpawnCar>().Any(s => (c.body.position - s.transform.position).magnitude < 2))) != null;
		for (int round = 0; round < 8 && !Until(Parked, 150); round++)
			FlyAwayAndBack();
		Assert.True(WalkTo(player, car.body_pos, () => (player.body_pos - car.body_pos).magnitude < 3));
		Hold(KeyCode.E, 1);
		Assert.True(Until(() => player.InCar.carState == PlayerInCar.CarState.InCar, 600));
		return car;
	}

	// Photo mode (Escape, PhotoMode) flies the camera over the city's middle, beyond the traffic's and the map's reach
	// round home; Backspace brings it back to the player.
	static void FlyAwayAndBack()
	{
		Hold(KeyCode.Escape, 1);
		Click("PhotoMode");
		Assert.True(Until(() => All<SpawnHuman>().Length == 0 && AI_Manager.AIs.Count == 0));
		Hold(KeyCode.Backspace, 1);
	}

	// A12: the player punches a patrolling officer: a star; every officer stops being traffic and hunts the player
	// (the star that blinks at the end of the hide time goes steady while one is at hand),
	// the one punched fights back, and as the player keeps at him his blows kill the player: the stars go (A10: the
	// target died), and the player is brought back to life at the nearest hospital (A5; the police left at home go back
	// to the pool with their officers: no officer's AI stays on a pooled body).
	[Fact]
	public void A12_PoliceChase_APunchedOfficerHuntsAndKillsThePlayer()
	{
		var player = Play();
		var cop = Patrol();
		Punch(player, cop.Input.currentPlayer);
		Assert.Equal(1, PoliceManager.me.Stars);
		Assert.Same(player.transform, PoliceManager.me.Target);
		Assert.DoesNotContain(All<AI_Police>(), c => c.CurrentState == PoliceState.IamTraffic);
		var star = StarsManager.me.transform.GetChild(0).GetComponent<PoliceStarUI>();
		bool Blinking() => star.anim.GetCurrentAnimatorStateInfo(0).IsName("StarBlinking");
		Assert.True(Until(() => { PoliceManager.me.PointsToSubStar = PoliceManager.me.SecInHide2SubStar - 4; return Blinking(); }, 5));	// as if hidden that long
		Assert.True(Until(() => !Blinking(), 30));
		Assert.Equal(1, PoliceManager.me.Stars);
		Assert.True(GoAt(player, cop.Input.currentPlayer, () => player.isDead, punch: false, frames: 2000));
		Assert.True(Until(() => PoliceManager.me.Stars == 0, 5));
		Assert.Equal(0, PoliceManager.me.LastStars);
		Assert.True(Until(() => player.isAlive && player.live == 100, 1000));
		Assert.True((player.body_pos - new Vector3(90, 0.1f, 110)).magnitude < 5);
		Assert.DoesNotContain(All<AI_Police>(), p => !p.Input.currentOrParent.gameObject.activeInHierarchy);
		NoErrors();
	}

	// A1: one tick drives every brain: each NPC's AI_Core is in AI_Manager's list and follows its body (BodyPos), and
	// the walkers walk; once the camera flies away (photo mode) the traffic goes back to the pool and its brains leave
	// the list.
	[Fact]
	public void A1_TickLoop_EveryBrainIsListedAndFollowsItsBody()
	{
		Play();
		var walker = NearestWalker(PlayerControl.curPlyaer);
		var from = walker.BodyPos;
		Assert.True(Until(() => (walker.BodyPos - from).magnitude > 1));
		Assert.Equal(walker.Input.currentPlayer.body_pos, walker.BodyPos);
		var cores = All<AI_Core>();
		Assert.All(cores, c => Assert.Contains(c, AI_Manager.AIs));
		Hold(KeyCode.Escape, 1);
		Click("PhotoMode");
		Assert.True(Until(() => AI_Manager.AIs.Count == 0));
		Assert.DoesNotContain(walker, AI_Manager.AIs);
		NoErrors();
	}

	// A2: each NPC's brain is switched on by the game's spawners (no input): a walker's AI walks it, a driver's drives
	// its car, an officer walks or drives as traffic under his police brain. The game torn down with an officer at the
	// wheel logs no error (he leaves his car, his brain switched to the walker's on an object already off).
	[Fact]
	public void A2_BrainSwitch_WalkersDriversAndOfficersHaveTheirBrains()
	{
		Play();
		Assert.True(Until(() => All<AI_Police>().Count(c => c.CurrentState == PoliceState.IamTraffic || c.CurrentState == PoliceState.InCar) == 2
			&& Walkers().Length > 0 && All<AI_Car_Traffic>().Any(d => !d.Input.ai.isPolice)));
		Assert.All(Walkers(), w => Assert.True(w.Input.ai.isHumanTraffic() && !w.Input.ai.isCarTraffic()));
		Assert.Contains(All<AI_Car_Traffic>(), d => !d.Input.ai.isPolice && d.Input.currentOrParent is CarControl);
		var walking = All<AI_Police>().Single(c => !c.IsPoliceInCar()).Input.ai;
		Assert.True(walking.isPolice && walking.isHumanTraffic());
		var driving = All<AI_Police>().Single(c => c.IsPoliceInCar()).Input.ai;
		Assert.True(driving.isPolice && driving.isCarTraffic());
		EngineLoop.Reset();
		NoErrors();
	}

	// A3: the spawners keep their traffic around the camera: walkers on the pavements and cars with a driver on the
	// roads, placed on the ground; each item counts for its spawner (the map's standing people, A4, too: they come
	// beyond the walkers' maximum, and while they stand no more walkers come).
	[Fact]
	public void A3_SpawnQueue_WalkersAndDrivenCarsAppearAroundTheCamera()
	{
		Play();
		var human = TrafficSpawner.GetByType(ControlArray.Type.Human);
		var car = TrafficSpawner.GetByType(ControlArray.Type.Car);
		AI_Car_Traffic[] Drivers() => All<AI_Car_Traffic>().Where(c => !c.Input.ai.isPolice).ToArray();
		Assert.True(Until(() => human.count >= human.useMaxCount && Drivers().Length == car.useMaxCount));
		var spots = All<SpawnHuman>().Select(s => s.transform.position).ToArray();
		var walkers = Walkers();
		int standing = walkers.Count(w => spots.Any(s => (w.Input.currentPlayer.body_pos - s).magnitude < 0.5f));
		Assert.InRange(walkers.Length - standing, 1, human.useMaxCount);
		Assert.Equal(walkers.Length, human.count);
		foreach (var w in walkers)
			Assert.InRange(w.BodyPos.y, -0.1f, 0.3f);
		Assert.All(Drivers(), d => Assert.IsType<CarControl>(d.Input.current.parent_control));
		Assert.Equal(0, AI_TrafficCreator.me.GetCountInQueueByType(ControlArray.Type.Human));
		NoErrors();
	}

	// A6: the road graph (Resources AI/CityRoads) is built into lane blocks; the city's squares hold the car and
	// pavement blocks near a point. A circuit race started from the Events menu (Circuit_1) draws its track's mesh for
	// the minimap.
	[Fact]
	public void A6_RoadGraph_BlocksInSquaresAndTheRacesTrackOnTheMinimap()
	{
		var player = Play();
		var roads = TrafficSpawner.GetByType(ControlArray.Type.Car).blocks;
		Assert.True(roads.blocks.Count >= 32);
		var near = SectorsXZ.me.GetSectorsByPosAndRadius(player.body_pos, 30);
		Assert.Contains(near, s => s.carBlocksSector.Count > 0);
		Assert.Contains(near, s => s.humanBlocksSector.Count > 0);
		Assert.Empty(SectorsXZ.me.GetSectorsByPosAndRadius(new Vector3(5000, 0, 5000), 30));
		Hold(KeyCode.Escape, 1);
		Click("Events");
		EngineLoop.Frame();
		for (int i = 0; i < 3; i++)
			Click("Event#2");	// a tile not yet open wants three presses
		MeshFilter Drawn() => Race.cur && Race.cur.trassa_select ? Race.cur.trassa_select.GetComponent<MeshFilter>() : null;
		var watch = System.Diagnostics.Stopwatch.StartNew();
		while (!Drawn() && watch.ElapsedMilliseconds < 5000)
			EngineLoop.Frame();	// through the fade, on the real clock
		var track = Race.cur.trassa_select;
		Assert.Equal(LayerMask.NameToLayer("MiniMap"), track.gameObject.layer);
		Assert.NotEmpty(track.GetComponent<MeshFilter>().sharedMesh.vertices);
		NoErrors();
	}

	// A10: in a car parked at a map spot the player runs down the patrolling officer: a star, the star panel shows,
	// the first icon full; he drives out of the city and stops there: with no officer within reach for the hide time the star goes
	// and the panel fades away.
	[Fact]
	public void A10_WantedLevel_AStarForAnOfficerRunDownFadesWhenThePlayerHides()
	{
		var player = Play();
		var car = ParkedCar(player);
		var officer = Patrol().Input.currentPlayer;	// (a walker run down counts only with an officer within 60 m, and the patrol goes beyond the walkers by home)
		for (int i = 0; i < 1200 && officer.isAlive; i++)
			DriveAt(car, officer.body_pos, 14);
		Assert.Equal(1, PoliceManager.me.Stars);
		float starred = Time.time;
		var panel = StarsManager.me.GetComponent<UnityEngine.UI.Image>();
		Assert.True(Until(() => panel.enabled, 5));
		var first = StarsManager.me.transform.GetChild(0).GetComponent<PoliceStarUI>();
		Assert.True(first.gameObject.activeSelf);
		Assert.Same(StarsManager.me.FullStarImage, first.image.sprite);
		var field = new Vector3(30, 0, -250);	// 140 m from the pavements: no police are made there
		for (int i = 0; i < 1500 && (car.body_pos - field).magnitude > 15; i++)
			DriveAt(car, field, 20);
		for (int i = 0; i < 4500 && PoliceManager.me.Stars > 0; i++)	// (the hide time grows with the police out: 20 to 60 s, and starts again while one is within reach)
		{
			var chaser = All<AI_Police>().Select(c => c.BodyPos).Where(p => (p - car.body_pos).magnitude < 60).ToArray();
			if (chaser.Length == 0)
			{
				Input.SetKey(KeyCode.W, false);
				Input.SetKey(KeyCode.S, car.body_linear.z > 0.5f);
				EngineLoop.Frame();
				continue;
			}
			var away = (car.body_pos - chaser[0]).normalized * 40;	// a police car that follows him: on, round the field (not back to the city)
			for (int k = 0; k < 12 && (Mathf.Abs((car.body_pos + away).x) > 250 || Mathf.Abs((car.body_pos + away).z + 220) > 70); k++)
				away = Quaternion.Euler(0, 30, 0) * away;
			Input.SetKey(KeyCode.S, false);
			DriveAt(car, car.body_pos + away, 20);
		}
		Input.SetKey(KeyCode.S, false);
		Assert.Equal(0, PoliceManager.me.Stars);
		Assert.True(Time.time - starred > PoliceManager.me.hidePoliceCurve.Evaluate(0));
		Assert.True(Until(() => !panel.enabled, 200));
		NoErrors();
	}

	// A11: without stars the police still patrol: an officer on foot in police clothes and an officer at the wheel of a
	// police car (PoliceCarSkins), one of each (those still being made count); at 4 stars more police come; the weapon
	// table gives pistol, uzi, ak47, famas.
	[Fact]
	public void A11_PoliceSpawn_PatrolsAtNoStarsAndMoreWithStars()
	{
		Play();
		Assert.True(Until(() => All<AI_Police>().Count(c => c.CurrentState == PoliceState.IamTraffic || c.CurrentState == PoliceState.InCar) == 2));
		var cops = All<AI_Police>();
		Assert.Equal(2, cops.Length);
		var walking = cops.First(c => !c.IsPoliceInCar()).Input.currentPlayer;
		Assert.Equal("police_shirt", walking.saveLoad.GetCurSkinByType(PlayerSkin.Type.TShort).skin.name);
		var driving = cops.First(c => c.IsPoliceInCar()).Input.currentPlayer;
		Assert.Equal("Sedan", driving.parent_control.name);
		Assert.Same(driving, ((CarControl)driving.parent_control).hadnle_sit.who_sit_here);
		int before = PoliceManager.me.GetCountPolices();
		for (int i = 0; i < 4; i++)
			PoliceManager.me.Stars++;	// the inspector's add-a-star button, four times (crimes earn them one by one: A10, A12)
		Assert.True(Until(() => PoliceManager.me.GetCountPolices() > before, 400));
		var spawner = (PoliceSpawner)TrafficSpawner.GetByType(ControlArray.Type.Policeman);
		Assert.Equal(new[] { Weapone.Type.Player_Pistol, Weapone.Type.Player_Uzi, Weapone.Type.Player_Ak47, Weapone.Type.Player_Famas },
			Enumerable.Range(0, 4).Select(spawner.GetWeaponByIndex));
	}

	// A4: the city map's spots for standing people and parked cars (Map.bytes): a spot 40-60 m (a car's 50-70 m) from the
	// camera gets a pooled human (car) half of the times, placed on the spot, the human standing still by its AI. A spot
	// beyond reach forgets its roll: while neither comes, photo mode flies the camera away and back for new rolls.
	[Fact]
	public void A4_MapSpots_StandingPeopleAndParkedCarsAppearAtTheirSpots()
	{
		Play();
		Assert.True(Until(() => All<SpawnHuman>().Length == 3 && All<SpawnCar>().Length == 3));
		var people = All<SpawnHuman>().Select(h => h.transform.position).ToArray();
		var parking = All<SpawnCar>().Select(c => c.transform.position).ToArray();
		AI_Human_Traffic[] Standing() => All<AI_Human_Traffic>().Where(h => people.Any(p => (h.BodyPos - p).magnitude < 0.5f)).ToArray();
		CarControl[] Parked() => All<CarControl>().Where(c => parking.Any(p => (c.body.position - p).magnitude < 2)).ToArray();
		for (int round = 0; round < 8 && !Until(() => Standing().Length > 0 && Parked().Length > 0, 150); round++)
			FlyAwayAndBack();
		var standing = Standing();
		Assert.NotEmpty(standing);
		Assert.NotEmpty(Parked());
		Assert.All(Parked(), c => Assert.False(c.GetHandleInput()));
		Assert.False(Until(() => standing.Any(h => people.All(p => (h.BodyPos - p).magnitude >= 0.5f)), 100));
		NoErrors();
	}

	// A5: the player starts at his home spot; the game's respawn and online play (no input) find the nearest hospital
	// and the first online spawn point, the NetPos spot (the respawn after a death is A12's).
	[Fact]
	public void A5_SpawnPoints_HomeHospitalAndNetSpawn()
	{
		var player = Play();
		Assert.True((player.body_pos - City.home).magnitude < 0.5f);
		Assert.Equal(new Vector3(90, 0.1f, 110), SpawnPos.NearHospital(player.body_pos).pos);
		Assert.Equal(new Vector3(0, 0.1f, -110), SpawnPos.FirstNetPos());
	}

	// A7: the player walks from home onto the street's lane, just past the corner: a street car
	// comes round it, its driver finds him ahead, brakes and stands behind him (handbrake on), and he is unhurt.
	[Fact]
	public void A7_CivilianDriver_BrakesForAPersonOnItsLane()
	{
		var player = Game(10);
		Hold(KeyCode.W, 80);
		Assert.InRange(player.body_pos.z, -102, -100);
		float life = player.live;
		AI_Car_Traffic driver = null;
		for (int i = 0; i < 1000 && !driver && player.live == life; i++)
		{
			EngineLoop.Frame();
			driver = All<AI_Car_Traffic>().FirstOrDefault(d => d.Input && d.Input.currentOrParent is CarControl car && car.body_linearW.magnitude < 0.05f
				&& (player.body_pos - car.body_pos).magnitude < 8 && Vector3.Dot(car.body_dir, player.body_pos - car.body_pos) > 0);
		}
		Assert.Equal(life, player.live);
		Assert.Equal(1, driver.Input.buts.GetVal(InputBut.But.Car_HandBreak));
		NoErrors();
	}

	// A8: a walker the player punches runs away (panic), or, one time in five, fights him.
	[Fact]
	public void A8_Pedestrian_RunsOffOrFightsWhenPunched()
	{
		var player = Play();
		var walker = NearestWalker(player);
		Punch(player, walker.Input.currentPlayer);
		Assert.True(walker.isPanic || walker.AiTarget.Trfm == player.transform);
		float near = (walker.BodyPos - player.body_pos).magnitude;
		if (walker.isPanic)
			Assert.True(Until(() => (walker.BodyPos - player.body_pos).magnitude > near + 5));
		NoErrors();
	}

	// A9: with the AI inspector's "traffic always attacks the player" on (the host's set line), a walker the player
	// punches fights back: the attack system arms him (pistol or uzi, with that gun's shooting distance), and close
	// to the player he turns to him and his blows take the player's life.
	[Fact]
	public void A9_AttackSystem_APunchedWalkerArmsAndHitsBack()
	{
		var player = Play();
		Inspector.Set("AI_Manager", "AI_Manager.trafficAlwaysAttackPlayer", "true");
		var fighter = NearestWalker(player);
		Punch(player, fighter.Input.currentPlayer);
		Assert.Same(player.transform, fighter.AiTarget.Trfm);
		Assert.Contains(fighter.Input.currentPlayer.weapones, w => w.type == Weapone.Type.Player_Pistol || w.type == Weapone.Type.Player_Uzi);
		Assert.InRange(fighter.GetAttackSystem().distToShoot, 1.5f, 22);
		float life = player.live;
		Assert.True(Until(() => player.live < life, 200));
		NoErrors();
	}

	// A16: the AI debug overlay, switched by its inspector's button (no input in the player), cycles off, stats, stats
	// with lines; with lines each hunting officer's path to the player is drawn.
	[Fact]
	public void A16_DebugOverlay_CyclesAndDrawsTheOfficersPaths()
	{
		Play();
		var manager = AI_Manager.me;
		Assert.False(manager.isNeedOnGUI());
		manager.TurnAIDebug();
		manager.TurnAIDebug();
		Assert.Equal(DebugState.MSAndLines, manager.debugState);
		Patrol();
		PoliceManager.me.Stars++;	// the inspector's add-a-star button (a crime earns it: A10, A12)
		AI_Police cop = null;
		Assert.True(Until(() => (cop = All<AI_Police>().FirstOrDefault(c => c.CurrentState == PoliceState.MoveToTarget)) && cop.GetComponent<LineRenderer>()));
		manager.OnGUI_Manual();
		var line = cop.GetComponent<LineRenderer>();
		Assert.True(Until(() => line.enabled && line.positionCount >= 2, 30));
		manager.TurnAIDebug();
		Assert.False(manager.isNeedOnGUI());
		Assert.False(line.enabled);
	}

	// A14: a click on the full map (Escape, Map) puts the user's point 40 m ahead of the player: once back in the game,
	// its pointer marks it in the middle of the screen; turned round (the mouse), the point behind puts the pointer on
	// the bottom edge with its arrow.
	[Fact]
	public void A14_TargetPointer_MarksTheUsersPointOnScreenOrAtTheEdge()
	{
		Play();
		Hold(KeyCode.Escape, 1);
		Click("Map");
		EngineLoop.Frame();
		Input.SetMouse(new Vector2(960, 740));	// 200 pixels north of the map's centre, the player
		Hold(KeyCode.Mouse0, 1);
		Assert.True(MiniMap_Icon.globalUserPoint.enabled);
		Hold(KeyCode.Escape, 1);
		TargetPointerData pointer = null;
		Assert.True(Until(() => pointer = GameUI.me.rectUI.GetComponentInChildren<TargetPointerData>(), 5));
		Assert.Same(MiniMap_Icon.globalUserPoint.transform, pointer.target.transform);
		Assert.True(Until(() => pointer.transform.Find("Scale/Center").gameObject.activeSelf, 5));
		Assert.InRange(pointer.uiPos.x, 900, 1020);
		Input.SetAxis("Mouse X", 1);
		Until(() => Cam.me.unityCam.transform.forward.z < -0.9f, 200);
		Input.SetAxis("Mouse X", 0);
		EngineLoop.Frame();
		Assert.True(pointer.transform.Find("Scale/Down").gameObject.activeSelf);
		Assert.False(pointer.transform.Find("Scale/Center").gameObject.activeSelf);
		Assert.Equal(0, pointer.GetComponent<RectTransform>().anchoredPosition.y);
		NoErrors();
	}

	// A15: getting into a car of the street with E, the hands reach for their IK targets (the door's handle, then the
	// wheel) step by step: an effector's weight rises to 1 with the full-body IK on; out of the car (E) the hands let go.
	[Fact]
	public void A15_HandIK_ReachesForTheDoorAndTheWheelWhileEntering()
	{
		var player = Play();
		var car = (CarControl)ControlArray.byType(ControlArray.Type.Car).GetOrCreateByName("Sedan").control;
		car.SetPosAndRot(player.body_pos + new Vector3(3, 0.5f, 0), Quaternion.identity);	// a car of the street by him (no input)
		EngineLoop.Frames(5);
		var hands = new[] { player.player_ik.ik_hand_left, player.player_ik.ik_hand_right };
		Hold(KeyCode.E, 1);
		float door = 0;
		for (int i = 0; i < 600 && player.InCar.carState != PlayerInCar.CarState.InCar; i++)
		{
			EngineLoop.Frame();
			door = Mathf.Max(door, hands.Where(h => h.targets.Contains(player.player_ik.door_ik)).Select(h => h.effector.positionWeight).DefaultIfEmpty().Max());
		}
		Assert.True(door > 0.5f, "door " + door);
		var wheel = car.steringWheel.data;
		float Off() => (hands[0].tr.position - wheel.ik_left.transform.position).magnitude;
		Until(() => Off() < 0.01f && hands[0].effector.positionWeight >= 1, 150);	// the door is closed first, then the hand takes the wheel
		Assert.Same(wheel.ik_left, hands[0].targets.Last());
		Assert.Equal(1, hands[0].effector.positionWeight);
		Assert.True(Off() < 0.01f, "off " + Off());
		Assert.True(player.ik.enabled);
		Hold(KeyCode.E, 1);
		Until(() => !player.parent_control && hands.Max(h => h.effector.positionWeight) == 0);
		Assert.False(player.parent_control);
		Assert.Equal(0, hands.Max(h => h.effector.positionWeight));
		NoErrors();
	}

	static readonly Vector3[] zones = { City.home + new Vector3(20, 0, 0), City.home + new Vector3(0, 0, -31), City.home + new Vector3(20, 0, 30) };

	// One frame of driving at a point (DriveAt) off the zones of the garages and the car lot, which stop a car (and off
	// the cars ahead, if asked); a car held up for a second backs off, turning.
	static void Steer(CarControl car, Vector3 to, float speed, ref int held, bool offCars = false)
	{
		held = car.body_linear.magnitude < (offCars ? 3 : 1.5f) ? held + 1 : 0;
		if (held > 50)
		{
			Input.SetKey(KeyCode.W, false);
			Input.SetKey(KeyCode.A, false);
			Input.SetKey(KeyCode.D, true);
			Hold(KeyCode.S, 75);
			held = 0;
		}
		foreach (var z in zones.Select(z => (z, 22f)).Concat(All<CarControl>().Where(c => offCars && c != car).Select(c => (c.body_pos, 10f))))
		{
			var d = z.Item1 - car.body_pos;
			d.y = 0;
			if (d.magnitude < z.Item2 && Vector3.Dot(car.body_dir, d.normalized) > 0.3f)
				to = car.body_pos + (car.body_dir - d.normalized * 1.5f) * 10;
		}
		DriveAt(car, to, speed);
	}

	// The player's car runs down the officers on foot and, once he is wanted, the passers-by near an officer (a star for
	// one, then for every two, then three), the nearest ahead and off the other cars first (none: round the ring road),
	// till the stars come to that many, or the driver is out (an officer pulls him out of a car under 6 m/s within 15 m,
	// or he is shot). One too close to turn onto is passed and come back to: the car keeps going by the officers.
	static bool RunDown(PlayerControl player, CarControl car, int stars)
	{
		float passUntil = 0;
		Vector3 pass = Vector3.zero;
		for (int i = 0, held = 0; i < 3000 && PoliceManager.me.Stars < stars && player.parent_control == car; i++)
		{
			var cops = All<AI_Police>().Where(p => p.Input && p.Input.currentPlayer && p.Input.currentPlayer.isAlive).ToArray();
			var people = cops.Where(p => !p.IsPoliceInCar()).Select(p => p.Input.currentPlayer);
			if (PoliceManager.me.Stars > 0)
				people = people.Concat(Walkers().Select(h => h.Input.currentPlayer).Where(h => h.isAlive && cops.Any(c => (c.BodyPos - h.body_pos).magnitude < 55)));
			float Cost(Vector3 d) => d.magnitude + 25 * (1 - Vector3.Dot(car.body_dir, d.normalized));
			var cars = All<CarControl>().Where(c => c != car).Select(c => c.body_pos).ToArray();
			var target = people.Where(p => !p.parent_control && zones.All(z => (p.body_pos - z).magnitude > 30) && cars.All(c => (p.body_pos - c).magnitude > 8) && (p.body_pos - car.body_pos).magnitude < 90)
				.OrderBy(p => Cost(p.body_pos - car.body_pos)).FirstOrDefault();
			var to = target ? target.body_pos : Ring(car.body_pos);
			var way = to - car.body_pos;
			way.y = 0;
			if (Time.time < passUntil)
				to = pass;
			else if (target && way.magnitude < 14 && Vector3.Dot(car.body_dir, way.normalized) < 0.7f)
			{
				passUntil = Time.time + 2.5f;
				to = pass = car.body_pos + car.body_dir * 30;
			}
			Steer(car, to, 13, ref held);
		}
		return PoliceManager.me.Stars >= stars;
	}

	// The outer ring road's nearest side, 30 m on along it (anticlockwise).
	static Vector3 Ring(Vector3 at)
	{
		var side = new[] { Mathf.Abs(at.z + 100), Mathf.Abs(at.x - 100), Mathf.Abs(at.z - 100), Mathf.Abs(at.x + 100) };
		int s = Array.IndexOf(side, side.Min());
		if (s == 0)
			return at.x > 85 ? new Vector3(100, 0, -85) : new Vector3(Mathf.Min(at.x + 30, 92), 0, -100);
		if (s == 1)
			return at.z > 85 ? new Vector3(85, 0, 100) : new Vector3(100, 0, Mathf.Min(at.z + 30, 92));
		if (s == 2)
			return at.x < -85 ? new Vector3(-100, 0, 85) : new Vector3(Mathf.Max(at.x - 30, -92), 0, 100);
		return at.z < -85 ? new Vector3(-85, 0, -100) : new Vector3(-100, 0, Mathf.Max(at.z - 30, -85));
	}

	// A13: in a car parked at a map spot the player runs down officers and passers-by near them to 3 stars; the barricade
	// timer then runs, and speeding round the ring road he gets a barricade on the road ahead: police UAZs of the pool
	// across it, barriers and cones, guarding officers, a minimap mark. (Pulled out of the car or shot by the police
	// before that, or held up, he starts the game again: up to 6 games.)
	[Fact]
	public void A13_Barricade_AheadOfASpeedingWantedDriver()
	{
		PoliceRoadBarricade barricade = null;
		CarControl car = null;
		for (int tries = 0; tries < 6 && !(barricade && barricade.barricadePoints.Count > 0); tries++)
		{
			if (tries > 0)
				Fresh();
			var player = Play();
			barricade = PoliceRoadBarricade.me;
			car = ParkedCar(player);
			bool ok = RunDown(player, car, 3);
			for (int i = 0, held = 0; ok && i < 1500 && barricade.barricadePoints.Count == 0 && player.parent_control == car; i++)
			{
				var to = Ring(car.body_pos);
				Steer(car, to, Mathf.Abs(to.x) > 99 && Mathf.Abs(to.z) > 84 || Mathf.Abs(to.z) > 99 && Mathf.Abs(to.x) > 84 ? 8 : 16, ref held, true);	// (slower round the corners)
			}
		}
		Input.SetKey(KeyCode.W, false);
		var mark = Assert.Single(barricade.barricadePoints);
		Assert.True(mark.GetComponent<MiniMap_Icon>());
		Assert.True(Vector3.Dot(car.body_dir, (mark.transform.position - car.body_pos).normalized) > 0.5f);
		Assert.False(PoliceManager.me.CanSpawnBarricade);
		Assert.Contains(All<BoxCollider>(), c => c.name.StartsWith("Cone"));
		Assert.Contains(All<BoxCollider>(), c => c.name.StartsWith("RoadBarrage"));
		Assert.True(Until(() => All<CarControl>().Any(c => c.name == "UAZ" && c != car && (c.body_pos - mark.transform.position).magnitude < 15 && !c.GetHandleInput()), 100));	// (made in a few frames; the police cars that chase are UAZs too)
		Assert.True(Until(() => All<AI_Police>().Any(p => p.CurrentState == PoliceState.GuardBarricade), 200));
	}
}
