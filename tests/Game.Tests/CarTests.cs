using System;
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

	// A car of the street traffic standing by the player (from there and turned by yaw): the cars' pool hands it out and
	// the traffic places it (no input).
	static CarControl StreetCar(PlayerControl player, Vector3 from, float yaw)
	{
		var car = (CarControl)ControlArray.byType(ControlArray.Type.Car).GetOrCreateByName("Sedan").control;
		car.SetPosAndRot(player.body_pos + from, Quaternion.Euler(0, yaw, 0));
		// The frames let the traffic place the car before anyone walks to it.
		EngineLoop.Frames(5);
		return car;
	}

	// A tap of E by the car: the player walks to its driver's door and takes the wheel.
	static void GetIn(PlayerControl player, CarControl car)
	{
		Hold(KeyCode.E, 1);	// a tap: let go within 250 ms of the real clock
		Assert.True(Until(() => player.InCar.carState == PlayerInCar.CarState.InCar, 600));
		Assert.Same(car, player.parent_control);
	}

	// C1: the player gets in a car of the street with E and drives it: gas (W) speeds it up along its nose as the engine
	// starts, its rpm climbs and it takes first gear; steering left (A) turns it left; the brake (S) slows it down.
	[Fact]
	public void C1_Drive_GasSpeedsUpSteeringTurnsBrakeSlows()
	{
		var player = Play();
		var car = StreetCar(player, new Vector3(-3, 0, 0), 180);	// facing south, off the roads
		GetIn(player, car);
		Input.SetKey(KeyCode.W, true);
		// body_linear is in the car's own axes, z ahead and x sideways. Facing south still gives z
		// > 4.
		Assert.True(Until(() => car.body_linear.z > 4));
		var engine = car.ph_car.engine;
		Assert.Equal(CarEngine.State.Enabled, engine.cur_state);
		Assert.True(engine.cur_gear >= 1 && engine.rpm > 1000);
		Assert.True(Mathf.Abs(car.body_linear.x) < 0.5f);
		Input.SetKey(KeyCode.A, true);
		// The turn is checked by the InRange below, not by this wait.
		Until(() => car.body.rotation.eulerAngles.y < 150, 100);
		Input.SetKey(KeyCode.A, false);
		Input.SetKey(KeyCode.W, false);
		Assert.InRange(car.body.rotation.eulerAngles.y, 90, 150);
		float speed = car.body_linear.z;
		Input.SetKey(KeyCode.S, true);
		// The speed is taken after W is let go. The brake must take 2 m/s off within 100 steps.
		Assert.True(Until(() => car.body_linear.z < speed - 2, 100));
		Input.SetKey(KeyCode.S, false);
		Assert.Empty(errors);
	}

	// C8: the Esc menu's car page shows the car at its price; with too little money Buy opens the shop, with
	// enough it pays the coins, records the car as his (PlayerPrefs "CarSell") and unlocks it.
	[Fact]
	public void C8_BuyCar_CarPageSellsTheCarForCoins()
	{
		Play();
		// The bought cars are static, so one bought in an earlier test would count here.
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

		// The car costs 5000, so 6000 leaves 1000.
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

	// C8: at the city's car lot north-east of home the car for sale stands locked once the user walks in; stepping onto
	// its spot opens "Buy Car" at its price; buying pays the coins and unlocks it.
	[Fact]
	public void C8_BuyCar_TheLotSellsItsCarAndUnlocksIt()
	{
		var player = Play();
		Money.Add(6000, "test");
		var spot = UnityEngine.Object.FindObjectOfType<CarSellArea>().GetComponentInChildren<CarSell>(true);
		Assert.True(WalkTo(player, spot.transform.position, () => FindCar(spot)));
		var car = FindCar(spot);
		Assert.True(car.isLocked);
		Assert.True(WalkTo(player, spot.transform.position, () => UnityEngine.Object.FindObjectOfType<MenuBuy>()));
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
		// A car bought in an earlier test would skip the purchase.
		CarSell.alreadyBuy.Clear();
		// Exactly the price, so the purchase leaves 0.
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
		// The car must stand within 1.5 m of the lot's CarPos.
		return UnityEngine.Object.FindObjectsOfType<CarControl>().FirstOrDefault(c => (c.body_pos - place).magnitude < 1.5f);
	}


	// C9: the user paints his car in the tuning garage and has the phone deliver it (Tab, DeliveryCar, the car, Fast:
	// 25 diamonds): it comes beside him, his, in its paint (his L locks it, under the Lock notice); at the home garage
	// (31 m south of home) the user who walks through its shut door into the zone before it gets the car menu for that
	// garage there, the car chosen appears inside, and the door opens as he walks back up to it and stays open while he
	// is inside.
	[Fact]
	public void C9_Delivery_CarComesToThePlayerAndToHisGarage()
	{
		var player = Play();
		CarSell.BuyCar("Sedan");	// his car, coins and diamonds from before
		// The paint costs 300 and the Fast delivery 25 diamonds. Both come out even, so diamonds
		// end at 0.
		Money.Add(300, "test");
		Diamonds.Add(25, "test");
		Paint(out var painted, out _);
		var paint = painted.carMaterial.body.color;
		Click("Buy");
		EngineLoop.Frames(2);
		Hold(KeyCode.Escape, 1);
		Hold(KeyCode.Tab, 1);
		Click("DeliveryCar");
		EngineLoop.Frame();
		Click("Car(Clone)");
		Click("Fast");
		CarControl car = null;
		// The delivery runs on the real clock. The car delivered is the one whose input owner is
		// the player's input.
		Assert.True(UntilReal(() => (car = UnityEngine.Object.FindObjectsOfType<CarControl>().FirstOrDefault(c => c.inputOwner == player.input)) != null));
		Assert.Equal(0, Diamonds.Count);
		Assert.Equal("Sedan", car.prefabName);
		Assert.InRange((car.body_pos - player.body_pos).magnitude, 1, 4);
		Assert.Equal(paint, car.carMaterial.body.color);
		Hold(KeyCode.L, 1);
		Assert.True(car.isLocked);
		var notices = UI_EventProgressCenter.me.items;
		Assert.True(notices.Find(n => n.type == UI_EventProgressCenter.Type.CarLocked).isBegin);
		Assert.False(notices.Find(n => n.type == UI_EventProgressCenter.Type.CarUnLocked).isBegin);

		var door = GarageDoor.arr.Single();	// the home garage that the city lays
		// A second car of his, so NextCar has another car to choose.
		CarSell.BuyCar("Lexi");
		var zone = door.sphere.transform.position;
		Assert.True(WalkTo(player, zone, () => MenuEsc.me && MenuEsc.me.nowSelectCarForGarage == door));
		Assert.InRange((player.body_pos - zone).magnitude, 0, 1.5f);	// the menu opens as he steps into the zone
		Click("NextCar");
		EngineLoop.Frame();
		Click("UseInGarage");
		EngineLoop.Frames(3);
		// The newest car taken from the pool is the one put in the garage.
		var inGarage = ControlArray.byType(ControlArray.Type.Car).used_items.Last().control as CarControl;
		Assert.Equal("Lexi", inGarage.name);
		Assert.InRange((inGarage.body_pos - door.spawnCarPos.position).magnitude, 0, 1.5f);
		Assert.False(door.isOpendedNow);
		Assert.True(WalkTo(player, door.transform.position, () => door.isOpendedNow));
		Assert.True(door.doorAnimator.GetBool("open"));
		// One more frame lets the clip's event start the sound.
		EngineLoop.Frame();
		Assert.True(door.openSound.isPlaying);	// the opening clip's event
		WalkTo(player, inGarage.body_pos, () => (player.body_pos - inGarage.body_pos).magnitude < 3);
		Assert.True(door.isOpendedNow);
		Assert.Empty(errors);
	}

	// C10: beside a car of the street, a tap of E takes the player to its wheel (the enter clip's end seats him: the
	// car is handled by the user, handbrake off); another tap gets him out (the exit clip's events): the seat is free
	// and the empty car holds its handbrake.
	[Fact]
	public void C10_EnterExit_PlayerTakesTheWheelAndGetsOutWithE()
	{
		var player = Play();
		var car = StreetCar(player, new Vector3(3, 0, 0), 0);
		GetIn(player, car);
		Assert.Same(player, car.hadnle_sit.who_sit_here);
		Assert.True(Until(() => car.nowHandleUser, 5));
		Assert.True(player.body_collider.isTrigger);
		Assert.Equal(0, car.ph_car.user_input.v_hadbreak);
		Hold(KeyCode.E, 1);
		Assert.Equal(PlayerInCar.CarState.StartCarExit, player.InCar.carState);
		Assert.True(Until(() => !player.parent_control && player.InCar.carState == PlayerInCar.CarState.None, 200));
		Assert.Null(car.hadnle_sit.who_sit_here);
		Assert.True(Until(() => car.ph_car.user_input.v_hadbreak == 1, 5));
		Assert.Empty(errors);
	}

	// C2: a car driven (W) into the 2.5 m block west of home plays one of the scene's pooled collision sounds where
	// it hit, at full volume for a hard hit, with the impact particles of that strength.
	[Fact]
	public void C2_Audio_CrashPlaysAPooledCollisionSoundAndParticles()
	{
		var player = Play();
		var car = StreetCar(player, new Vector3(-2, 0, -6), 270);	// facing west, south of the lower walls
		GetIn(player, car);
		var sounds = UnityEngine.Object.FindObjectsOfType<CarSoundCollision>();
		CarSoundCollision sound = null;
		Input.SetKey(KeyCode.W, true);
		Assert.True(Until(() => (sound = sounds.FirstOrDefault(s => s.sound.isPlaying && (s.transform.position - car.body_pos).magnitude < 4)) != null, 1000));
		Input.SetKey(KeyCode.W, false);
		// A 0.5 m band either side of the block's east face at x -123.
		Assert.InRange(sound.transform.position.x, -123.5f, -122.5f);	// on the block's east face, x -123
		Assert.Equal(1f, sound.sound.volume);
		Assert.Contains(CachParticles.me.GetComponentsInChildren<ParticleSystem>(), p => p.name.StartsWith("ImpactHi") && p.IsAlive());
		Assert.Empty(errors);
	}

	// C3, C6: a blast ahead (a mine's or a bomb's: no input) hurts the car the player sits in; driven onto the city's
	// tuning garage east of home it opens the menu's garage page, whose paid repair (1500 coins) fixes it; a blast at
	// the car kills it with a jolt.
	[Fact]
	public void C3_Damage_ABlastHurtsTheCarTheCityGarageRepairsItAndABlastAtItKillsIt()
	{
		var player = Play();
		// The repair costs 1500, so 2000 leaves 500.
		Money.Add(2000, "test");	// coins won before
		var car = StreetCar(player, new Vector3(3, 0, 0), 90);	// facing east, the garage 17 m ahead
		GetIn(player, car);
		hPhysics.Explosion(car.body.position + new Vector3(6, 0, 0), 20, default(WhoKill));
		EngineLoop.Frames(2);
		output.WriteLine("live " + car.live);
		Assert.InRange(car.live, 1, 84);
		Drive(car, () => CarGarageUI.me, 3);
		Assert.Same(car, CarGarageUI.me.car);
		Click("FixCar");
		Click("Buy");
		Assert.Equal(100, car.live);
		Assert.Equal(500, Money.Count);

		hPhysics.Explosion(car.body.position, 20, default(WhoKill));
		EngineLoop.Frames(2);
		Assert.True(car.isDead);
		Assert.True(car.body.angularVelocity.magnitude > 1);
		Assert.Empty(errors);
	}

	// C4: an empty car parked by the street holds its handbrake, so its back lights glow and their Light reaches out;
	// the front lights stay off by day and come on when the menu's time and weather turn to night.
	[Fact]
	public void C4_Lights_ParkedCarShowsBrakeLightsAndHeadlightsAtNight()
	{
		var player = Play();
		var car = StreetCar(player, new Vector3(3, 0, 3), 0);
		// The light indices follow the car's layout, and IsBack confirms index 2.
		CarLight back = car.lights.lights[2], front = car.lights.lights[0];
		var backLight = back.GetComponentInChildren<Light>(true);
		var frontLight = front.GetComponentInChildren<Light>(true);
		Assert.True(Until(() => backLight.gameObject.activeSelf && backLight.range > 10, 50));
		Assert.True(back.IsBack);
		Assert.False(frontLight.gameObject.activeSelf);
		Hold(KeyCode.Escape, 1);
		// Night comes within five presses. The loop stops as soon as it is reached.
		for (int i = 0; i < 5 && WeatherManager.me.cur.name != "Night"; i++)
			Click("TimeWeather");
		Hold(KeyCode.Escape, 1);
		Assert.True(Until(() => frontLight.gameObject.activeSelf, 50));
		Assert.Empty(errors);
	}

	// C5: each car of the street traffic that the city makes takes a generated colour (the scene's colour generator),
	// written into the car's own instance of its body material.
	[Fact]
	public void C5_Look_TrafficCarsTakeAGeneratedColourInTheirOwnBodyMaterial()
	{
		Play();
		CarControl traffic = null;
		Assert.True(Until(() => (traffic = UnityEngine.Object.FindObjectsOfType<AI_Car_Traffic>().Select(a => a.Input ? a.Input.currentOrParent as CarControl : null).FirstOrDefault(c => c)) != null, 600));
		var body = traffic.carMaterial.body;
		// An all-zero colour means none was set.
		Assert.NotEqual(new Color(0, 0, 0, 0), body.color);
		// Colouring the shared material would colour every car. Each car must hold its own
		// instance.
		Assert.NotSame(Resources.Load<Material>("Materials/CarBody"), body.usedMatreial);
		Assert.Equal(body.color, body.usedMatreial.color);
		Assert.Empty(errors);
	}

	// The menu's car page (Esc, But_Car) takes the user's car into the tuning garage (EditCar); the body swatch opens
	// the colour picker, whose arrow keys turn the colour, and the car takes it at once; Back, Back asks to pay for it.
	static CarGarageUI Paint(out CarControl car, out Color before)
	{
		Hold(KeyCode.Escape, 1);
		Click("But_Car");
		EngineLoop.Frame();
		Click("EditCar");
		EngineLoop.Frames(2);
		var garage = CarGarageUI.me;
		car = garage.car;
		before = car.carMaterial.body.color;
		Click("BodyColor");
		Hold(KeyCode.RightArrow, 20);
		Hold(KeyCode.Keypad8, 20);
		Assert.NotEqual(before, car.carMaterial.body.color);
		Click("Back");
		Click("Back");
		EngineLoop.Frame();
		return garage;
	}

	// C6, C7: the paint of the user's car in the tuning garage is paid ("Save Car Tuning", 300 coins) and saved; the
	// next start's car has it.
	[Fact]
	public void C6_Garage_PaintFromTheCarPageIsPaidSavedAndLoadsAtTheNextStart()
	{
		Play();
		CarSell.BuyCar("Sedan");	// his car and his coins, from before
		Money.Add(2000, "test");
		var garage = Paint(out var car, out _);
		var paint = car.carMaterial.body.color;
		var buy = UnityEngine.Object.FindObjectsOfType<MenuBuy>().Single(b => b.set_text == "Save Car Tuning");
		Assert.Equal(300, buy.items.Single().cost);
		Click("Buy");
		EngineLoop.Frames(2);
		// 2000 minus the 300 paint leaves 1700.
		Assert.Equal(1700, Money.Count);
		// A destroyed Unity object compares false, so the garage closed after the purchase.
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
		var garage = Paint(out var car, out var before);
		Click("Reset");
		EngineLoop.Frames(2);
		Assert.Equal(before, car.carMaterial.body.color);
		Assert.False(garage);
		// No coins were added, so nothing was paid.
		Assert.Equal(0, Money.Count);
		Assert.Empty(errors);
	}

	// C7: a saved tuning gone bad (broken XML under "CarSaved_Sedan") leaves the car its menu colour at the start.
	[Fact]
	public void C7_SaveLoad_BrokenSavedTuningGivesTheMenuColour()
	{
		// The XML is cut off partway, so it cannot be read.
		PlayerPrefs.SetString("CarSaved_Sedan", "<CarMat><CarMaterial><Body");
		Boot();	// the menu shows at the start
		Click("But_Car");
		EngineLoop.Frame();
		var car = EditCar_Preview.me.car;
		Assert.Equal("Sedan", car.prefabName);
		Assert.Equal(car.view.menuColor, car.carMaterial.body.color);
		Assert.Empty(errors);
	}

	// C11: at the wheel of the Car Parking game's forklift (its pallet mission, Events, the fourth tile) the mouse wheel
	// lifts the forks (to 3 m at most) and tilts them (to 9 degrees; a step under half a degree is dropped); the forks
	// follow step by step.
	[Fact]
	public void C11_ForkLift_MouseWheelLiftsAndTiltsTheForks()
	{
		var player = PlayCarParking();
		// The finally block puts back the static identifier and game type, so the following tests
		// run as the main app even after a failure.
		try
		{
			var fork = MissionCar(player, 4).GetComponent<CarSystem_ForkLift>();
			float start = fork.targetPos;
			// Five frames of wheel 1 raise the target by 0.5, that is 0.1 per unit a frame. The
			// 0.2 sideways is a tilt step under the half degree, so the tilt stays 0.
			Scroll(new Vector2(0.2f, 1), 5);
			Assert.Equal(start + 0.5f, fork.targetPos, 3);
			Assert.Equal(0f, fork.targetRot, 3);
			// Forty frames would add 4 m and a large tilt, so the targets stop at their caps of 3
			// m and 9 degrees.
			Scroll(new Vector2(3, 1), 40);
			Until(() => fork.curPos >= fork.targetPos, 400);
			Assert.Equal(3f, fork.targetPos, 3);
			Assert.Equal(9f, fork.targetRot, 3);
			Assert.Equal(3f, fork.move.localPosition.y, 3);
			Assert.True(fork.liftMove.localPosition.y > 0.5f);
			// The forks' tilt of 9 degrees reads back as 351, because -9 wraps into 0 to 360.
			Assert.Equal(351f, fork.rootPitch.localRotation.eulerAngles.x, 1);
		}
		finally
		{
			CarParkingEnd();
		}
	}

	// C12: the Car Parking game's parking mission (Events, its third tile): the user walks to its car, gets in with E
	// and drives it onto its spot 10 m ahead; once it stands there still, straight and centred, the mission is won.
	[Fact]
	public void C12_Parking_DrivenOntoItsSpotAndStoppedWins()
	{
		var player = PlayCarParking();
		try
		{
			var car = MissionCar(player, 3);
			var spot = MissionBase.me.GetComponentInChildren<ParkingPoint>().transform;
			// The target stops 0.4 m short because the car still rolls while braking.
			Drive(car, () => car.body_pos.x >= spot.position.x - 0.4f);
			Stop(car);
			Assert.True(Until(() => MissionResultUI.me, 200));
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
			MissionCar(player, 3);
			Input.SetKey(KeyCode.S, true);
			Assert.True(Until(() => MissionResultUI.me));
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
			// This waits for a car freed into the pool. The result is not asserted.
			Until(() => cars.free_items.Count > 0, 2000);
			var car = MissionCar(player, 3);
			Assert.Contains(car, cars.used_items.Select(t => t.control));
			// Only the player rides, with no officer.
			Assert.Equal(new Control[] { player }, car.child_controls);
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<AI_Police>(), p => p.Control == car);
		}
		finally
		{
			CarParkingEnd();
		}
	}

	// C11, C12: the Car Parking game's pallet mission (Events, the fourth tile) hands the user its forklift: forks
	// lowered, he drives them under the pallet until it touches the forks' backrest, lifts it, carries it to its point
	// and sets it down there: won.
	[Fact]
	public void C12_Pallet_ForkLiftCarriesThePalletToItsPoint()
	{
		var player = PlayCarParking();
		try
		{
			var car = MissionCar(player, 4);
			var fork = car.GetComponent<CarSystem_ForkLift>();
			var pallet = MissionBase.me.GetComponentInChildren<PalletInfo>().transform;
			var point = MissionBase.me.transform.Find("Point");
			Scroll(new Vector2(0, -2), 1);
			Drive(car, () => GameUI.me.parkingInfo.txt.text == "park_pallet_to_point");
			Stop(car);
			Scroll(new Vector2(0, 5), 1);
			Until(() => fork.curPos >= fork.targetPos, 200);
			Assert.True(pallet.position.y > 0.2f);
			// The target stops 0.9 m short. Braking carries the pallet to within 0.6 m of the
			// point.
			Drive(car, () => pallet.position.x > point.position.x - 0.9f);
			Stop(car);
			Assert.InRange(pallet.position.x, point.position.x - 0.6f, point.position.x + 0.6f);
			Scroll(new Vector2(0, -5), 1);
			Assert.True(Until(() => MissionResultUI.me, 200));
			Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
		}
		finally
		{
			CarParkingEnd();
		}
	}

	// The Car Parking game, as the host starts it with --identifier com.MadOut.CarParking.
	static PlayerControl PlayCarParking()
	{
		// The game type goes back to Unknow so that it is worked out again from the new
		// identifier.
		Application.identifier = "com.MadOut.CarParking";
		GameType._curType = GameType.Type.Unknow;
		return Play();
	}

	static void CarParkingEnd()
	{
		Application.identifier = "com.MadOut.BIG";
		GameType._curType = GameType.Type.Unknow;	// the app's own type for the tests after
	}

	// Esc, Events, three presses on the mission's tile (n-th); the user walks to the car it hands him and gets in (E).
	static CarControl MissionCar(PlayerControl player, int tile)
	{
		Hold(KeyCode.Escape, 1);
		Click("Events");
		EngineLoop.Frame();
		for (int i = 0; i < 3; i++)
			Click("Event#" + tile);
		Assert.True(UntilReal(() => MissionBase.me));	// through the fade, on the real clock
		var mis = MissionBase.me.GetComponentInChildren<Mis_Car>();
		Assert.True(Until(() => mis.GetCreatedCar(), 20));
		var car = mis.GetCreatedCar();
		WalkTo(player, car.body_pos, () => (player.body_pos - car.body_pos).magnitude < 2.5f);
		GetIn(player, car);
		return car;
	}

	// Drives the car ahead (W held while it is slower than speed) till the condition holds.
	static bool Drive(CarControl car, Func<bool> done, float speed = 1.5f)
	{
		// W is pressed again on each step only while the car is slower than speed. The car creeps,
		// so the condition is met close to the mark. The result is false after 1000 steps.
		bool ok = Until(() => { Input.SetKey(KeyCode.W, car.body_linear.z < speed); return done(); }, 1000);
		Input.SetKey(KeyCode.W, false);
		return ok;
	}

	// Brakes the car (S) to a stop.
	static void Stop(CarControl car)
	{
		Input.SetKey(KeyCode.S, true);
		// Braking happens in two steps. S is let go once the car no longer moves ahead, because
		// held longer S backs it up, as the crash test does. The second step waits for all motion
		// to settle.
		Until(() => car.body_linear.z <= 0.05f, 200);
		Input.SetKey(KeyCode.S, false);
		Until(() => car.body.velocity.magnitude <= 0.02f, 200);
	}

	// Turns the mouse wheel by this much each frame for some frames.
	static void Scroll(Vector2 delta, int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			// The position stays at zero, and the delta is the wheel.
			Input.SetMouse(Vector3.zero, delta);
			EngineLoop.Frame();
		}
	}

	// C13: the car registry answers from the cars of the pool that the start loads (their bundles): the menus' car
	// names and the race server's engines and cars by engine (its callers are the game's code, no input).
	[Fact]
	public void C13_CarData_NamesAndEnginesComeFromThePoolsCars()
	{
		Boot();
		var pool = ControlArray.byType(ControlArray.Type.Car).controls;
		// The bundles load on the real clock. Every pool entry must have its control before the
		// registry is asked.
		Assert.True(UntilReal(() => pool.All(c => c.control)));
		var sedan = (CarControl)pool.Single(c => c.name == "Sedan").control;
		Assert.Equal("Lada Sedan", CarData.GetCarNameByCarFileName("Sedan"));
		Assert.Contains(sedan.ph_car.engine, CarEngine.GetEnginesFromCars());
		// The Sedan is the only car with that engine.
		Assert.Equal(new[] { sedan }, CarData.GetCarsByEngine(sedan.ph_car.engine).ToArray());
		Assert.Empty(errors);
	}
}
