using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using Xunit;

// The races and missions (R1-R16) as the player plays them: the game from its start (World.Play), the Esc menu's events
// page (Escape, Events, the event's tile), the events that ship in Resources/Missions_BCO, keys for what the user does:
// W, A, D drive the race's car along its straights and through its gates, E gets into a mission's car, W walks to a
// point near home. Where the user would go a long way (a lap of the circuit, 30 m and more on foot, a car parked back on
// its spot) the test puts the user or his car there instead: that drive by keys would take the test many seconds. The
// game's clock in milliseconds (nTime.Ms: the fades, the race's wait for its cars, the message's OK, a delivery) is the
// real clock, which the tests wait for; the animation clips' ends are the host's ClipEvents, on the game's clock.
public class RaceTests : World
{
	static PlayerControl user;

	static PlayerControl Game() => user = Play();

	static EventDataItem Event(string name) => EventsData.me.eventsInfo.Find(e => e.LevelName == name);

	// Starts an event as the user does: Escape, the menu's Events page (it loads the game type's catalogue), the chapter
	// and the event's tile (three presses on a tile not yet open); then the fade, and frames until the mission is there.
	internal static MissionBase StartEvent(string name)
	{
		if (!MenuEsc.me)
			Hold(KeyCode.Escape, 1);
		Click("Events");
		Until(() => EventsData.me, 5);
		EngineLoop.Frame();
		int n = EventsData.me.eventsInfo.FindIndex(e => e.LevelName == name);
		for (int i = 0; i < n / 12; i++)
			Click("NextChapter");
		for (int i = 0; i < 3 && MenuEsc.me; i++)
			Click("Event#" + (n % 12 + 1));
		Assert.True(UntilReal(() => MissionBase.me));	// through the fade
		EngineLoop.Frame();
		return MissionBase.me;
	}

	// The grid's tiles row by row (the first one's tip draws it last), the template left out.
	static List<UI_Event_Item> Tiles(UI_Events menu)
	{
		Vector2 At(UI_Event_Item t) => t.GetComponent<RectTransform>().anchoredPosition;
		return menu.GetComponentsInChildren<UI_Event_Item>(true).Skip(1).OrderBy(t => -At(t).y).ThenBy(t => At(t).x).ToList();
	}

	// A tap of E by the car: the user walks to its driver's door and takes the wheel.
	static CarControl GetIn(CarControl car)
	{
		Hold(KeyCode.E, 1);
		Assert.True(Until(() => user.InCar.carState == PlayerInCar.CarState.InCar, 600));
		Assert.Same(car, user.parent_control);
		return car;
	}

	// Drives the user's car by keys towards a point (W while slower than the speed, A or D to turn its nose to the
	// point) until the condition holds.
	static bool DriveTo(Vector3 to, System.Func<bool> done, float speed = 20)
	{
		var car = (CarControl)user.parent_control;
		bool ok = Until(() =>
		{
			float turn = Turn(car, to);
			Input.SetKey(KeyCode.A, turn < -3);
			Input.SetKey(KeyCode.D, turn > 3);
			Input.SetKey(KeyCode.W, car.body_linear.z < speed);
			return done();
		}, 1000);
		Input.SetKey(KeyCode.A, false);
		Input.SetKey(KeyCode.D, false);
		Input.SetKey(KeyCode.W, false);
		return ok;
	}

	// The turn from the car's nose to a point, on the ground, clockwise in degrees.
	static float Turn(CarControl car, Vector3 to)
	{
		Vector3 ahead = car.body.transform.forward, way = to - car.body_pos;
		ahead.y = way.y = 0;
		return Vector3.SignedAngle(ahead, way, Vector3.up);
	}

	// Brakes the user's car (S) to a stop.
	static void Stop()
	{
		var car = (CarControl)user.parent_control;
		Input.SetKey(KeyCode.S, true);
		Until(() => car.body_linear.z <= 0.5f, 200);
		Input.SetKey(KeyCode.S, false);
	}

	// A race's start: behind the fade the race waits for its cars (at least 1.5 s of the real clock), then plays its start
	// animation, whose clip's end (its animation event, the host's ClipEvent, after 3 s) lets the racers go.
	static void RaceStart()
	{
		Assert.True(UntilReal(() => Object.FindObjectOfType<RaceAnim>()));
		Assert.True(Until(() => !InputControl.firstUser.buts.isInputBlocked, 200));
	}

	// R15: the mission funnel moves one step at a time, in order, and is saved (its callers are the game's menus and
	// missions, R1 goes through them; here the rule).
	[Fact]
	public void R15_Funnels_StepsInOrderAreSavedOthersIgnored()
	{
		Boot();
		Assert.Equal(1, PlayerPrefs.GetInt("funnel_mis_step"));
		Funnels.SetMisStep(Funnels.StepsMis.st3_Play_Mis0);
		Assert.Equal(1, PlayerPrefs.GetInt("funnel_mis_step"));
		Funnels.SetMisStep(Funnels.StepsMis.st2_enter_Menu);
		Funnels.SetMisStep(Funnels.StepsMis.st3_Play_Mis0);
		Assert.Equal(3, PlayerPrefs.GetInt("funnel_mis_step"));
		Funnels.SetLevelCompliteIDx(2);
		Funnels.SetLevelCompliteIDx(1);
		Assert.Equal(1, PlayerPrefs.GetInt("funnel_level_complite_idx_v0"));
	}

