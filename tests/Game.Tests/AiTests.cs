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

	static PlayerControl Walker() => All<AI_Human_Traffic>().First(h => h.enabled && !h.Input.ai.isPolice).Input.currentPlayer;

	static void Hit(Control victim, Control by, float damage)
	{
		var blow = new ImpactHandler.Data { type = ImpactHandler.Type.HandHit, pos = victim.body_pos + Vector3.up, dir = Vector3.forward, humanDamage = damage, who = WhoKill.Init(by), from = by };
		victim.body.GetComponent<ImpactHandler>().Impact(ref blow);
	}

	// A12: the player beats a passer-by near a patrolling officer: a star is raised, every officer stops being
	// traffic and hunts the player (police cars drive to him); an officer on foot walks up to him.
	[Fact]
	public void A12_PoliceChase_CrimeNearAPatrolRaisesAStarAndThePoliceCome()
	{
		var player = Game();
		var cops = All<AI_Police>();
		Assert.All(cops, c => Assert.Contains(c.CurrentState, new[] { PoliceState.IamTraffic, PoliceState.InCar }));
		var walker = Walker();
		walker.SetPosAndRot(player.body_pos + new Vector3(2, 0, 0), Quaternion.identity);
		EngineLoop.Frame();
		Hit(walker, player, 20);
		Assert.Equal(1, PoliceManager.me.Stars);
		EngineLoop.Frames(2);
		Assert.Same(player.transform, PoliceManager.me.Target);
		var onFoot = cops.First(c => !c.IsPoliceInCar());
		Assert.Equal(PoliceState.MoveToTarget, onFoot.CurrentState);
		Assert.All(cops.Where(c => c.IsPoliceInCar()), c => Assert.Equal(PoliceState.InCar, c.CurrentState));
		float from = (onFoot.BodyPos - player.body_pos).magnitude;
		for (int i = 0; i < 300 && player.isAlive && (onFoot.BodyPos - player.body_pos).magnitude > from - 15; i++)
			EngineLoop.Frame();	// (a police car that drives up may run him over first)
		Assert.True((onFoot.BodyPos - player.body_pos).magnitude < from - 3);
		NoErrors();
	}

	// A1: one tick drives every brain: each NPC's AI_Core is in AI_Manager's list and follows its body
	// (BodyPos); an NPC whose input goes away leaves the list.
	[Fact]
	public void A1_TickLoop_EveryBrainIsListedAndFollowsItsBody()
	{
		Game();
		var cores = All<AI_Core>();
		Assert.NotEmpty(cores);
		Assert.All(cores, c => Assert.Contains(c, AI_Manager.AIs));
		var walker = All<AI_Human_Traffic>().First(h => !h.Input.ai.isPolice);
		var from = walker.BodyPos;
		EngineLoop.Frames(30);
		Assert.Equal(walker.Input.currentPlayer.body_pos, walker.BodyPos);
		Assert.NotEqual(from, walker.BodyPos);
		UnityEngine.Object.Destroy(walker.Input.gameObject);
		EngineLoop.Frame();
		Assert.DoesNotContain(walker, AI_Manager.AIs);
		NoErrors();
	}

	// A2: an NPC's brain is switched by its AI: a walker's, a driver's (the walker's goes), a police officer's;
	// taking it out of every body clears it; a hit is passed on to its brains (the walker runs off or fights). At
	// tear-down an officer at the wheel leaves his car, his brain switched to the car AI on an object already off.
	[Fact]
	public void A2_BrainSwitch_WalkerDriverPoliceAndHitsPassedOn()
	{
		var player = Game();
		var man = (PlayerControl)ControlArray.byType(ControlArray.Type.Human).GetOrCreateByName("Male").control;
		man.SetPosAndRot(player.body_pos + new Vector3(3, 0, 0), Quaternion.identity);
		var input = InputControl.Create("Test AI", InputControl.Type.Ai, man);
		var walker = input.ai.InitAiHumanTraffic();
		Assert.True(input.ai.isHumanTraffic());
		input.ai.InitAiCarTraffic();
		EngineLoop.Frame();
		Assert.True(input.ai.isCarTraffic());
		Assert.False(walker);
		input.ai.DeInitAll();
		walker = input.ai.InitAiHumanTraffic();
		Assert.NotNull(input.ai.InitAiPoliceTraffic(Weapone.Type.Player_Pistol));
		Assert.True(input.ai.isPolice);
		EngineLoop.Frames(2);

		var other = All<AI_Human_Traffic>().First(h => h.enabled && !h.Input.ai.isPolice);
		Hit(other.Input.currentPlayer, player, 10);
		Assert.True(other.isPanic || other.AiTarget.Trfm == player.transform, "panic " + other.isPanic + " live " + other.Input.currentPlayer.live + " target " + other.AiTarget.Trfm + " cores " + other.Input.GetComponents<AI_Core>().Length);
		Assert.Contains(All<AI_Police>(), c => c.IsPoliceInCar());
		EngineLoop.Reset();
		NoErrors();
	}

	// A3: the spawners keep their traffic around the camera: walkers on the pavements and cars with a driver
	// on the roads, placed on the ground; each item counts for its spawner.
	[Fact]
	public void A3_SpawnQueue_WalkersAndDrivenCarsAppearAroundTheCamera()
	{
		Game();
		var walkers = All<AI_Human_Traffic>().Where(h => !h.Input.ai.isPolice).ToArray();
		var drivers = All<AI_Car_Traffic>().Where(c => !c.Input.ai.isPolice).ToArray();
		var human = TrafficSpawner.GetByType(ControlArray.Type.Human);
		var car = TrafficSpawner.GetByType(ControlArray.Type.Car);
		Assert.Equal(human.useMaxCount, walkers.Length);
		Assert.Equal(car.useMaxCount, drivers.Length);
		Assert.Equal(human.useMaxCount, human.count);
		foreach (var w in walkers)
			Assert.InRange(w.BodyPos.y, -0.1f, 0.3f);
		foreach (var d in drivers)
			Assert.IsType<CarControl>(d.Input.current.parent_control);
		Assert.Equal(0, AI_TrafficCreator.me.GetCountInQueueByType(ControlArray.Type.Human));
		NoErrors();
	}

	// A6: the road graph (Resources AI/CityRoads) is built into lane blocks; the city's squares hold the car and
	// pavement blocks near a point; the roads draw their mesh for the minimap.
	[Fact]
	public void A6_RoadGraph_BlocksInSquaresAndTheMinimapMesh()
	{
		var player = Game(5);
		var roads = TrafficSpawner.GetByType(ControlArray.Type.Car).blocks;
		Assert.True(roads.blocks.Count >= 32);
		var near = SectorsXZ.me.GetSectorsByPosAndRadius(player.body_pos, 30);
		Assert.Contains(near, s => s.carBlocksSector.Count > 0);
		Assert.Contains(near, s => s.humanBlocksSector.Count > 0);
		Assert.Empty(SectorsXZ.me.GetSectorsByPosAndRadius(new Vector3(5000, 0, 5000), 30));
		var traffic = AI_Trassa.trasses.First(t => t && t.type == AI_Trassa.Type.Traffic);
		traffic.ShowMeshForMiniMap();
		Assert.Equal(LayerMask.NameToLayer("MiniMap"), traffic.gameObject.layer);
		Assert.NotEmpty(traffic.GetComponent<MeshFilter>().sharedMesh.vertices);
		NoErrors();
	}

	// A car of the pool parked beside the player, facing along yaw, and E to take its wheel (a street car he takes).
	static CarControl TakeCar(PlayerControl player, Vector3 at, float yaw)
	{
		var car = (CarControl)ControlArray.byType(ControlArray.Type.Car).GetOrCreateByName("Sedan").control;
		car.SetPosAndRot(at + new Vector3(0, 0.5f, 0), Quaternion.Euler(0, yaw, 0));
		player.SetPosAndRot(at + Quaternion.Euler(0, yaw, 0) * new Vector3(-2.5f, 0, 0), player.body_rot);
		EngineLoop.Frames(5);
		Hold(KeyCode.E, 1);
		for (int i = 0; i < 300 && player.InCar.carState != PlayerInCar.CarState.InCar; i++)
			EngineLoop.Frame();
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

	// A10: the player's car hits a walker near an officer: a star, the star panel shows, the first icon full;
	// he drives out of the city and stops there: with no officer within reach for the hide time the stars go and
	// the panel fades away; the player's death takes them all.
	[Fact]
	public void A10_WantedLevel_StarsShowFadeWhenHiddenAndResetOnDeath()
	{
		var player = Game();
		var car = TakeCar(player, player.body_pos + new Vector3(4, 0, -4), 143);
		var walker = Walker();
		walker.SetPosAndRot(car.body_pos + car.body_dir * 3, Quaternion.identity);
		Assert.Contains(All<AI_Police>(), c => (c.BodyPos - walker.body_pos).magnitude < PoliceManager.me.minDistToAddPolicePoints);
		Hit(walker, car, 20);	// (the car's blow: walkers step out of a slow car's way)
		Assert.Equal(1, PoliceManager.me.Stars);
		float starred = Time.time;
		EngineLoop.Frames(3);
		var panel = StarsManager.me.GetComponent<UnityEngine.UI.Image>();
		Assert.True(panel.enabled);
		var first = StarsManager.me.transform.GetChild(0).GetComponent<PoliceStarUI>();
		Assert.True(first.gameObject.activeSelf);
		Assert.Same(StarsManager.me.FullStarImage, first.image.sprite);
		var hide = new Vector3(30, 0, -250);	// 140 m from the pavements: no police are made there
		for (int i = 0; i < 1500 && (car.body_pos - hide).magnitude > 15; i++)
			DriveAt(car, hide, 20);
		for (int i = 0; i < 3000 && PoliceManager.me.Stars > 0; i++)	// (the hide time grows with the police out: 20 to 60 s)
		{
			var chaser = All<AI_Police>().Select(c => c.BodyPos).Where(p => (p - car.body_pos).magnitude < 60).ToArray();
			if (chaser.Length == 0)
			{
				Input.SetKey(KeyCode.W, false);
				Input.SetKey(KeyCode.S, car.body_linear.z > 0.5f);
				EngineLoop.Frame();
				continue;
			}
			var away = (car.body_pos - chaser[0]).normalized * 40;	// a police car that follows him: on, round the field
			for (int k = 0; k < 12 && (Mathf.Abs((car.body_pos + away).x) > 250 || Mathf.Abs((car.body_pos + away).z) > 250); k++)
				away = Quaternion.Euler(0, 30, 0) * away;
			Input.SetKey(KeyCode.S, false);
			DriveAt(car, car.body_pos + away, 20);
		}
		Input.SetKey(KeyCode.S, false);
		Assert.Equal(0, PoliceManager.me.Stars);
		Assert.True(Time.time - starred > PoliceManager.me.hidePoliceCurve.Evaluate(0));
		EngineLoop.Frames(100);
		Assert.False(panel.enabled);
		NoErrors();

		PoliceManager.me.AddPointsToStar();
		PoliceManager.me.AddPointsToStar();
		player.SetLive(0);
		EngineLoop.Frame();
		Assert.Equal(0, PoliceManager.me.Stars);
		Assert.Equal(0, PoliceManager.me.LastStars);
	}

	// A11: without stars the police still patrol: an officer on foot in police clothes and an
	// officer at the wheel of a police car (PoliceCarSkins), one of each (those still being made count); at 4
	// stars more police come; the weapon table gives pistol, uzi, ak47, famas.
	[Fact]
	public void A11_PoliceSpawn_PatrolsAtNoStarsAndMoreWithStars()
	{
		Game();
		var cops = All<AI_Police>();
		Assert.Equal(2, cops.Length);
		var walking = cops.First(c => !c.IsPoliceInCar()).Input.currentPlayer;
		Assert.Equal("police_shirt", walking.saveLoad.GetCurSkinByType(PlayerSkin.Type.TShort).skin.name);
		var driving = cops.First(c => c.IsPoliceInCar()).Input.currentPlayer;
		Assert.Equal("Sedan", driving.parent_control.name);
		Assert.Same(driving, ((CarControl)driving.parent_control).hadnle_sit.who_sit_here);
		int before = PoliceManager.me.GetCountPolices();
		PoliceManager.me.Stars = 4;
		for (int i = 0; i < 400 && PoliceManager.me.GetCountPolices() <= before; i++)
			EngineLoop.Frame();
		Assert.True(PoliceManager.me.GetCountPolices() > before);
		var spawner = (PoliceSpawner)TrafficSpawner.GetByType(ControlArray.Type.Policeman);
		Assert.Equal(new[] { Weapone.Type.Player_Pistol, Weapone.Type.Player_Uzi, Weapone.Type.Player_Ak47, Weapone.Type.Player_Famas },
			Enumerable.Range(0, 4).Select(spawner.GetWeaponByIndex));
	}

	// A4: the city map's spots for standing people and parked cars (Map.bytes): a spot 40-60 m (a car's 50-70 m)
	// from the camera gets a pooled human (car) half of the times, placed on the spot, the human standing still by
	// its AI. The test lets each spot's half fall for making.
	[Fact]
	public void A4_MapSpots_StandingPeopleAndParkedCarsAppearAtTheirSpots()
	{
		MapProLoader.wasLoaded = false;
		Game(10);
		for (int i = 0; i < 300 && (All<SpawnHuman>().Length < 3 || All<SpawnCar>().Length < 3); i++)
			EngineLoop.Frame();
		var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
		System.Array.ForEach(All<SpawnHuman>(), h => typeof(SpawnHuman).GetField("state", flags).SetValue(h, SpawnHuman.State.WillCreate));
		System.Array.ForEach(All<SpawnCar>(), c => typeof(SpawnCar).GetField("state", flags).SetValue(c, SpawnCar.State.WillCreate));
		var people = All<SpawnHuman>().Select(h => h.transform.position).ToArray();
		var parking = All<SpawnCar>().Select(c => c.transform.position).ToArray();
		AI_Human_Traffic[] standing = null;
		CarControl[] parked = null;
		for (int i = 0; i < 400 && !(standing?.Length > 0 && parked?.Length > 0); i++)
		{
			EngineLoop.Frame();
			standing = All<AI_Human_Traffic>().Where(h => people.Any(p => (h.BodyPos - p).magnitude < 0.5f)).ToArray();
			parked = All<CarControl>().Where(c => parking.Any(p => (c.body.position - p).magnitude < 2)).ToArray();
		}
		Assert.NotEmpty(standing);
		Assert.NotEmpty(parked);
		EngineLoop.Frames(100);
		Assert.All(standing, h => Assert.Contains(people, p => (h.BodyPos - p).magnitude < 0.5f));
		NoErrors();
	}

	// A5: the player starts at his home spot; a dead player is brought back to life at the nearest hospital (the
	// police left at home go back to the pool with their officers: no officer's AI stays on a pooled body); the
	// first online spawn point is the NetPos spot.
	[Fact]
	public void A5_SpawnPoints_HomeHospitalAndNetSpawn()
	{
		var player = Game(10);
		Assert.True((player.body_pos - City.home).magnitude < 0.5f);
		Assert.Equal(new Vector3(90, 0.1f, 110), SpawnPos.NearHospital(player.body_pos).pos);
		Assert.Equal(new Vector3(0, 0.1f, -110), SpawnPos.FirstNetPos());
		player.SetLive(0);
		for (int i = 0; i < 600 && player.isDead; i++)
			EngineLoop.Frame();
		EngineLoop.Frames(100);
		Assert.Equal(100, player.live);
		Assert.True((player.body_pos - new Vector3(90, 0.1f, 110)).magnitude < 5);
		Assert.DoesNotContain(All<AI_Police>(), p => !p.Input.currentOrParent.gameObject.activeInHierarchy);
	}

	// A7: the player walks from home onto the street's lane, just past the corner (the spot): a street car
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

	// A8: a walker walks the pavement; shooting near it makes it run away (panic); a fighter takes a gun.
	[Fact]
	public void A8_Pedestrian_WalksPanicsAtShotsAndFights()
	{
		var player = Game();
		for (int i = 0; i < 500 && All<AI_Human_Traffic>().Count(h => h.enabled && !h.Input.ai.isPolice) < 2; i++)
			EngineLoop.Frame();	// the traffic makes people as each frame's real time allows
		var walkers = All<AI_Human_Traffic>().Where(h => h.enabled && !h.Input.ai.isPolice).ToArray();
		var from = walkers.Select(w => w.BodyPos).ToArray();
		EngineLoop.Frames(50);
		Assert.Contains(Enumerable.Range(0, walkers.Length), i => (walkers[i].BodyPos - from[i]).magnitude > 1);
		var walker = walkers[0];
		walker.Input.ai.NearShooting(player);
		Assert.True(walker.isPanic);
		AI_Human_Traffic fighter = null;
		for (int i = 0; i < 500 && !(fighter = All<AI_Human_Traffic>().FirstOrDefault(h => h.enabled && !h.Input.ai.isPolice && h != walker)); i++)
			EngineLoop.Frame();
		fighter.AiTarget = new AI_Target(player.transform);
		fighter.StartFight();
		EngineLoop.Frames(5);
		var gun = fighter.Input.currentPlayer.selectWeapone;
		Assert.True(gun.type == Weapone.Type.Player_Pistol || gun.type == Weapone.Type.Player_Uzi);
		NoErrors();
	}

	// A9: a passer-by made to fight the player is armed by the attack system (pistol or uzi, with that gun's
	// shooting distance), turns to the player and presses fire.
	[Fact]
	public void A9_AttackSystem_FighterArmsAimsAndFires()
	{
		var player = Game();
		var fighter = All<AI_Human_Traffic>().First(h => h.enabled && !h.Input.ai.isPolice);
		var man = fighter.Input.currentPlayer;
		man.SetPosAndRot(player.body_pos + new Vector3(0, 0, 4), Quaternion.identity);
		fighter.AiTarget = new AI_Target(player.transform);
		fighter.StartFight();
		Assert.Contains(man.selectWeapone.type, new[] { Weapone.Type.Player_Pistol, Weapone.Type.Player_Uzi });
		Assert.InRange(fighter.GetAttackSystem().distToShoot, 12, 22);
		bool fired = false;
		for (int i = 0; i < 400 && !fired; i++)
		{
			EngineLoop.Frame();
			fired = fighter.Input.buts.isPressed(InputBut.But.Human_Fire);
		}
		Assert.True(fired);
		Assert.True(Vector3.Angle(man.cur_cam_dir * Vector3.forward, player.body_pos - man.body_pos) < 20);
		NoErrors();
	}

	// A16: the AI debug overlay cycles off, stats, stats with lines; with lines each hunting officer's path
	// to the player is drawn.
	[Fact]
	public void A16_DebugOverlay_CyclesAndDrawsTheOfficersPaths()
	{
		var player = Game();
		var manager = AI_Manager.me;
		Assert.False(manager.isNeedOnGUI());
		manager.TurnAIDebug();
		manager.TurnAIDebug();
		Assert.Equal(DebugState.MSAndLines, manager.debugState);
		PoliceManager.me.Stars = 1;
		EngineLoop.Frames(30);
		manager.OnGUI_Manual();
		var cop = All<AI_Police>().First(c => c.CurrentState == PoliceState.MoveToTarget);
		var line = cop.GetComponent<LineRenderer>();
		Assert.True(line.enabled && line.positionCount >= 2);
		manager.TurnAIDebug();
		Assert.False(manager.isNeedOnGUI());
		Assert.False(line.enabled);
	}

	// A14: a target 100 m ahead of the camera is marked by the pointer in the middle of the screen's picture
	// (smaller with the distance); a target behind the camera puts the pointer on the bottom edge with its arrow.
	[Fact]
	public void A14_TargetPointer_MarksTheTargetOnScreenOrAtTheEdge()
	{
		var player = Game(5);
		var cam = Cam.me.unityCam.transform;
		var ahead = new GameObject("Ahead");
		ahead.transform.position = cam.position + cam.forward * 100;
		ahead.AddComponent<TargetPointer>();
		var behind = new GameObject("Behind");
		behind.transform.position = cam.position - cam.forward * 50;
		behind.AddComponent<TargetPointer>();
		EngineLoop.Frames(2);
		var pointers = GameUI.me.rectUI.GetComponentsInChildren<TargetPointerData>();
		var front = pointers.Single(p => p.target.name == "Ahead");
		var back = pointers.Single(p => p.target.name == "Behind");
		var screen = GameUI.me.rectUI.sizeDelta;
		Assert.True(front.transform.Find("Scale/Center").gameObject.activeSelf);
		Assert.InRange(front.uiPos.x, 0, screen.x);
		Assert.True(front.transform.Find("Scale").localScale.x < 1);
		Assert.True(back.transform.Find("Scale/Down").gameObject.activeSelf);
		Assert.False(back.transform.Find("Scale/Center").gameObject.activeSelf);
		Assert.Equal(0, back.GetComponent<RectTransform>().anchoredPosition.y);
		NoErrors();
	}

	// A15: getting into a car with E, the hands reach for their IK targets (the door's handle, then the wheel)
	// step by step: an effector's weight rises to 1 with the full-body IK on; out of the car the hands let go.
	[Fact]
	public void A15_HandIK_ReachesForTheDoorAndTheWheelWhileEntering()
	{
		var player = Game(5);
		var car = CarWorld.Car(player.body_pos + new Vector3(3, 0, 0));
		EngineLoop.Frames(5);
		var hands = new[] { player.player_ik.ik_hand_left, player.player_ik.ik_hand_right };
		Hold(KeyCode.E, 1);
		float door = 0;
		for (int i = 0; i < 300 && player.InCar.carState != PlayerInCar.CarState.InCar; i++)
		{
			EngineLoop.Frame();
			door = Mathf.Max(door, hands.Where(h => h.targets.Contains(player.player_ik.door_ik)).Select(h => h.effector.positionWeight).DefaultIfEmpty().Max());
		}
		Assert.True(door > 0.5f, "door " + door);
		var wheel = car.steringWheel.data;
		float Off() => (hands[0].tr.position - wheel.ik_left.transform.position).magnitude;
		for (int i = 0; i < 150 && (Off() >= 0.01f || hands[0].effector.positionWeight < 1); i++)
			EngineLoop.Frame();	// the door is closed first, then the hand takes the wheel
		Assert.Same(wheel.ik_left, hands[0].targets.Last());
		Assert.Equal(1, hands[0].effector.positionWeight);
		Assert.True(Off() < 0.01f, "off " + Off());
		Assert.True(player.ik.enabled);
		Hold(KeyCode.E, 1);
		for (int i = 0; i < 300 && (player.parent_control || hands.Max(h => h.effector.positionWeight) > 0); i++)
			EngineLoop.Frame();
		Assert.False(player.parent_control);
		Assert.Equal(0, hands.Max(h => h.effector.positionWeight));
		NoErrors();
	}

	// A13: at 3 stars the barricade timer runs; the player speeding along the road then gets a barricade on the
	// road ahead: police UAZs of the pool across it, barriers and cones, guarding officers, a minimap mark.
	[Fact]
	public void A13_Barricade_AheadOfASpeedingWantedDriver()
	{
		var player = Game(5);
		var car = TakeCar(player, new Vector3(-90, 0, -100), 90);
		PoliceManager.me.Stars = 3;	// (the wanted level that crimes earn, A10)
		var barricade = PoliceRoadBarricade.me;
		for (int i = 0; i < 400 && barricade.barricadePoints.Count == 0; i++)
			DriveAt(car, new Vector3(car.body_pos.x + 30, 0, -100), 20);
		Input.SetKey(KeyCode.W, false);
		var mark = Assert.Single(barricade.barricadePoints);
		Assert.True(mark.GetComponent<MiniMap_Icon>());
		Assert.True(mark.transform.position.x > car.body_pos.x + 20);
		Assert.False(PoliceManager.me.CanSpawnBarricade);
		Assert.Contains(All<BoxCollider>(), c => c.name.StartsWith("Cone"));
		Assert.Contains(All<BoxCollider>(), c => c.name.StartsWith("RoadBarrage"));
		for (int i = 0; i < 100 && !All<CarControl>().Any(c => c.name == "UAZ" && (c.body_pos - mark.transform.position).magnitude < 15); i++)
			EngineLoop.Frame();
		Assert.Contains(All<CarControl>(), c => c.name == "UAZ" && (c.body_pos - mark.transform.position).magnitude < 15 && !c.GetHandleInput());
		EngineLoop.Frames(30);
		Assert.Contains(All<AI_Police>(), p => p.CurrentState == PoliceState.GuardBarricade);
	}
}
