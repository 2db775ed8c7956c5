using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class CarTests : World
{
	readonly ITestOutputHelper output;

	public CarTests(ITestOutputHelper output)
	{
		this.output = output;
	}

	// C1: the player at the wheel drives: gas speeds the car up along its nose as the engine starts, its rpm
	// climbs and it takes first gear; steering left turns it left; the brake slows it down.
	[Fact]
	public void C1_Drive_GasSpeedsUpSteeringTurnsBrakeSlows()
	{
		var player = Play();
		var car = CarWorld.Car(player.body_pos + new Vector3(3, 0, 0));
		EngineLoop.Frames(5);
		player.SetParentControl(car);
		Input.SetKey(KeyCode.W, true);
		EngineLoop.Frames(100);
		var engine = car.ph_car.engine;
		Assert.Equal(CarEngine.State.Enabled, engine.cur_state);
		Assert.True(engine.cur_gear >= 1 && engine.rpm > 1000);
		float speed = car.body_linear.z;
		Assert.True(speed > 4 && Mathf.Abs(car.body_linear.x) < 0.5f);
		Input.SetKey(KeyCode.A, true);
		EngineLoop.Frames(50);
		Input.SetKey(KeyCode.A, false);
		Input.SetKey(KeyCode.W, false);
		Assert.InRange(car.body.rotation.eulerAngles.y, 270, 355);
		speed = car.body_linear.z;
		Input.SetKey(KeyCode.S, true);
		EngineLoop.Frames(50);
		Input.SetKey(KeyCode.S, false);
		Assert.True(car.body_linear.z < speed - 2);
	}

	// C8: the Esc menu's car page shows the car at its price; with too little money Buy opens the shop, with
	// enough it pays the coins, records the car as his (PlayerPrefs "CarSell") and unlocks it.
	[Fact]
	public void C8_BuyCar_CarPageSellsTheCarForCoins()
	{
		Play();
		CarSell.alreadyBuy.Clear();
		Hold(KeyCode.Escape, 1);
		Click("But_Car");
		EngineLoop.Frame();
		Assert.Equal("Lada Sedan", EditCar_UI.me.shopItem.car_name.text);
		Click("BuyCar");
		EngineLoop.Frame();
		Click("Buy");
		EngineLoop.Frame();
		Assert.False(CarSell.isBuyIt("Sedan"));
		Assert.True(MenuShop.me && MenuShop.me.isActiveAndEnabled);

		Money.Add(6000, "test");
		Click("Back");
		Click("But_Car");
		Click("BuyCar");
		EngineLoop.Frame();
		var buy = UnityEngine.Object.FindObjectOfType<MenuBuy>();
		Assert.Equal(5000, buy.items.Single().cost);
		Assert.Equal("5 000", buy.totalCoins.txtPrice.text);
		Click("Buy");
		Assert.Equal(1000, Money.Count);
		Assert.Equal("Sedan", PlayerPrefs.GetString("CarSell"));
		Assert.False(EditCar_Preview.me.car.isLocked);
		Assert.Empty(errors);
	}

	// C8: at the city's car lot the car for sale stands locked once the player comes in; stepping to it opens
	// "Buy Car" at its price; buying pays the coins and unlocks it.
	[Fact]
	public void C8_BuyCar_TheLotSellsItsCarAndUnlocksIt()
	{
		var player = Play();
		CarSell.alreadyBuy.Clear();
		Money.Add(6000, "test");
		var spot = UnityEngine.Object.FindObjectOfType<CarSellArea>().GetComponentInChildren<CarSell>(true);
		player.SetPosAndRot(spot.transform.position + new Vector3(8, 0, 0), player.body_rot);
		for (int i = 0; i < 100 && !spot.CreatedItem && !FindCar(spot); i++)
			EngineLoop.Frame();
		var car = FindCar(spot);
		Assert.True(car.isLocked);
		player.SetPosAndRot(spot.transform.position, player.body_rot);
		EngineLoop.Frames(3);
		var buy = UnityEngine.Object.FindObjectOfType<MenuBuy>();
		Assert.Equal("Buy Car", buy.window_txt.text);
		Click("Buy");
		Assert.Equal(1000, Money.Count);
		Assert.True(CarSell.isBuyIt("Sedan"));
		Assert.False(car.isLocked);
	}

	// C8: the phone's car shop lists the cars; a car's Buy opens "Buy Car" at its price and buying records it.
	[Fact]
	public void C8_BuyCar_ThePhonesCarShopSellsTheCar()
	{
		Play();
		CarSell.alreadyBuy.Clear();
		Money.Add(5000, "test");
		Hold(KeyCode.Tab, 1);
		Click("CarShop");
		Click("CarsAll");
		EngineLoop.Frame();
		Click("CarItem(Clone)");
		EngineLoop.Frame();
		var shopCar = UnityEngine.Object.FindObjectOfType<App_CarShop_Car>();
		Assert.Equal("Lada Sedan", shopCar.carNameTxt.text);
		Click("BuyInPhone");
		EngineLoop.Frame();
		Assert.Equal(5000, UnityEngine.Object.FindObjectOfType<MenuBuy>().items.Single().cost);
		Click("Buy");
		Assert.Equal(0, Money.Count);
		Assert.True(CarSell.isBuyIt("Sedan"));
	}

	static CarControl FindCar(CarSell spot)
	{
		var place = spot.transform.Find("CarPos").position;
		return UnityEngine.Object.FindObjectsOfType<CarControl>().FirstOrDefault(c => (c.body_pos - place).magnitude < 1.5f);
	}

	// C9: a car delivered to the player stands beside him, his, with its saved tuning; at a home garage (31 m
	// south of home) the user who walks through its shut door into the zone before it gets the car menu for that
	// garage there, the car chosen appears inside, and the door opens as he walks back up to it and stays open
	// while he is inside.
	[Fact]
	public void C9_Delivery_CarComesToThePlayerAndToHisGarage()
	{
		var player = Play();
		var tuned = CarWorld.Car(player.body_pos + new Vector3(40, 0, 0));
		tuned.carMaterial.body.color = new Color(0.1f, 0.2f, 0.9f, 1);
		tuned.GetComponent<CarSaveLoad>().Save();
		CarShop_Item.CreateDeliveryCar("Sedan");
		var car = ControlArray.byType(ControlArray.Type.Car).used_items.Last().control as CarControl;
		Assert.InRange((car.body_pos - player.body_pos).magnitude, 1, 4);
		Assert.Same(player.input, car.inputOwner);
		Assert.Equal(tuned.carMaterial.body.color, car.carMaterial.body.color);

		var door = GarageDoor.arr.Single();	// the home garage that the city lays
		CarSell.alreadyBuy.Add("Lexi");		// the user's own car
		var zone = door.sphere.transform.position;
		Assert.True(WalkTo(player, zone, () => MenuEsc.me && MenuEsc.me.nowSelectCarForGarage == door));
		Assert.InRange((player.body_pos - zone).magnitude, 0, 1.5f);	// the menu opens as he steps into the zone
		Click("NextCar");
		EngineLoop.Frame();
		Click("UseInGarage");
		EngineLoop.Frames(3);
		var inGarage = ControlArray.byType(ControlArray.Type.Car).used_items.Last().control as CarControl;
		Assert.Equal("Lexi", inGarage.name);
		Assert.InRange((inGarage.body_pos - door.spawnCarPos.position).magnitude, 0, 1.5f);
		Assert.False(door.isOpendedNow);
		Assert.True(WalkTo(player, door.transform.position, () => door.isOpendedNow));
		Assert.True(door.doorAnimator.GetBool("open"));
		EngineLoop.Frame();
		Assert.True(door.openSound.isPlaying);	// the opening clip's event
		WalkTo(player, inGarage.body_pos, () => (player.body_pos - inGarage.body_pos).magnitude < 3);
		Assert.True(door.isOpendedNow);
	}

	// Walks the player (W held) towards a point, the mouse turning the camera to it, until the condition holds.
	static bool WalkTo(PlayerControl player, Vector3 to, Func<bool> until)
	{
		Input.SetKey(KeyCode.W, true);
		for (int i = 0; i < 1000 && !until(); i++)
		{
			Vector3 ahead = player.cur_cam_dir * Vector3.forward, way = to - player.body_pos;
			ahead.y = way.y = 0;
			Input.SetAxis("Mouse X", Mathf.Clamp(Vector3.SignedAngle(ahead, way, Vector3.up) * 0.2f, -5, 5));
			EngineLoop.Frame();
		}
		Input.SetAxis("Mouse X", 0);
		Input.SetKey(KeyCode.W, false);
		EngineLoop.Frame();
		return until();
	}

	// C10: beside a car, a tap of E takes the player to its wheel (the enter clip's end seats him: the car is
	// handled by the user, handbrake off); another tap gets him out (the exit clip's events): the seat is free and
	// the empty car holds its handbrake.
	[Fact]
	public void C10_EnterExit_PlayerTakesTheWheelAndGetsOutWithE()
	{
		var player = Play();
		var car = CarWorld.Car(player.body_pos + new Vector3(3, 0, 0));
		EngineLoop.Frames(5);
		Hold(KeyCode.E, 1);	// a tap: let go within 250 ms of the real clock
		for (int i = 0; i < 300 && player.InCar.carState != PlayerInCar.CarState.InCar; i++)
			EngineLoop.Frame();
		Assert.Same(player, car.hadnle_sit.who_sit_here);
		EngineLoop.Frames(2);
		Assert.True(car.nowHandleUser && player.body_collider.isTrigger);
		Assert.Equal(0, car.ph_car.user_input.v_hadbreak);
		Hold(KeyCode.E, 1);
		Assert.Equal(PlayerInCar.CarState.StartCarExit, player.InCar.carState);
		for (int i = 0; i < 200 && player.parent_control; i++)
			EngineLoop.Frame();
		EngineLoop.Frames(3);
		Assert.False(player.parent_control);
		Assert.Null(car.hadnle_sit.who_sit_here);
		Assert.Equal(PlayerInCar.CarState.None, player.InCar.carState);
		Assert.Equal(1, car.ph_car.user_input.v_hadbreak);
	}

	// C11: at the wheel of a forklift the mouse wheel lifts the forks (to 3 m at most) and tilts them (to 9 degrees);
	// the forks follow step by step.
	[Fact]
	public void C11_ForkLift_MouseWheelLiftsAndTiltsTheForks()
	{
		var player = Play();
		var car = CarWorld.Car(player.body_pos + new Vector3(3, 0, 0), 0, "ForkLift");
		var fork = car.GetComponent<CarSystem_ForkLift>();
		EngineLoop.Frames(5);
		player.SetParentControl(car);
		EngineLoop.Frames(5);
		Scroll(new Vector2(0.2f, 1), 5);
		Assert.Equal(0.5f, fork.targetPos, 3);
		Assert.Equal(0f, fork.targetRot, 3);
		Scroll(new Vector2(3, 1), 40);
		for (int i = 0; i < 400 && fork.curPos < fork.targetPos; i++)
			EngineLoop.Frame();
		Assert.Equal(3f, fork.targetPos, 3);
		Assert.Equal(9f, fork.targetRot, 3);
		Assert.Equal(3f, fork.move.localPosition.y, 3);
		Assert.True(fork.liftMove.localPosition.y > 0.5f);
		Assert.Equal(351f, fork.rootPitch.localRotation.eulerAngles.x, 1);
	}

	// C12: the Car Parking game's parking mission (Events, its third tile): the user walks to its car, gets in with E
	// and drives it onto its spot 10 m ahead; once it stands there still, straight and centred, the mission is won.
	[Fact]
	public void C12_Parking_DrivenOntoItsSpotAndStoppedWins()
	{
		var player = PlayCarParking();
		try
		{
			var car = ParkingCar(player, out var spot);
			for (int i = 0; i < 1000 && car.body_pos.x < spot.position.x - 0.4f; i++)
			{
				Input.SetKey(KeyCode.W, car.body_linear.z < 1.5f);
				EngineLoop.Frame();
			}
			Input.SetKey(KeyCode.W, false);
			Input.SetKey(KeyCode.S, true);
			for (int i = 0; i < 200 && car.body_linear.z > 0.05f; i++)
				EngineLoop.Frame();
			Input.SetKey(KeyCode.S, false);
			for (int i = 0; i < 200 && !MissionResultUI.me; i++)
				EngineLoop.Frame();
			Assert.Equal("park_stop", GameUI.me.parkingInfo.txt.text);
			Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
		}
		finally
		{
			CarParkingEnd();
		}
	}

	// C12: a crash fails it: the user backs the mission's car into the wire pole behind it.
	[Fact]
	public void C12_Parking_ACrashFails()
	{
		var player = PlayCarParking();
		try
		{
			ParkingCar(player, out _);
			Input.SetKey(KeyCode.S, true);
			for (int i = 0; i < 300 && !MissionResultUI.me; i++)
				EngineLoop.Frame();
			Input.SetKey(KeyCode.S, false);
			Assert.True(MissionResultUI.me.misFail.gameObject.activeSelf);
		}
		finally
		{
			CarParkingEnd();
		}
	}

	// C12, A11: a police car that drove off beyond reach goes back to the car pool with its officer, and the parking
	// mission that then takes it from the pool hands the user an empty car (the officer used to stay in it).
	[Fact]
	public void C12_Parking_ThePooledPoliceCarComesWithoutItsOfficer()
	{
		var player = PlayCarParking();
		try
		{
			var cars = ControlArray.byType(ControlArray.Type.Car);
			for (int i = 0; i < 2000 && cars.free_items.Count == 0; i++)
				EngineLoop.Frame();
			var car = ParkingCar(player, out _);
			Assert.Contains(car, cars.used_items.Select(t => t.control));
			Assert.Equal(new Control[] { player }, car.child_controls);
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<AI_Police>(), p => p.Control == car);
		}
		finally
		{
			CarParkingEnd();
		}
	}

	// The Car Parking game, as the host starts it with --identifier com.MadOut.CarParking.
	static PlayerControl PlayCarParking()
	{
		Application.identifier = "com.MadOut.CarParking";
		GameType._curType = GameType.Type.Unknow;
		return Play();
	}

	static void CarParkingEnd()
	{
		Application.identifier = "com.MadOut.BIG";
		GameType._curType = GameType.Type.Unknow;	// the app's own type for the tests after
	}

	// Esc, Events, three presses on the parking mission's tile; the user walks to the car it hands him and gets in (E).
	static CarControl ParkingCar(PlayerControl player, out Transform spot)
	{
		Hold(KeyCode.Escape, 1);
		Click("Events");
		EngineLoop.Frame();
		for (int i = 0; i < 3; i++)
			Click("Event#3");
		for (int i = 0; i < 300 && !MissionBase.me; i++)
		{
			EngineLoop.Frame();
			RaceTests.Later(50);
		}
		var mis = MissionBase.me.GetComponentInChildren<Mis_Car>();
		for (int i = 0; i < 20 && !mis.GetCreatedCar(); i++)
			EngineLoop.Frame();
		var car = mis.GetCreatedCar();
		spot = MissionBase.me.GetComponentInChildren<ParkingPoint>().transform;
		WalkTo(player, car.body_pos, () => (player.body_pos - car.body_pos).magnitude < 2.5f);
		Hold(KeyCode.E, 1);
		for (int i = 0; i < 300 && player.InCar.carState != PlayerInCar.CarState.InCar; i++)
			EngineLoop.Frame();
		Assert.Same(car, player.parent_control);
		return car;
	}

	// C11, C12: the Car Parking game's pallet mission hands the user its forklift: forks lowered, he drives them under
	// the pallet until it touches the forks' backrest, lifts it, carries it to its point and sets it down there: won.
	[Fact]
	public void C12_Pallet_ForkLiftCarriesThePalletToItsPoint()
	{
		GameType._curType = GameType.Type.MadOut_CarParking;
		try
		{
			var player = Play();
			var car = CarParkingMission("Pallet_1", out var mission);
			var fork = car.GetComponent<CarSystem_ForkLift>();
			var pallet = mission.GetComponentInChildren<PalletInfo>().transform;
			var point = mission.transform.Find("Point");
			player.SetParentControl(car);
			EngineLoop.Frames(5);
			Scroll(new Vector2(0, -2), 1);
			Drive(car, () => GameUI.me.parkingInfo.txt.text == "park_pallet_to_point");
			Scroll(new Vector2(0, 5), 1);
			for (int i = 0; i < 200 && fork.curPos < fork.targetPos; i++)
				EngineLoop.Frame();
			Assert.True(pallet.position.y > 0.2f);
			Drive(car, () => pallet.position.x > point.position.x - 0.9f);
			Assert.InRange(pallet.position.x, point.position.x - 0.6f, point.position.x + 0.6f);
			Scroll(new Vector2(0, -5), 1);
			for (int i = 0; i < 200 && !MissionResultUI.me; i++)
				EngineLoop.Frame();
			Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
		}
		finally
		{
			GameType._curType = GameType.Type.Unknow;
		}
	}

	// In the Car Parking game: starts its catalogue's mission of that name and waits for the car the mission hands the user.
	static CarControl CarParkingMission(string name, out MissionBase mission)
	{
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Missions_CarParking/EventsData"));
		EngineLoop.Frames(2);
		mission = RaceTests.StartEvent(name);
		var mis = mission.GetComponentInChildren<Mis_Car>();
		for (int i = 0; i < 20 && !mis.GetCreatedCar(); i++)
			EngineLoop.Frame();
		return mis.GetCreatedCar();
	}

	// Drives the car slowly ahead till the condition holds, then brakes it to a stop.
	static void Drive(CarControl car, Func<bool> done)
	{
		for (int i = 0; i < 1000 && !done(); i++)
		{
			Input.SetKey(KeyCode.W, car.body_linear.z < 1.5f);
			EngineLoop.Frame();
		}
		Input.SetKey(KeyCode.W, false);
		Input.SetKey(KeyCode.S, true);
		for (int i = 0; i < 200 && car.body_linear.z > 0.05f; i++)
			EngineLoop.Frame();
		Input.SetKey(KeyCode.S, false);
		for (int i = 0; i < 200 && car.body.velocity.magnitude > 0.02f; i++)
			EngineLoop.Frame();
	}

	// Turns the mouse wheel by this much each frame for some frames.
	static void Scroll(Vector2 delta, int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			Input.SetMouse(Vector3.zero, delta);
			EngineLoop.Frame();
		}
	}

	// C2: a car that crashes into a wall plays one of the scene's pooled collision sounds where it hit,
	// louder for a harder hit, with the impact particles of that strength.
	[Fact]
	public void C2_Audio_CrashPlaysAPooledCollisionSoundAndParticles()
	{
		var car = CarWorld.Car();
		var wall = new GameObject("Wall");
		wall.transform.position = new Vector3(0, 1, 4);
		wall.AddComponent<BoxCollider>().size = new Vector3(6, 2, 0.5f);
		EngineLoop.Frames(10);
		car.body.velocity = new Vector3(0, 0, 8);
		EngineLoop.Frames(20);
		var sound = UnityEngine.Object.FindObjectsOfType<CarSoundCollision>().Single(s => s.sound.isPlaying);
		Assert.InRange(sound.transform.position.z, 1.5f, 4.5f);
		Assert.Equal(1f, sound.sound.volume);
		Assert.Contains(CachParticles.me.GetComponentsInChildren<ParticleSystem>(), p => p.name.StartsWith("ImpactHi") && p.IsAlive());
		Assert.Empty(errors);
	}

	// C3: a mine's blast hurts the car through its body's ImpactHandler, a car at 0 dies with a jolt,
	// and the garage's repair brings it back to full health.
	[Fact]
	public void C3_Damage_ExplosionHurtsAndKillsTheCarAndFixItRepairsIt()
	{
		var car = CarWorld.Car();
		EngineLoop.Frames(5);
		hPhysics.Explosion(car.body.position + new Vector3(0, 0, 6), 20, default(WhoKill));
		EngineLoop.Frames(2);
		output.WriteLine("live " + car.live);
		Assert.InRange(car.live, 1, 84);
		hPhysics.Explosion(car.body.position, 20, default(WhoKill));
		EngineLoop.Frames(2);
		Assert.True(car.isDead);
		Assert.True(car.body.angularVelocity.magnitude > 1);
		car.FixIt(false);
		Assert.Equal(100, car.live);
		Assert.Empty(errors);
	}

	// C4: an empty parked car holds its handbrake, so its back lights glow and its Light reaches out;
	// the front lights stay off by day and come on by night.
	[Fact]
	public void C4_Lights_ParkedCarShowsBrakeLightsAndHeadlightsAtNight()
	{
		var car = CarWorld.Car();
		EngineLoop.Frames(10);
		CarLight back = car.lights.lights[2], front = car.lights.lights[0];
		var backLight = back.GetComponentInChildren<Light>(true);
		Assert.True(back.IsBack && backLight.gameObject.activeSelf && backLight.range > 10);
		Assert.False(front.GetComponentInChildren<Light>(true).gameObject.activeSelf);
		DayNight.isNowDay = false;
		try
		{
			car.lights.CheckState();
			EngineLoop.Frames(10);
			Assert.True(front.GetComponentInChildren<Light>(true).gameObject.activeSelf);
		}
		finally { DayNight.isNowDay = true; }
		Assert.Empty(errors);
	}

	// C5: each traffic car that the city makes takes a generated colour (the scene's colour generator), written
	// into the car's own instance of its body material.
	[Fact]
	public void C5_Look_TrafficCarsTakeAGeneratedColourInTheirOwnBodyMaterial()
	{
		Play();
		var item = new AI_TrafficCreator.Item
		{
			TypeToSpawn = ControlArray.Type.Car,
			spawner = TrafficSpawner.GetByType(ControlArray.Type.Car),
			spawnInfo = new SpawnInfo { position = new Vector3(-76, 0, -94), rotation = Quaternion.LookRotation(Vector3.left) },
		};
		AI_TrafficCreator.me.AddTrafficToCreate(item);
		for (int i = 0; i < 20 && !item.car; i++)
			EngineLoop.Frame();
		var traffic = new[] { (CarControl)item.car.control };
		var body = traffic[0].carMaterial.body;
		Assert.NotEqual(new Color(0, 0, 0, 0), body.color);
		Assert.NotSame(Resources.Load<Material>("Materials/CarBody"), body.usedMatreial);
		Assert.Equal(body.color, body.usedMatreial.color);
		Assert.Empty(errors);
	}

	// C6: from the car page an owned car goes into the tuning garage; the body swatch opens the colour picker,
	// the arrow keys turn the colour and the car takes it at once; Back asks "Save Car Tuning" for the paint,
	// paying saves it and the next start's car has it.
	[Fact]
	public void C6_Garage_PaintFromTheCarPageIsPaidSavedAndLoadsAtTheNextStart()
	{
		Play();
		CarSell.BuyCar("Sedan");
		Money.Add(2000, "test");
		Hold(KeyCode.Escape, 1);
		Click("But_Car");
		EngineLoop.Frame();
		Click("EditCar");
		EngineLoop.Frames(2);
		var garage = CarGarageUI.me;
		var car = garage.car;
		var before = car.carMaterial.body.color;
		Click("BodyColor");
		Hold(KeyCode.RightArrow, 20);
		Hold(KeyCode.Keypad8, 20);
		Assert.NotEqual(before, car.carMaterial.body.color);
		var paint = car.carMaterial.body.color;
		Click("Back");
		Click("Back");
		EngineLoop.Frame();
		var buy = UnityEngine.Object.FindObjectsOfType<MenuBuy>().Single(b => b.set_text == "Save Car Tuning");
		Assert.Equal(300, buy.items.Single().cost);
		Click("Buy");
		EngineLoop.Frames(2);
		Assert.Equal(1700, Money.Count);
		Assert.False(garage);
		Assert.Empty(errors);

		EngineLoop.Reset();
		Play();
		Hold(KeyCode.Escape, 1);
		Click("But_Car");
		EngineLoop.Frame();
		Assert.Equal(paint, EditCar_Preview.me.car.carMaterial.body.color);
	}

	// C6: the purchase window's Reset drops the unpaid paint: the car has its colour back and nothing is paid.
	[Fact]
	public void C6_Garage_ResetDropsTheUnpaidPaint()
	{
		Play();
		CarSell.BuyCar("Sedan");
		Hold(KeyCode.Escape, 1);
		Click("But_Car");
		EngineLoop.Frame();
		Click("EditCar");
		EngineLoop.Frames(2);
		var garage = CarGarageUI.me;
		var car = garage.car;
		var before = car.carMaterial.body.color;
		Click("BodyColor");
		Hold(KeyCode.RightArrow, 20);
		Assert.NotEqual(before, car.carMaterial.body.color);
		Click("Back");
		Click("Back");
		EngineLoop.Frame();
		Click("Reset");
		EngineLoop.Frames(2);
		Assert.Equal(before, car.carMaterial.body.color);
		Assert.False(garage);
		Assert.Equal(0, Money.Count);
		Assert.Empty(errors);
	}

	// C6: a car driven into the city's garage opens the menu's garage page for it; its paid repair (1500
	// coins) fixes the car.
	[Fact]
	public void C6_Garage_CityGarageRepairsTheCarForCoins()
	{
		var player = Play();
		var spot = UnityEngine.Object.FindObjectOfType<EventCarGarage>().transform.position;
		var car = CarWorld.Car(spot + new Vector3(10, 0, 0));
		EngineLoop.Frames(3);
		player.SetParentControl(car);
		car.SetLive(40);
		Money.Add(2000, "test");
		car.SetPosAndRot(spot, car.body_rot);
		for (int i = 0; i < 20 && !CarGarageUI.me; i++)
			EngineLoop.Frame();
		Assert.Same(car, CarGarageUI.me.car);
		Click("FixCar");
		Click("Buy");
		Assert.Equal(100, car.live);
		Assert.Equal(500, Money.Count);
	}

	// C7: the tuning of a car is saved as XML under "CarSaved_<prefab>" and a new car of that prefab loads it;
	// broken XML gives the car its menu colour back.
	[Fact]
	public void C7_SaveLoad_TuningGoesToPlayerPrefsAndBackIntoAnotherCar()
	{
		var first = CarWorld.Car();
		first.carMaterial.body.color = new Color(0.2f, 0.7f, 0.1f, 1);
		first.carMaterial.wheel.Gloss = 0.9f;
		first.GetComponent<CarSaveLoad>().Save();
		Assert.Contains("CarMat", PlayerPrefs.GetString("CarSaved_Sedan"));
		Assert.Equal(PlayerPrefs.GetString("CarSaved_Sedan"), CarSaveLoad.GetXmlForCar("Sedan"));
		var second = CarWorld.Car(new Vector3(10, 0, 0));
		Assert.NotEqual(first.carMaterial.body.color, second.carMaterial.body.color);
		second.GetComponent<CarSaveLoad>().Load();
		Assert.Equal(first.carMaterial.body.color, second.carMaterial.body.color);
		Assert.Equal(0.9f, second.carMaterial.wheel.Gloss, 3);
		Assert.Equal("", CarSaveLoad.GetXmlForCar("Truck"));
		second.GetComponent<CarSaveLoad>().LoadXml("<CarMat><CarMaterial><Body");
		Assert.Equal(second.view.menuColor, second.carMaterial.body.color);
		Assert.Empty(errors);
	}

	// C13: the car registry answers from the pool of car prefabs that the scene links.
	[Fact]
	public void C13_CarData_NamesAndEnginesComeFromTheLinkedCars()
	{
		var sedan = CarWorld.Pools();
		Assert.Equal("Lada Sedan", CarData.GetCarNameByCarFileName("Sedan"));
		Assert.Contains(sedan.ph_car.engine, CarEngine.GetEnginesFromCars());
		Assert.Equal(new[] { sedan }, CarData.GetCarsByEngine(sedan.ph_car.engine).ToArray());
		Assert.Empty(errors);
	}
}