	// R1: Escape, then Events: the page loads the game type's catalogue and lays the first chapter's twelve events on the
	// grid; the second chapter is closed and not remembered; a tile that is still closed wants three presses, and an open
	// one starts its event.
	[Fact]
	public void R1_MissionMenu_ListsTheCatalogueAndStartsThePressedEvent()
	{
		Game();
		Hold(KeyCode.Escape, 1);
		Click("Events");
		EngineLoop.Frames(2);
		var menu = Object.FindObjectOfType<UI_Events>();
		Assert.Equal(2, PlayerPrefs.GetInt("funnel_mis_step"));
		var tiles = Tiles(menu);
		Assert.Equal(12, tiles.FindAll(t => t.gameObject.activeSelf).Count);
		Assert.Equal("Circuit_1", tiles[1].internalEventName.text);
		Assert.Equal("5000", tiles[1].reward.text);
		Assert.False(tiles[0].closed.activeSelf);
		Assert.True(tiles[1].closed.activeSelf);
		Click("NextChapter");
		Assert.Equal("Early_1", Tiles(menu)[0].internalEventName.text);
		Assert.False(Tiles(menu)[1].gameObject.activeSelf);
		Assert.Equal("#[Chapter] 2 #[Closed]", menu.chapterClosedTxt.text);
		Assert.False(PlayerPrefs.HasKey("select_chapter_idx"));
		Click("PrevChapter");

		Click("Event#2");
		Click("Event#2");
		Assert.Null(EventsData.me.tryStartEvent);
		Click("Event#1");
		Assert.Equal("Sprint_1", EventsData.me.tryStartEvent.LevelName);
		Assert.Equal(3, PlayerPrefs.GetInt("funnel_mis_step"));
		Assert.True(UntilReal(() => MissionBase.me));	// through the fade
		Assert.Equal("Sprint_1", MissionBase.me.eventDataItem.LevelName);
	}

	// R1: the Car Parking build (its bundle id, as the host's --identifier gives it) loads its own catalogue, whose
	// missions are in its own folder.
	[Fact]
	public void R1_MissionMenu_CarParkingLoadsItsOwnCatalogue()
	{
		Application.identifier = "com.MadOut.CarParking";
		GameType._curType = GameType.Type.Unknow;	// the type that an earlier test's build worked out
		try
		{
			Boot();
			Click("Events");
			EngineLoop.Frames(2);
			Assert.Equal(GameType.Type.MadOut_CarParking, EventsData.me.gameType);
			Assert.Equal(new[] { "Sprint_1", "Time_1", "Park_1", "Pallet_1" }, EventsData.me.eventsInfo.ConvertAll(e => e.LevelName));
			Assert.True(Tiles(Object.FindObjectOfType<UI_Events>())[1].closed.activeSelf);
			Assert.Equal("Missions_CarParking/Textures/time", EventsData.me.eventsInfo[1].GetPathToFonImage());
			Assert.True(Resources.Load<Race2>("Missions_CarParking/Events/Sprint_1"));
		}
		finally
		{
			Application.identifier = "com.MadOut.BIG";
			GameType._curType = GameType.Type.Unknow;
		}
	}

	// R7, R2, R1: an earlier game completed five events of the first chapter (its save in PlayerPrefs): the second chapter
	// shows 5/6 and stays closed. The sprint: the user drives (W) up its straight; its gates light up one after another as
	// he drives through them; the last one wins: the result window, the event's money, the event saved as complete; the
	// win's animation ends, the mission goes and the main window asks for the next event. Six complete: the second
	// chapter opens and is remembered.
	[Fact]
	public void R7_CheckpointRace_GatesInOrderThenTheWinPaysSavesAndOpensTheNextChapter()
	{
		PlayerPrefs.SetString("Events_new", "<Complited>" + string.Concat(new[] { "Circuit_1", "Time_1", "Fire_1", "Drive_1", "Speed_1" }.Select(e => "<Event Name=\"" + e + "\" />")) + "</Complited>");
		Game();
		Hold(KeyCode.Escape, 1);
		Click("Events");
		EngineLoop.Frames(2);
		var menu = Object.FindObjectOfType<UI_Events>();
		Click("NextChapter");
		Assert.Equal("#[Chapter] 2 #[Closed], #[Complite] 5/6 #[Events]", menu.chapterClosedTxt.text);
		Assert.False(PlayerPrefs.HasKey("select_chapter_idx"));
		Click("PrevChapter");

		var race = (Race2)StartEvent("Sprint_1");
		Assert.Equal("Sprint_1", race.eventDataItem.LevelName);
		var at = nHelp.xz(user.parent_control.body_pos);
		Assert.True(Vector2.Distance(at, Vector2.zero) < 1 || Vector2.Distance(at, new Vector2(4, 0)) < 1);	// a start pose
		var gates = race.racePoints.basePoints;
		Assert.Equal(new[] { true, false, false }, System.Array.ConvertAll(gates, g => g.gameObject.activeSelf));
		int money = Money.Count;
		Assert.True(DriveTo(gates[0].transform.position, () => !gates[0].gameObject.activeSelf));
		Assert.Equal(new[] { false, true, false }, System.Array.ConvertAll(gates, g => g.gameObject.activeSelf));
		Assert.True(DriveTo(gates[1].transform.position, () => !gates[1].gameObject.activeSelf));
		Assert.True(gates[2].gameObject.activeSelf);
		Assert.Null(MissionResultUI.me);
		Assert.True(DriveTo(gates[2].transform.position, () => MissionResultUI.me));
		var result = MissionResultUI.me;
		Assert.Equal(GameUI.me.rectUI, result.transform.parent);
		Assert.Equal(money + 2000, Money.Count);
		Assert.Contains("Sprint_1", PlayerPrefs.GetString("Events_new"));
		Assert.False(result.MainWin.activeSelf);

		Assert.True(Until(() => result.MainWin.activeSelf, 150));	// the win's clip ends
		Assert.False(MissionBase.me);
		Hold(KeyCode.Escape, 1);
		Click("Events");
		Click("NextChapter");
		Assert.False(menu.chapterClosed.gameObject.activeSelf);
		Click("PrevChapter");	// the chapter is remembered as the one to show from its next showing on
		Click("NextChapter");
		Assert.Equal(1, PlayerPrefs.GetInt("select_chapter_idx"));
		Hold(KeyCode.Escape, 1);
		Click("Next");
		Assert.Equal("Circuit_1", EventsData.me.tryStartEvent.LevelName);
	}

	// R2: a player who dies in a mission fails it: the fail window, no money, the event stays open; a second result is
	// not shown over the first; the fail's animation ends, the mission goes, and Restart asks for the same event again.
	[Fact]
	public void R2_Mission_DeathFailsItAndRestartAsksForItAgain()
	{
		Game();
		var mission = StartEvent("Sprint_1");
		int money = Money.Count;
		user.SetLive(0);	// a mortal hit (the game's damage: no input kills the user)
		EngineLoop.Frames(2);
		var result = MissionResultUI.me;
		Assert.True(result.misFail.gameObject.activeSelf);
		Assert.False(result.misComplite.gameObject.activeSelf);
		mission.PlayCompliteAnimation(2000);	// a win the mission reports after it
		Assert.Equal(money, Money.Count);
		Assert.False(Event("Sprint_1").isComplite);
		Assert.Single(Object.FindObjectsOfType<MissionResultUI>());
		Assert.True(Until(() => result.MainWin.activeSelf, 150));	// the fail's clip ends
		Assert.False(MissionBase.me);
		Click("Restart");
		Assert.Equal("Sprint_1", EventsData.me.tryStartEvent.LevelName);
	}

	// R9, E13: the combat race's moving obstacles follow the game clock, so every client shows the same pose; its
	// prefab links place the race's objects (cones, a ramp) when the race comes.
	[Fact]
	public void R9_DynamicObstacles_FollowTheGameClock()
	{
		Game();
		var race = StartEvent("Fire_1");
		var rot = race.GetComponentInChildren<Race_Dynamic_Rotate>();
		var move = race.GetComponentInChildren<Race_Dynamic_Move>();
		var swing = race.GetComponentInChildren<Race_Dynamic_RotateLoopBack>();
		Assert.Equal(3, race.GetComponentInChildren<PrefabLinks>().transform.childCount);
		Assert.StartsWith("Cone", race.GetComponentInChildren<PrefabLinks>().transform.GetChild(0).name);
		EngineLoop.Frames(30);
		float t = nTime.Game / 1000f;
		Assert.True(Quaternion.Angle(Quaternion.EulerRotation(rot.speed * t), rot.transform.localRotation) < 1);
		Assert.Equal(100 + Mathf.Sin(move.speed * t) * move.offset.z, move.transform.localPosition.z, 1);
		Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, Mathf.Sin(swing.speed * t) * swing.ange), swing.transform.localRotation) < 1);
	}

	// R16: a user who dies in the city is taken to the hospital: 1.3 s after his death the screen fades out, the
	// teleport moves him to the hospital's spawn once faded, waits for the ground there, gives him his life back and
	// ends, and the screen fades back in.
	[Fact]
	public void R16_Teleport_TheDeadUserWakesAtTheHospital()
	{
		Game();
		var hospital = System.Array.Find(Object.FindObjectsOfType<SpawnPos>(), s => s.type == SpawnPos.Type.Hospital).transform.position;
		user.SetLive(0);	// a mortal hit (the game's damage: no input kills the user)
		Assert.True(Until(() => FadeUI.fadeState == FadeUI.FadeState.MoveToFade, 100));
		Assert.True(Vector3.Distance(user.body_pos, hospital) > 20);
		Assert.True(UntilReal(() => FadeUI.fadeState == FadeUI.FadeState.MoveToUnfade));	// the fade and the ground's wait

		Assert.True(Vector3.Distance(user.body_pos, hospital) < 1);
		Assert.True(user.isAlive);
	}

	// R3: the circuit race puts the user and an AI racer at the start, lets them go after the start animation, ranks
	// them each frame on the race HUD, counts the user's laps and pays the winner. (Two laps of the 400 m square: the
	// test puts the user's car at each corner in turn, heading on, as his drive round would.)
	[Fact]
	public void R3_CircuitRace_AgainstAnAiCarLapsRankAndWin()
	{
		Game();
		var race = (Race)StartEvent("Circuit_1");
		EngineLoop.Frame();
		Assert.Equal(2, race.racers.Count);
		var bot = race.racers.Find(r => !r.isUser());
		Assert.True(bot.currentOrParent is CarControl);
		Assert.True(bot.buts.isInputBlocked);
		RaceStart();
		Assert.False(bot.buts.isInputBlocked);
		Assert.Equal("1/2", GameUI.me.race.Laps.text);
		int money = Money.Count;
		var points = race.trassa_select.GetComponentsInChildren<WayPoint>();
		for (int i = 1; i <= 2 * points.Length + 1; i++)
		{
			var p = points[i % points.Length].transform;
			var next = points[(i + 1) % points.Length].transform;
			((CarControl)user.parent_control).SetPosAndRot(p.position + new Vector3(0, 0.6f, 0), Quaternion.LookRotation(next.position - p.position));
			EngineLoop.Frames(3);
			if (i == points.Length + 1)
				Assert.Equal("2/2", GameUI.me.race.Laps.text);
		}
		Assert.Equal("1/2", GameUI.me.race.Position.text);
		Assert.Equal(money + 5000, Money.Count);
	}

	// R4, R3: the AI racer drives its car along the track: gas on, steering toward the track ahead, its progress follows
	// where it is. The user turns off the track (A, W) and stops there: past 5 s off it (the user's AI_Race counts them)
	// the "back to race" countdown shows the seconds left, and past 10 more the race is lost.
	[Fact]
	public void R4_AiRaceDriver_DrivesAlongTheTrack_AUserOffItLoses()
	{
		Game();
		var race = (Race)StartEvent("Circuit_1");
		var bot = race.racers.Find(r => !r.isUser());
		var ai = bot.ai.GetAiRacing();
		RaceStart();
		var car = (CarControl)bot.currentOrParent;
		Vector3 start = car.body_pos;
		float wasComplite = ai.complite;
		Assert.True(Until(() => car.body_pos.z - start.z > 5, 200));
		Assert.Equal(1, bot.buts.GetVal(InputBut.But.Car_Gaz));
		Assert.True(ai.calc_move_to.move_to.y > car.body_pos.z + 20 && Mathf.Abs(ai.calc_move_to.move_to.x) < 8);
		Assert.True(ai.complite > wasComplite + 1);

		var ui = GameUI.me.race;
		Assert.True(DriveTo(new Vector3(-40, 0, 10), () => user.parent_control.body_pos.x < -25, 10));
		Stop();
		Assert.False(ui.Back2RaceRoot.gameObject.activeSelf);
		Assert.True(Until(() => ui.Back2RaceRoot.gameObject.activeSelf, 400));
		Assert.Equal("9", ui.Back2RaceTxt.text);
		Assert.Null(MissionResultUI.me);
		Assert.True(Until(() => MissionResultUI.me, 600));
		Assert.True(MissionResultUI.me.misFail.gameObject.activeSelf);
	}

	// R6: in a checkpoint race the user drives through the first gate, turns off the track (D, W) and stops; holding the
	// respawn button (R) fills the progress item for a second, then puts the car back on the last gate taken, heading on.
	[Fact]
	public void R6_Respawn_HoldingTheButtonPutsTheCarBackAtTheLastGate()
	{
		Game();
		var center = UI_EventProgressCenter.me;
		var race = (Race2)StartEvent("Sprint_1");
		var gate = race.racePoints.basePoints[0].transform;
		Assert.True(DriveTo(gate.position, () => !gate.gameObject.activeSelf));
		var car = (CarControl)user.parent_control;
		Assert.True(DriveTo(gate.position + new Vector3(40, 0, 20), () => car.body_pos.x > 20, 10));
		Stop();
		Input.SetKey(KeyCode.R, true);
		Assert.True(Until(() => center.gameObject.activeSelf, 50));
		Assert.True(Vector3.Distance(car.body_pos, gate.position) > 15);
		Assert.True(Until(() => Vector3.Distance(car.body_pos, gate.position) < 2, 100));
		Input.SetKey(KeyCode.R, false);
		Assert.True(Vector3.Angle(car.body.transform.forward, gate.forward) < 10);
		Assert.True(Vector3.Angle(car.body.rotation * Vector3.up, Vector3.up) < 5);
	}

	// R8: the time trial holds the user at the start until the start animation ends, counts down 10 s, adds time at each
	// gate the user drives through (W), and pays for the time left at the finish (whole seconds, 1 to 5, capped at the
	// race's maximum).
	[Fact]
	public void R8_TimeTrial_CountsDownAndPaysForTimeLeft()
	{
		Game();
		var race = (RaceTime)StartEvent("Time_1");
		Assert.True(InputControl.firstUser.buts.isInputBlocked);
		RaceStart();
		var ui = Object.FindObjectOfType<RaceTimeUI>();
		EngineLoop.Frame();
		Assert.Equal("9", ui.time.text);
		int money = Money.Count;
		int shown = 9, was = 9;
		Assert.True(DriveTo(race.points[1].transform.position, () =>
		{
			if (shown <= was)
			{
				was = shown;
				shown = int.Parse(ui.time.text);
			}
			return shown > was;	// the first gate
		}));
		Assert.InRange(shown - was, 1, 2);	// + 40 m x 0.3 x 0.13 s
		Assert.True(DriveTo(race.points[2].transform.position, () => { shown = int.Parse(ui.time.text); return MissionResultUI.me; }));
		Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
		Assert.Equal(money + System.Math.Min(Mathf.Clamp(shown, 1, 5) * 1000, 3000), Money.Count);
	}

	// R5, R6: in a combat race the fire zone opens when the user drives through it (W): its wall goes, the user's car
	// weapons are made and filled, and aiming is on; the car-weapon key opens the weapon wheel on the car's group; the
	// minimap's side panel lists the weapons; a car killed in this race flies up, comes back to 70 health after 2.5 s and
	// respawns on the track a second later, a ghost (its own layer) until it has been clear of other cars for 2 s; torn
	// down with the touch HUD and photo mode on, nothing throws.
	[Fact]
	public void R5_CombatRace_FireZoneArmsTheCarsAndAKilledCarRespawns()
	{
		Game();
		var race = (Race)StartEvent("Fire_1");
		Assert.True(race.isHaveFireZone());
		var bot = race.racers.Find(r => !r.isUser());
		RaceStart();
		var zone = Object.FindObjectOfType<RaceFireZone>();
		Assert.False(RaceFireZone.isOpened);
		Assert.True(DriveTo(zone.transform.position, () => RaceFireZone.isOpened));
		Stop();
		Assert.False(zone.disableMesh.activeSelf);
		var car = (CarControl)user.parent_control;
		Assert.True(user.input.ai.GetAiRacing().fire_to.enabled);
		Assert.Contains(car.weapones, w => w.type == Weapone.Type.CarRocket && w.totalBulletsCount > 0);
		Input.SetKey(KeyCode.Mouse1, true);	// the car-weapon key opens the weapon wheel on the car's group
		EngineLoop.Frames(2);
		Assert.True(GameUI.me.weaponeSelect.gameObject.activeSelf);
		Assert.Equal(WeaponeSelect.SubType.Car, GameUI.me.weaponeSelect.subType);
		Input.SetKey(KeyCode.Mouse1, false);
		Assert.True(Until(() => GameUI.me.miniMap.GetComponentsInChildren<Text>(true).Any(t => t.text.StartsWith(car.GetWeapone(Weapone.Type.CarRocket).totalBulletsCount + " ")), 50));	// the minimap's side panel lists the car's weapons with their charges

		var botCar = (CarControl)bot.currentOrParent;
		Assert.True(Until(() => !botCar.GetComponent<Race_CarRespaum>(), 300));	// a bot killed on the way is respawning: a new kill counts once it is back (CarControl.LiveChanget)
		botCar.SetLive(0);	// the hits that kill it (the game's damage of a racer's rockets and mines)
		Assert.True(botCar.GetComponent<Race_CarKill>());
		int frames = 0;
		Assert.True(Until(() => ++frames > 0 && botCar.live == 70, 200));
		Assert.InRange(frames, 120, 130);	// 2.5 s
		Assert.False(botCar.GetComponent<Race_CarRespaum>());
		Assert.True(Until(() => botCar.GetComponent<Race_CarRespaum>(), 100));
		Assert.False(botCar.GetComponent<Race_CarKill>());
		Assert.Equal(hPhysics.carRespaumLayer, botCar.body.gameObject.layer);
		frames = 0;
		Assert.True(Until(() => ++frames > 0 && botCar.body.gameObject.layer == hPhysics.carLayer, 200));
		Assert.True(frames > 95);	// 2 s clear of the other cars
		Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(960, 540), phase = TouchPhase.Began });	// the touch HUD
		EngineLoop.Frame();
		Hold(KeyCode.Escape, 1);
		Click("PhotoMode");
		EngineLoop.Frames(2);
		Assert.True(FlyCamera.me && Touchs.me);
		EngineLoop.Reset();	// all torn down with the race, the touch HUD and photo mode on, as the player quits
		Assert.Empty(errors);
	}

	// The point 12 m on from the one nearest q along the square 24 m inside Fire_1's track (the way round it, its corners at 0 and 100).
	static Vector3 Inside(Vector3 q)
	{
		Vector3 Corner(int i) => new Vector3(i % 4 >= 2 ? 76 : 24, 0, i % 4 == 1 || i % 4 == 2 ? 76 : 24);
		float best = 1e9f, way = 0;
		for (int i = 0; i < 4; i++)
		{
			Vector3 a = Corner(i), d = (Corner(i + 1) - a) / 52;
			float t = Mathf.Clamp(Vector3.Dot(q - a, d), 0, 52), r = Vector3.Distance(new Vector3(q.x, 0, q.z), a + d * t);
			if (r < best) { best = r; way = (i * 52 + t + 12) % 208; }
		}
		int j = (int)(way / 52);
		return Corner(j) + (Corner(j + 1) - Corner(j)) / 52 * (way - j * 52);
	}

	// R5, W4: the bot fires back: armed by the fire zone, a racer bot drops its mines (fast while the user keeps close
	// behind it, facing it); with the last one gone it selects its next weapon with charges that can be selected (its
	// rocket, not its nitro) and fires it at a racer it sees ahead. The user plays it by keys, on the square 24 m inside the
	// track: 8 m behind the bot (in the race's distance), off the mines' way and out of its sight, then, its rocket
	// selected, 12 m ahead, where the bot sees him 20-40 m off and fires. When the failed race goes, the bot's race parts go
	// with it. (A game where the bot fires first from farther or nearer, or the race ends first, is played again: up to 6.)
	[Fact]
	public void R5_CombatRace_BotOutOfMinesSelectsItsRocketAndFiresAtTheUser()
	{
		InputControl bot = null;
		CarControl car = null;
		float shot = 0;
		for (int game = 0; game < 6 && shot == 0; game++)
		{
			if (game > 0)
				Fresh();
			Game();
			var race = (Race)StartEvent("Fire_1");
			bot = race.racers.Find(r => !r.isUser());
			RaceStart();
			car = (CarControl)user.parent_control;
			var botCar = (CarControl)bot.currentOrParent;
			var racing = bot.ai.GetAiRacing();
			bool armed = false;
			int rockets = 0;
			Control aim = null;
			Until(() =>
			{
				if (!MissionBase.me)
					return true;
				var rocket = botCar.GetWeapone(Weapone.Type.CarRocket);
				float d = (botCar.body_pos - car.body_pos).magnitude;
				if (rocket && rocket.totalBulletsCount == rockets - 1)
					shot = aim == car && d >= 20 && d <= 40 ? d : -1;
				rockets = rocket ? rocket.totalBulletsCount : 0;
				aim = racing.fire_to.to_fire;
				armed |= rocket && botCar.selectWeapone == rocket;
				float lead = racing.complite - user.input.ai.GetAiRacing().complite + (armed ? 12 : -8);
				float turn = Turn(car, Inside(car.body_pos));
				Input.SetKey(KeyCode.A, turn < -4);
				Input.SetKey(KeyCode.D, turn > 4);
				Input.SetKey(KeyCode.W, lead > 0 && car.body_linear.z < (Mathf.Abs(turn) < 20 ? 16 : 8));
				Input.SetKey(KeyCode.S, lead < -6 && car.body_linear.z > 1);
				return shot != 0;
			}, 5000);
			if (shot < 0)
				shot = 0;
		}
		Input.SetKey(KeyCode.W, false);
		Assert.InRange(shot, 20, 40);

		user.SetLive(0);	// the user dies (the game's damage: the bot's rocket): the race fails, and the end of its result's clip removes it
		Assert.True(Until(() => !MissionBase.me, 150));
		Assert.True(Until(() => !bot.GetComponent<AI_Race_CalcSpeed>(), 30));	// the bot's race parts went with the race
		Assert.Empty(errors);
	}

	// W5: the combat race's pickups show once the fire zone opens; the user fires a rocket (Mouse0) and drives on
	// through the rocket pickup, which gives the rocket back and hides.
	[Fact]
	public void W5_RacePickups_ShowAfterTheFireZoneAndArmTheCar()
	{
		Game();
		var race = (Race)StartEvent("Fire_1");
		RaceStart();
		var rocket = System.Array.Find(race.bonuses, b => b.type == Bonus.BonusType.BonusRoket);
		Assert.False(rocket.gameObject.activeSelf);
		Assert.True(DriveTo(Object.FindObjectOfType<RaceFireZone>().transform.position, () => RaceFireZone.isOpened, 10));
		Stop();
		var car = (CarControl)user.parent_control;
		var rockets = car.GetWeapone(Weapone.Type.CarRocket);
		for (int i = 0; i < 50 && rockets.totalBulletsCount == 2; i++)
			Hold(KeyCode.Mouse0, 1);	// the fire key fires a rocket (no sooner than 0.8 s of game time after the last)
		Assert.Equal(1, rockets.totalBulletsCount);
		Assert.True(Until(() => rocket.gameObject.activeSelf && rocket.GetComponent<Collider>().enabled, 100));
		Assert.True(DriveTo(rocket.transform.position, () => rockets.totalBulletsCount == 2, 10));
		Assert.False(rocket.GetComponent<Collider>().enabled);
	}

	// R14: the phone (Tab) lists the owned cars; the slow delivery costs 800 coins: with the 700 that an earlier game
	// saved it is refused and the shop opens, where 5 of the 30 saved diamonds buy 5000 coins; the fast one (25 diamonds)
	// is paid, fills its bar over a second and brings the car beside the player; the delivery buttons stay closed after.
	[Fact]
	public void R14_CarDelivery_PaysWaitsAndBringsTheCarBesideThePlayer()
	{
		PlayerPrefs.SetInt("Money", 700);
		PlayerPrefs.SetInt("Diamonds", 30);
		Game();
		CarSell.BuyCar("Sedan");	// owned, as the car lot sells it (C8)
		Hold(KeyCode.Tab, 1);
		Click("DeliveryCar");
		var app = App_DeliveryCar.me;
		EngineLoop.Frame();
		var item = app.carScrollList.GetComponentsInChildren<CarUI_ScrollList_Item>()[0];
		Assert.Equal("Sedan", item.carName);
		Click(item.name);
		EngineLoop.Frame();
		Assert.True(app.delivery_slow.gameObject.activeSelf);
		Click("Slow");
		Assert.Equal(700, Money.Count);
		Assert.Empty(DeliveryCarUI.deliverys);
		Assert.True(MenuEsc.me);	// the shop, to buy coins
		EngineLoop.Frame();
		Click("Buy5000");
		Assert.Equal(5700, Money.Count);
		Hold(KeyCode.Escape, 1);

		Hold(KeyCode.Tab, 1);
		Click("DeliveryCar");
		EngineLoop.Frame();
		Click("Fast");
		Assert.Equal(0, Diamonds.Count);
		EngineLoop.Frame();
		Assert.True(app.delivering.gameObject.activeSelf);
		Assert.False(app.delivery_fast.gameObject.activeSelf);
		Assert.Null(System.Array.Find(Object.FindObjectsOfType<CarControl>(), c => c.inputOwner == InputControl.firstUser));
		CarControl car = null;
		Assert.True(UntilReal(() => car = System.Array.Find(Object.FindObjectsOfType<CarControl>(), c => c.inputOwner == InputControl.firstUser)));
		Assert.True(Vector3.Distance(car.body_pos, user.body_pos) < 5);
		Assert.False(app.delivering.gameObject.activeSelf);
		Assert.False(app.delivery_fast.gameObject.activeSelf);
		Assert.Equal(5700, Money.Count);
	}

	// R10, R11, R12, R13: the shipped ammo mission: its cut-scene's timeline hides the game UI and blocks the player's input
	// while it plays, and its trigger (TimelineEnableTriggerAction) puts up the end point; its text shows, its back timer
	// counts down from a minute; its car comes from the car pool, with the target pointer on it and the ammo boxes in its
	// back, counted there. The user walks into the end point: on foot (it wants a car) it does not count; he walks to the
	// car, gets in (E) and backs it off its boxes (S): the mission fails. (The drive into a mission's end point that wins
	// it: R12 DriveBackMyCar.)
	[Fact]
	public void R12_TransferAmmo_TheCutSceneRaisesThePointBoxesLeftBehindFail()
	{
		Game();
		var mission = StartEvent("Transfer_1");
		var fsm = mission.GetComponent<PlayMakerFSM>();
		var end = mission.transform.Find("End");
		EngineLoop.Frame();
		Assert.Equal("Intro", fsm.Fsm.ActiveState.name);
		Assert.True(DisableGameUI.isNeedDisable);
		Assert.Equal(1, DisablePlayerInput.CountCreated);
		Assert.False(end.gameObject.activeSelf);
		Assert.True(Until(() => fsm.Fsm.ActiveState.name != "Intro", 150));
		Assert.Equal("Start", fsm.Fsm.ActiveState.name);
		Assert.False(DisableGameUI.isNeedDisable);
		Assert.Equal(0, DisablePlayerInput.CountCreated);
		Assert.True(end.gameObject.activeSelf);
		Assert.Equal("#[Drive the ammo to the point: lose no box]", GameUI.me.popup.txtCenter.text);
		var car = mission.GetComponentInChildren<Mis_Car>().GetCreatedCar();
		Assert.Contains("CarLoaded", fsm.Fsm.Events);
		Assert.Equal(car.body.transform, mission.GetComponentInChildren<TargetPointer>().customTarget);

		Assert.True(WalkTo(user, end.position, () => Vector3.Distance(user.body_pos, end.position) < 0.5f));
		EngineLoop.Frames(2);
		Assert.Equal("Start", fsm.Fsm.ActiveState.name);
		Assert.StartsWith("0:5", mission.GetComponentInChildren<TimerUI>().time.text);	// a minute's back timer
		Assert.True(WalkTo(user, car.body_pos, () => Vector3.Distance(user.body_pos, car.body_pos) < 3));
		GetIn(car);
		Assert.DoesNotContain("LoseBoxes", fsm.Fsm.Events);
		Input.SetKey(KeyCode.S, true);
		Assert.True(Until(() => fsm.Fsm.Events.Contains("LoseBoxes"), 200));
		Input.SetKey(KeyCode.S, false);
		Assert.Equal("Fail", fsm.Fsm.ActiveState.name);
		Assert.True(MissionResultUI.me.misFail.gameObject.activeSelf);
	}

	// R12, R13: the shipped hold-speed mission: E gets the user into its car, which shows the speed meter; standing still
	// (too slow) past the mission's delay kills the car and fails.
	[Fact]
	public void R12_HoldSpeed_TooSlowKillsTheCar()
	{
		Game();
		var mission = StartEvent("Speed_1");
		var fsm = mission.GetComponent<PlayMakerFSM>();
		var mis = mission.GetComponentInChildren<Mis_Car>();
		Assert.True(Until(() => mis.GetCreatedCar(), 20));
		var car = GetIn(mis.GetCreatedCar());
		EngineLoop.Frame();
		Assert.Equal("Hold", fsm.Fsm.ActiveState.name);
		Assert.True(mission.GetComponentInChildren<SpeedMeterUI>().gameObject.activeSelf);
		Assert.True(Until(() => car.isDead, 300));
		EngineLoop.Frames(2);
		Assert.Equal("Fail", fsm.Fsm.ActiveState.name);
		Assert.True(MissionResultUI.me.misFail.gameObject.activeSelf);
		Assert.Empty(errors);
	}

	// R12, R13: the shipped early-access mission (the second chapter's first event): its point shows its texts to the
	// user who walks into it (W) and stops, each a message whose OK button shows after half a second and closes it; the
	// last one's OK shows no more, and 20 m away the mission ends.
	[Fact]
	public void R12_EarlyAccess_PointShowsItsTextsAndWalkingAwayEndsIt()
	{
		Game();
		var mission = StartEvent("Early_1");
		int shown = Mis_Message.createdCount;
		var point = mission.transform.Find("Point").position;
		Assert.True(WalkTo(user, point, () => user.body_pos.z > point.z - 1));
		Assert.True(Until(() => Mis_Message.createdCount == shown + 2, 50));
		var msg = Object.FindObjectOfType<Mis_Message>();
		Assert.Equal(GameUI.me.rectUI, msg.transform.parent);
		Assert.StartsWith("#[", msg.msg.text);
		Assert.False(msg.firstBut.gameObject.activeSelf);
		Assert.True(UntilReal(() => msg.firstBut.gameObject.activeSelf));	// half a second of the real clock
		Click("Ok");
		EngineLoop.Frame();
		Click("Ok");
		EngineLoop.Frame();
		Assert.Equal(shown, Mis_Message.createdCount);
		Assert.True(MissionBase.me);
		Assert.True(WalkTo(user, point + new Vector3(0, 0, -40), () => !MissionBase.me));
	}

	// R10, R11, R13: the shipped hunt mission: its text shows; its man is cloned at its two points, each from the human
	// pool near the camera, with the target pointer; its counter's bar starts empty (the danger colour, blinking); the
	// user's hits show their damage over the man (for 400 ms), his death its icon (longer); the counter counts
	// each one killed (the bar half full), and the second wins the event. (The men are killed by the game's damage of
	// the user's hits: the fists' blows, Mouse0, are P's and W's, the walk to the men 14 m and more.)
	[Fact]
	public void R10_MissionBots_KillingBothWins()
	{
		Game();
		var data = Resources.Load<GameObject>("Missions_BCO/Events/Bots_1").GetComponentInChildren<Mis_Bot>(true);
		string model = data.file_guid;
		data.file_guid = "";	// men of a model the pool lacks: they are not made, and nothing throws
		var mission = StartEvent("Bots_1");
		data.file_guid = model;
		Assert.Equal("#[Find and kill the two men]", GameUI.me.popup.txtCenter.text);
		Mis_Bot[] bots = null;
		Assert.True(Until(() => (bots = mission.GetComponentsInChildren<Mis_Bot>()).Length == 2 && MapProLoader.skipUpdatesAfterCamMove_InstanciateBug <= 7, 20));
		EngineLoop.Frames(5);
		Assert.False(bots[0].created || bots[1].created);
		Assert.Empty(errors);
		System.Array.ForEach(bots, b => b.file_guid = model);
		Assert.True(Until(() => System.Array.TrueForAll(bots, b => b.created), 20));
		EngineLoop.Frames(2);
		Assert.Equal(new[] { "cloned Man 0", "cloned Man 1" }, System.Array.ConvertAll(bots, b => b.name));
		Assert.Equal(bots[0].created.body.transform, bots[0].GetComponent<TargetPointer>().customTarget);
		var bar = mission.GetComponentInChildren<ProgressUI>();
		var blinks = new HashSet<bool>();
		Assert.True(Until(() => { blinks.Add(bar.Image.enabled); return blinks.Count == 2; }, 30));	// it blinks
		Assert.Equal(bar.DangerColor, bar.Image.color);

		var by = new WhoKill { control = user, input = user.input };	// the user's hits
		bots[0].created.SetLive(bots[0].created.live - 37.6f, false, by);
		var hit = Object.FindObjectOfType<UI_EventIcon_LiveChanget>();
		Assert.Equal("37", hit.live.text);
		Assert.Equal(GameUI.me.rectUI, hit.transform.parent);
		bots[0].created.SetLive(0, false, by);
		var dead = Object.FindObjectOfType<UI_EventIcon_Dead>();
		EngineLoop.Frames(3);
		Assert.Equal(bar.NormalColor, bar.Image.color);
		Assert.Equal(bar.RectParent.sizeDelta.x / 2, bar.Rect.sizeDelta.x, 1);
		Assert.Null(MissionResultUI.me);
		Assert.True(Until(() => !hit, 30));
		Assert.True(dead);
		bots[1].created.SetLive(0, false, by);
		Assert.True(Until(() => MissionResultUI.me, 5));
		Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
	}

	// R12, A14: the shipped get-your-car-back mission points at the car (target pointer, map icon) while the user is on
	// foot and shows the end point once E gets the user in at its wheel (the car stands 30 m off: the test puts him
	// beside it); driving it there (W, A, D) wins, and nothing throws (the end point's event is unset in its prefab).
	[Fact]
	public void R12_DriveBackMyCar_PointerLeadsToTheCarThenHome()
	{
		Game();
		var mission = StartEvent("Back_1");
		var mis = mission.GetComponentInChildren<Mis_Car>();
		var end = mission.transform.Find("End").gameObject;
		Assert.True(Until(() => mis.GetCreatedCar(), 20));
		EngineLoop.Frame();
		Assert.True(mis.GetComponent<TargetPointer>().enabled);
		Assert.False(end.activeSelf);
		var car = mis.GetCreatedCar();
		user.SetPosAndRot(car.body_pos + new Vector3(-2, 0, 1), Quaternion.identity);	// walked up to it
		GetIn(car);
		EngineLoop.Frames(2);
		Assert.False(mis.GetComponent<TargetPointer>().enabled);
		Assert.True(end.activeSelf);
		Assert.True(DriveTo(end.transform.position, () => MissionResultUI.me, 10));
		Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
		Assert.Empty(errors);
	}

	// R10, R11: the shipped police mission: its officer comes from the human pool near the camera, with the target
	// pointer; let its timer run out, it fails; Restart, and the user walks up to him (15 m ahead of home, W): won; torn
	// down then, it logs no exception.
	[Fact]
	public void R10_MissionPolice_TimeOutFailsReachingTheOfficerWins()
	{
		Game();
		var data = Resources.Load<GameObject>("Missions_BCO/Events/Police_1").GetComponentInChildren<Mis_Bot_Police>(true);
		string model = data.file_guid;
		data.file_guid = "";	// an officer of a model the pool lacks: he is not made, and nothing throws
		var mission = StartEvent("Police_1");
		data.file_guid = model;
		var first = mission.GetComponentInChildren<Mis_Bot_Police>();
		Assert.True(Until(() => MapProLoader.skipUpdatesAfterCamMove_InstanciateBug <= 7, 20));	// he would be made now
		EngineLoop.Frames(5);
		Assert.False(first.created);
		Assert.Empty(errors);
		first.file_guid = model;
		mission.GetComponentInChildren<TimerUI>().timeForTimer = 100;	// a minute is long for a test: the time left is short
		Assert.True(Until(() => MissionResultUI.me, 20));
		Assert.Equal("Fail", mission.GetComponent<PlayMakerFSM>().Fsm.ActiveState.name);
		Assert.True(Until(() => MissionResultUI.me.MainWin.activeSelf, 150));	// the fail's clip ends
		Click("Restart");
		Assert.True(UntilReal(() => MissionBase.me));
		mission = MissionBase.me;
		var fsm = mission.GetComponent<PlayMakerFSM>();
		var officer = mission.GetComponentInChildren<Mis_Bot_Police>();
		Assert.True(Until(() => officer.created, 20));
		EngineLoop.Frame();
		Assert.Equal("Meet", fsm.Fsm.ActiveState.name);
		Assert.Equal(officer.created.body.transform, officer.GetComponent<TargetPointer>().customTarget);
		Assert.True(WalkTo(user, officer.transform.position, () => MissionResultUI.me));
		Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
		EngineLoop.Reset();	// all torn down with the mission on, as the player quits
		Assert.Empty(errors);
	}

	// R12: the shipped bomb mission, at night: E gets the user into its car (30 m off: the test puts him beside it);
	// driven (W, A, D) past the map's pole into the garage 50 m ahead it gets its bomb behind a fade, then wants to be put back where it stood,
	// turned round (within a metre and 15 degrees: the test parks it); that done, the user is put out, and reaching the
	// end point (30 m off: the test puts him there) wins by day.
	[Fact]
	public void R12_BombOnCar_GarageBackAndAwayWins()
	{
		Game();
		var mission = (Mis_BombOnCar)StartEvent("Bomb_1");
		Assert.True(Until(() => mission.car.GetCreatedCar(), 20));
		var car = mission.car.GetCreatedCar();
		user.SetPosAndRot(car.body_pos + new Vector3(-2, 0, 1), Quaternion.identity);	// walked up to it
		GetIn(car);
		Assert.True(mission.garage.activeSelf);
		Assert.True(mission.timer_ui.gameObject.activeSelf);
		var pastPole = new Vector3(-56, 0, -100);	// the map's wire pole at (-60, -104) stands between the car and the garage
		Assert.True(DriveTo(pastPole, () => Vector3.Distance(car.body_pos, pastPole) < 3, 15));
		Assert.True(DriveTo(mission.garage.transform.position, () => mission.fade_state > 0, 15));
		Stop();
		Assert.True(UntilReal(() => mission.fade_state == 10));	// the fade out and in
		Assert.True(mission.bomb_setuped);
		Assert.Equal(1, Mis_Message.createdCount);
		EngineLoop.Frame();
		Assert.True(mission.moveBackPoint.gameObject.activeSelf);
		car.SetPosAndRot(mission.moveBackPoint.position, mission.moveBackPoint.rotation);	// parked back on its spot, turned round
		EngineLoop.Frames(3);
		Assert.True(mission.car_returned_back);
		Assert.True(Until(() => !user.parent_control, 200));
		EngineLoop.Frame();
		Assert.True(mission.pointEnd.gameObject.activeSelf);
		user.SetPosAndRot(mission.pointEnd.position, Quaternion.identity);	// ran there
		EngineLoop.Frames(3);
		Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
		Assert.True(DayNight.isNowDay);
	}

	// R12: the shipped defence mission spawns its men wave by wave at its spawn points, tells the player between waves,
	// and is won once every man of the last wave is killed (the game's damage kills them).
	[Fact]
	public void R12_DefenseWithWaves_SpawnsWavesAndWinsWhenAllAreKilled()
	{
		Game();
		var mission = StartEvent("Defense_1");
		Control Man(int n)	// the n-th man spawned, alive
		{
			var bot = mission.GetComponentsInChildren<Mis_Bot>().FirstOrDefault(b => b.name == "Target " + n);
			return bot && bot.created && bot.created.isAlive ? bot.created : null;
		}
		Assert.True(Until(() => Man(0), 30));
		EngineLoop.Frames(2);	// his AI set going
		Assert.False(Man(1));
		Man(0).SetLive(0);	// killed (the game's damage of the user's hits)
		EngineLoop.Frames(2);
		Assert.Equal("#[Wave]\n\r1\\2", GameUI.me.popup.txtCenter.text);
		Assert.True(Until(() => Man(1) && Man(2), 100));
		EngineLoop.Frames(2);
		Assert.Null(MissionResultUI.me);
		var last = new[] { Man(1), Man(2) };
		foreach (var man in last)
			man.SetLive(0);
		Assert.True(Until(() => MissionResultUI.me, 5));
		Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
	}
}
