using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine;
using Xunit;

public class RaceTests : World
{
	// R15: the mission funnel moves one step at a time, in order, and is saved.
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

	// R9, E13: the combat race's moving obstacles follow the game clock, so every client shows the same pose; its
	// prefab links place the race's objects (cones, a ramp) when the race comes.
	[Fact]
	public void R9_DynamicObstacles_FollowTheGameClock()
	{
		LayMisc();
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

	// A bare Control with its body, as a scene lays one.
	static Control NewControl(string name, Vector3 pos)
	{
		var go = new GameObject(name);
		go.transform.position = pos;
		var c = go.AddComponent<Control>();
		c.body = go.AddComponent<Rigidbody>();
		return c;
	}

	// R16: the teleport fades the screen out, moves the player to its pose once faded, waits for the ground there,
	// then ends, drops its load camera and lets the screen fade back in.
	[Fact]
	public void R16_Teleport_MovesThePlayerOnceFadedAndFinishes()
	{
		LayMisc(events: false);
		Later(2000);
		EngineLoop.Frame();
		Assert.Equal(FadeUI.FadeState.Unfaded, FadeUI.fadeState);
		var tp = PlayerTeleport.CreatGo("tp");
		var to = new Vector3(50, 0.2f, -20);
		tp.transform.SetPositionAndRotation(to, Quaternion.Euler(0, 90, 0));
		tp.Init(true, true);
		EngineLoop.Frames(2);
		Assert.Equal(FadeUI.FadeState.MoveToFade, FadeUI.fadeState);
		Assert.True(Vector3.Distance(user.body_pos, to) > 20);
		Later(1300);
		for (int i = 0; i < 20 && !tp.WasFinish; i++)
			EngineLoop.Frame();
		Assert.True(tp.WasFinish);
		Assert.True(Vector3.Distance(user.body_pos, to) < 1);
		Assert.Equal(90, user.body_rot.eulerAngles.y, 1);
		Assert.Equal(FadeUI.FadeState.MoveToUnfade, FadeUI.fadeState);
	}

	// An input of that type driving the control; its body collider links back to the control, as controls' colliders do.
	static InputControl Drive(Control control, InputControl.Type type)
	{
		var input = new GameObject("input " + type).AddComponent<InputControl>();
		input.type = type;
		input.SetCurrent(control);
		control.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 2;
		control.gameObject.AddComponent<ControlLink>().control = control;
		return input;
	}

	// R11: a mission point tells its FSM (and its UnityEvent) when the user comes in; a bot or a user on foot where a car
	// is required does not count.
	[Fact]
	public void R11_MissionPoint_UserEnteringSendsTheFsmEvent()
	{
		var point = new GameObject("point");
		point.transform.position = new Vector3(0, 0, 20);
		point.AddComponent<BoxCollider>().isTrigger = true;
		var fsm = point.AddComponent<PlayMakerFSM>();
		var mis = point.AddComponent<Mis_Point>();
		mis.userEnter = new UnityEngine.Events.UnityEvent();
		int entered = 0;
		mis.userEnter.AddListener(() => entered++);
		var bot = NewControl("bot", Vector3.zero);
		Drive(bot, InputControl.Type.Ai);
		var user = NewControl("user", Vector3.zero);
		Drive(user, InputControl.Type.User);
		user.body.useGravity = bot.body.useGravity = false;

		bot.SetPosAndRot(point.transform.position, Quaternion.identity);
		EngineLoop.Frames(2);
		Assert.Empty(fsm.Fsm.Events);
		mis.requared_car = true;
		user.SetPosAndRot(point.transform.position, Quaternion.identity);
		EngineLoop.Frames(2);
		Assert.Empty(fsm.Fsm.Events);

		mis.requared_car = false;
		user.SetPosAndRot(Vector3.zero, Quaternion.identity);
		EngineLoop.Frames(2);
		user.SetPosAndRot(point.transform.position, Quaternion.identity);
		EngineLoop.Frames(2);
		Assert.Equal(new[] { "UserEnter" }, fsm.Fsm.Events);
		Assert.Equal(1, entered);
	}

	// R11: a counter tells its FSM when the target count is reached; a timer tells it when the time is out.
	[Fact]
	public void R11_CounterAndTimer_SendFinishAndTimeOut()
	{
		var mission = new GameObject("mission");
		var fsm = mission.AddComponent<PlayMakerFSM>();
		var bar = Prefab<ProgressUI>("Progress", b =>
		{
			b.Text = Label(b.gameObject, "text");
			b.Rect = b.RectParent = b.gameObject.AddComponent<RectTransform>();
			b.Image = b.gameObject.AddComponent<Image>();
		});
		var counter = Scene<Mis_Counter>("counter", mission, "_counterShow", Mis_Counter.CounterShow.Progress, "_progressUi", bar);
		var timerUi = Prefab<TimerUI>("Timer", t => { t.time = t.gameObject.AddComponent<Text>(); t.time_ms = new GameObject("ms").AddComponent<Text>(); });
		var timer = Scene<Mis_Timer>("timer", mission, "TimerUi", timerUi);

		counter.Init(3, 0, "Boxes");
		counter.Add();
		counter.Add();
		EngineLoop.Frame();
		Assert.Empty(fsm.Fsm.Events);
		counter.Add();
		EngineLoop.Frames(2);
		Assert.Equal(new[] { "COUNTER_FINISH" }, fsm.Fsm.Events);

		timer.StartTimer(0.01f);
		EngineLoop.Frames(25);
		Assert.Single(fsm.Fsm.Events);
		EngineLoop.Frames(10);
		Assert.Equal("TIME_OUT", fsm.Fsm.Events[1]);
		Assert.False(timer.TimerUi.gameObject.activeSelf);
	}

	// R11: a timeline state hides the game UI and blocks the player's input while it plays, then finishes.
	[Fact]
	public void R11_Timeline_BlocksUiAndInputWhilePlaying()
	{
		var fsm = new GameObject("cutscene").AddComponent<PlayMakerFSM>();
		var director = fsm.gameObject.AddComponent<PlayableDirector>();
		director.duration = 0.5;
		var action = new Mis_Timeline { PlayableDirector = director, FadeOnStart = false, FadeOnFinish = false };
		fsm.Fsm.Enter(action);
		EngineLoop.Frames(10);
		Assert.True(DisableGameUI.isNeedDisable);
		Assert.Equal(1, DisablePlayerInput.CountCreated);
		Assert.Empty(fsm.Fsm.Events);
		EngineLoop.Frames(20);
		Assert.Equal(new[] { "FINISHED" }, fsm.Fsm.Events);
		fsm.Fsm.Exit();
		Assert.False(DisableGameUI.isNeedDisable);
		Assert.Equal(0, DisablePlayerInput.CountCreated);
	}

	// A localized text under a UI object.
	static Localize Label(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.AddComponent<Text>();
		return go.AddComponent<Localize>();
	}

	// A prefab (an asset, woken only in its instances) with one component.
	static T Prefab<T>(string name, System.Action<T> set = null) where T : Component
	{
		using (EngineLoop.AssetScope())
		{
			var c = new GameObject(name).AddComponent<T>();
			set?.Invoke(c);
			return c;
		}
	}

	// A scene object under a parent, its serialized fields set (private ones too) before it wakes.
	static T Scene<T>(string name, GameObject parent, params object[] fields) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);
		go.transform.SetParent(parent.transform, false);
		var c = go.AddComponent<T>();
		for (int i = 0; i < fields.Length; i += 2)
			typeof(T).GetField((string)fields[i], System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(c, fields[i + 1]);
		go.SetActive(true);
		return c;
	}

	// The mission menu: the Esc menu's Events button opens it.
	static UI_Events OpenEvents()
	{
		MenuEsc.OpenIt();
		Click("Events");
		return Object.FindObjectOfType<UI_Events>();
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	// The grid's tiles row by row (the first one's tip draws it last), the template left out.
	static List<UI_Event_Item> Tiles(UI_Events menu)
	{
		Vector2 At(UI_Event_Item t) => t.GetComponent<RectTransform>().anchoredPosition;
		return menu.GetComponentsInChildren<UI_Event_Item>(true).Skip(1).OrderBy(t => -At(t).y).ThenBy(t => At(t).x).ToList();
	}

	// R1: the menu loads the game type's catalogue, lays its events on the grid and starts the one pressed; a tile
	// that is still closed asks for three presses.
	[Fact]
	public void R1_MissionMenu_ListsTheCatalogueAndStartsThePressedEvent()
	{
		LayMisc(events: false);
		var menu = OpenEvents();
		EngineLoop.Frames(2);
		Assert.Equal(2, PlayerPrefs.GetInt("funnel_mis_step"));
		var tiles = Tiles(menu);
		Assert.Equal(12, tiles.Count);
		Assert.Equal(12, tiles.FindAll(t => t.gameObject.activeSelf).Count);	// the first chapter's twelve events
		Assert.Equal("Circuit_1", tiles[1].internalEventName.text);
		Assert.Equal("5000", tiles[1].reward.text);
		Assert.False(tiles[0].closed.activeSelf);
		Assert.True(tiles[1].closed.activeSelf);

		tiles[1].Pressed();
		tiles[1].Pressed();
		Assert.Null(EventsData.me.tryStartEvent);
		tiles[1].Pressed();
		Assert.Equal("Circuit_1", EventsData.me.tryStartEvent.LevelName);
		tiles[0].Pressed();
		Assert.Equal("Sprint_1", EventsData.me.tryStartEvent.LevelName);
		Assert.Equal(3, PlayerPrefs.GetInt("funnel_mis_step"));
		for (int i = 0; i < 20 && !MissionBase.me; i++)
		{
			EngineLoop.Frame();
			Later(300);
		}
		Assert.Equal("Sprint_1", MissionBase.me.eventDataItem.LevelName);
	}

	// R1: the Car Parking game loads its own catalogue, whose missions are in its own folder.
	[Fact]
	public void R1_MissionMenu_CarParkingLoadsItsOwnCatalogue()
	{
		GameType._curType = GameType.Type.MadOut_CarParking;
		try
		{
			Boot();
			var menu = OpenEvents();
			EngineLoop.Frames(2);
			Assert.Equal(GameType.Type.MadOut_CarParking, EventsData.me.gameType);
			Assert.Equal(new[] { "Sprint_1", "Time_1", "Park_1", "Pallet_1" }, EventsData.me.eventsInfo.ConvertAll(e => e.LevelName));
			Assert.True(Tiles(menu)[1].closed.activeSelf);
			Assert.Equal("Missions_CarParking/Textures/time", EventsData.me.eventsInfo[1].GetPathToFonImage());
			Assert.True(Resources.Load<Race2>("Missions_CarParking/Events/Sprint_1"));
		}
		finally
		{
			GameType._curType = GameType.Type.Unknow;	// the app's own type (its identifier) for the tests after
		}
	}

	// R1: thirteen events make two chapters of twelve tiles; the second opens once six of the first are complete, and
	// only an open chapter is remembered as the one to show next time.
	[Fact]
	public void R1_MissionMenu_ChapterOpensAfterSixCompleteEvents()
	{
		GameType._curType = GameType.Type.MadOut2_BCO;
		Boot();
		var data = new GameObject("EventsData");
		data.SetActive(false);
		var events = data.AddComponent<EventsData>();
		events.gameType = GameType.Type.MadOut2_BCO;
		for (int i = 0; i < 13; i++)
			events.eventsInfo.Add(new EventDataItem { LevelName = "Ev" + i, txt = "Ev" + i, WinCoins = 100 });
		data.SetActive(true);
		var menu = OpenEvents();
		EngineLoop.Frames(2);
		menu.NextGroup();
		Assert.False(PlayerPrefs.HasKey("select_chapter_idx"));
		Assert.Equal("Ev12", Tiles(menu)[0].internalEventName.text);
		Assert.False(Tiles(menu)[1].gameObject.activeSelf);
		Assert.Equal("#[Chapter] 2 #[Closed]", menu.chapterClosedTxt.text);
		for (int i = 0; i < 5; i++)
			events.CompliteEvent(events.eventsInfo[i]);
		menu.PrevGroup();
		menu.NextGroup();
		Assert.Equal("#[Chapter] 2 #[Closed], #[Complite] 5/6 #[Events]", menu.chapterClosedTxt.text);
		menu.PrevGroup();
		menu.NextGroup();
		Assert.Equal(0, PlayerPrefs.GetInt("select_chapter_idx"));
		events.CompliteEvent(events.eventsInfo[7]);
		menu.PrevGroup();
		menu.NextGroup();
		menu.PrevGroup();
		menu.NextGroup();
		Assert.Equal(1, PlayerPrefs.GetInt("select_chapter_idx"));
	}

	// ---- The race world: the game as the host starts it (scene "Misc" holds the race and mission parts), the
	// mission catalogue that the events menu loads, and the user.

	static CarControl userCar;
	static PlayerControl user;

	static void LayMisc(bool events = true)
	{
		GameType._curType = GameType.Type.MadOut2_BCO;
		user = CarWorld.Game();
		if (events)
			Object.Instantiate(Resources.Load<GameObject>("Missions_BCO/EventsData"));
		EngineLoop.Frames(2);
	}

	// The player gets into a car parked beside them, at the wheel.
	static void LayUser()
	{
		userCar = CarWorld.Car(user.body_pos + new Vector3(3, 0.6f, 0));
		EngineLoop.Frame();
		user.SetParentControl(userCar);
		EngineLoop.Frames(5);
	}

	// The game's timers in milliseconds read the real clock (nTime.Ms): the test moves that clock on instead of waiting.
	internal static void Later(float ms)
	{
		var f = typeof(nTime).GetField("initMs", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
		f.SetValue(null, (long)f.GetValue(null) - (long)(ms * 10000));
	}

	static EventDataItem Event(string name) => EventsData.me.eventsInfo.Find(e => e.LevelName == name);

	// Starts an event as the menu does, through the fade, and runs frames until the mission is there.
	internal static MissionBase StartEvent(string name)
	{
		// a police car half made by the traffic (made, then placed next frame) would take the car the mission hands the user
		for (int i = 0; i < 100 && AI_TrafficCreator.me.GetCountInQueueByType(ControlArray.Type.PoliceCar) > 0; i++)
			EngineLoop.Frame();
		EventsData.me.NeedStartEvent(Event(name));
		for (int i = 0; i < 20 && !MissionBase.me; i++)
		{
			EngineLoop.Frame();
			Later(300);
		}
		EngineLoop.Frame();
		return MissionBase.me;
	}

	// R13: a mission message waits for its OK button (shown after half a second), which calls back and closes it.
	[Fact]
	public void R13_MissionMessage_OkCallsBackAndCloses()
	{
		LayMisc(events: false);
		int answered = 0;
		Mis_Message.Show("#[Go to the garage]", () => answered++);
		var msg = Object.FindObjectOfType<Mis_Message>();
		Assert.Equal(GameUI.me.rectUI, msg.transform.parent);
		Assert.Equal("#[Go to the garage]", msg.msg.text);
		EngineLoop.Frames(2);
		Assert.False(msg.firstBut.gameObject.activeSelf);
		Later(600);
		EngineLoop.Frame();
		Assert.True(msg.firstBut.gameObject.activeSelf);
		msg.Yes();
		EngineLoop.Frame();
		Assert.Equal(1, answered);
		Assert.False(msg);
	}

	// R13: death and damage icons float over the world point on the HUD and go after their time (1400 / 400 ms).
	[Fact]
	public void R13_WorldIcons_ShowOverThePointAndExpire()
	{
		LayMisc(events: false);
		Vector3 ahead = Cam.me.unityCam.transform.position + Cam.me.unityCam.transform.forward * 20;
		UI_EventIcon_Dead.Create(ahead);
		UI_EventIcon_LiveChanget.Create(ahead, 37.6f);
		var dead = Object.FindObjectOfType<UI_EventIcon_Dead>();
		var hit = Object.FindObjectOfType<UI_EventIcon_LiveChanget>();
		Assert.Equal(GameUI.me.rectUI, dead.transform.parent);
		Assert.Equal("37", hit.live.text);
		EngineLoop.Frames(2);
		Assert.True(dead.canvas.enabled);
		EngineLoop.Frames(25);
		Assert.False(hit);
		Assert.True(dead);
		EngineLoop.Frames(50);
		Assert.False(dead);
	}

	// R13: a progress bar follows its value, turns the danger colour below a quarter and blinks at a tenth; a back
	// timer shows minutes, seconds and tenths left.
	[Fact]
	public void R13_ProgressBarAndTimer_ShowTheirValues()
	{
		LayMisc(events: false);
		var bar = Scene<ProgressUI>("bar", new GameObject("hud"));
		bar.Text = Label(bar.gameObject, "text");
		bar.RectParent = Child<RectTransform>(bar.gameObject, "back");
		bar.RectParent.sizeDelta = new Vector2(200, 20);
		bar.Rect = Child<RectTransform>(bar.RectParent.gameObject, "fill");
		bar.Image = bar.Rect.gameObject.AddComponent<Image>();
		bar.NormalColor = Color.green;
		bar.DangerColor = Color.red;
		bar.Init(40, "#[Boxes]");
		bar.Change(30);
		EngineLoop.Frame();
		Assert.Equal(150, bar.Rect.sizeDelta.x, 1);
		Assert.Equal(Color.green, bar.Image.color);
		bar.Change(4);
		var shown = new HashSet<bool>();
		for (int i = 0; i < 30; i++) { EngineLoop.Frame(); shown.Add(bar.Image.enabled); }
		Assert.Equal(Color.red, bar.Image.color);
		Assert.Equal(2, shown.Count);

		var timer = Scene<TimerUI>("timer", new GameObject("hud2"));
		timer.time = Child<Text>(timer.gameObject, "t");
		timer.time_ms = Child<Text>(timer.gameObject, "ms");
		timer.SetTime(125300);
		Assert.Equal("2:5:", timer.time.text);
		Assert.Equal("2", timer.time_ms.text);
	}

	// R2: an event from the catalogue becomes the current mission; winning it shows the result window, pays its
	// money, marks the event complete (saved) and, once the win animation ends, removes the mission.
	[Fact]
	public void R2_Mission_StartsFromTheCatalogueAndAWinPaysAndSaves()
	{
		LayMisc();
		var mission = StartEvent("Sprint_1");
		Assert.IsType<Race2>(mission);
		Assert.Equal("Sprint_1", mission.eventDataItem.LevelName);
		var at = nHelp.xz(user.parent_control.body_pos);
		Assert.True(Vector2.Distance(at, Vector2.zero) < 1 || Vector2.Distance(at, new Vector2(4, 0)) < 1);
		int money = Money.Count;

		mission.PlayCompliteAnimation(2000);
		var result = MissionResultUI.me;
		Assert.Equal(GameUI.me.rectUI, result.transform.parent);
		Assert.Equal(money + 2000, Money.Count);
		Assert.Contains("Sprint_1", PlayerPrefs.GetString("Events_new"));
		Assert.False(Event("Circuit_1").isEventClosed());
		Assert.False(result.MainWin.activeSelf);

		result.misComplite.Complite();
		EngineLoop.Frame();
		Assert.False(MissionBase.me);
		Assert.True(result.MainWin.activeSelf);
		result.Pressed_NexMission();
		Assert.Equal("Circuit_1", EventsData.me.tryStartEvent.LevelName);
	}

	// Puts the user's car on a point, heading along the gate, and lets the physics see it there.
	static void DriveTo(Transform point, int frames = 3)
	{
		var car = (CarControl)user.parent_control;
		car.SetPosAndRot(point.position + new Vector3(0, 0.6f, 0), point.rotation);
		EngineLoop.Frames(frames);
	}

	// R7: the sprint's gates light up one after another as the user drives through them; the last one wins the event's money.
	[Fact]
	public void R7_CheckpointRace_GatesInOrderThenFinishPays()
	{
		LayMisc();
		var race = (Race2)StartEvent("Sprint_1");
		var gates = race.racePoints.basePoints;
		Assert.Equal(new[] { true, false, false }, System.Array.ConvertAll(gates, g => g.gameObject.activeSelf));
		int money = Money.Count;

		DriveTo(gates[1].transform);
		Assert.True(gates[0].gameObject.activeSelf);
		DriveTo(gates[0].transform);
		Assert.Equal(new[] { false, true, false }, System.Array.ConvertAll(gates, g => g.gameObject.activeSelf));
		Assert.Equal(gates[1], race.racePoints.curPoint);
		DriveTo(gates[1].transform);
		Assert.Null(MissionResultUI.me);
		DriveTo(gates[2].transform);
		Assert.True(race.racePoints.isFinish);
		Assert.True(MissionResultUI.me);
		Assert.Equal(money + 2000, Money.Count);
	}

	// A race's start: the loading wait (up to 5 s of the real clock) ends with the start animation, whose last frame
	// (an animation event) lets the racers go.
	static void GoAfterLoading()
	{
		EngineLoop.Frame();
		Later(1600);
		for (int i = 0; i < 100 && !Object.FindObjectOfType<RaceAnim>(); i++)
			EngineLoop.Frame();
		Object.FindObjectOfType<RaceAnim>().Finish();
		EngineLoop.Frame();
	}

	// R8: the time trial holds the user at the start until the start animation ends, counts down 10 s, adds time at
	// each gate, and pays for the time left at the finish (capped at the race's maximum).
	[Fact]
	public void R8_TimeTrial_CountsDownAndPaysForTimeLeft()
	{
		LayMisc();
		var race = (RaceTime)StartEvent("Time_1");
		EngineLoop.Frame();
		Assert.True(InputControl.firstUser.buts.isInputBlocked);
		GoAfterLoading();
		Assert.False(InputControl.firstUser.buts.isInputBlocked);
		var ui = Object.FindObjectOfType<RaceTimeUI>();
		Assert.Equal("9", ui.time.text);
		int money = Money.Count;

		DriveTo(race.points[0].transform);
		EngineLoop.Frame();
		Assert.Equal("11", ui.time.text);	// + 40 m x 0.3 x 0.13 s
		DriveTo(race.points[1].transform);
		DriveTo(race.points[2].transform);
		Assert.Equal(money + 3000, Money.Count);
	}

	// R8: the time budget follows the car's engine (raceTimeMultiply); when it runs out the trial is lost: the fail
	// window, no money.
	[Fact]
	public void R8_TimeTrial_TimeOutFails()
	{
		LayMisc();
		LayUser();
		userCar.ph_car.engine.raceTimeMultiply = 0.1f;	// a 1 s trial
		StartEvent("Time_1");
		GoAfterLoading();
		int money = Money.Count;
		EngineLoop.Frames(40);
		Assert.Null(MissionResultUI.me);
		EngineLoop.Frames(15);
		Assert.True(MissionResultUI.me.misFail.gameObject.activeSelf);
		Assert.True(user.isAlive);
		Assert.Equal(money, Money.Count);
	}

	// R3: the circuit race puts the user and an AI racer at the start, lets them go after the start animation, ranks
	// them each frame on the race HUD, counts the user's laps and pays the winner.
	[Fact]
	public void R3_CircuitRace_AgainstAnAiCarLapsRankAndWin()
	{
		LayMisc();
		var race = (Race)StartEvent("Circuit_1");
		EngineLoop.Frame();
		Assert.Equal(2, race.racers.Count);
		var bot = race.racers.Find(r => !r.isUser());
		Assert.True(bot.currentOrParent is CarControl);
		Assert.True(bot.buts.isInputBlocked);
		GoAfterLoading();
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

	// R4: the AI racer drives its car along the track: gas on, steering toward the track ahead, its progress and the
	// ranking follow where it is.
	[Fact]
	public void R4_AiRaceDriver_DrivesAlongTheTrack()
	{
		LayMisc();
		var race = (Race)StartEvent("Circuit_1");
		var bot = race.racers.Find(r => !r.isUser());
		var ai = bot.ai.GetAiRacing();
		GoAfterLoading();
		var car = (CarControl)bot.currentOrParent;
		Vector3 start = car.body_pos;
		float wasComplite = ai.complite;
		EngineLoop.Frames(120);
		Assert.Equal(1, bot.buts.GetVal(InputBut.But.Car_Gaz));
		Assert.True(ai.calc_move_to.move_to.y > car.body_pos.z + 20 && Mathf.Abs(ai.calc_move_to.move_to.x) < 8);
		Assert.True(car.body_pos.z - start.z > 1);
		Assert.True(ai.complite > wasComplite + 1);
	}

	// R6: holding the respawn button in a checkpoint race fills the progress item for a second, then puts the car
	// back on the last gate taken.
	[Fact]
	public void R6_Respawn_HoldingTheButtonPutsTheCarBackAtTheLastGate()
	{
		LayMisc();
		var center = UI_EventProgressCenter.me;
		var race = (Race2)StartEvent("Sprint_1");
		var gate = race.racePoints.basePoints[0].transform;
		DriveTo(gate);
		EngineLoop.Frames(50);
		var car = (CarControl)user.parent_control;
		car.SetPosAndRot(new Vector3(40, 0.6f, 50), Quaternion.Euler(0, 0, 90));
		Input.SetKey(KeyCode.R, true);
		EngineLoop.Frames(25);
		Assert.True(center.gameObject.activeSelf);
		Assert.True(Vector3.Distance(car.body_pos, gate.position) > 20);
		EngineLoop.Frames(30);
		Input.SetKey(KeyCode.R, false);
		Assert.True(Vector3.Distance(car.body_pos, gate.position) < 2);
		Assert.True(Vector3.Angle(car.body.rotation * Vector3.up, Vector3.up) < 5);
	}

	// R14: the phone lists the owned cars; the slow delivery costs 800 coins (refused with less), fills its bar over
	// 30 s and brings the car beside the player; the delivery buttons stay closed for a minute after.
	[Fact]
	public void R14_CarDelivery_PaysWaitsAndBringsTheCarBesideThePlayer()
	{
		LayMisc(events: false);
		CarSell.BuyCar("Sedan");
		Money.Add(700, "test");
		GamePhone.Show();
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
		MenuEsc.me.BackToGame();
		EngineLoop.Frame();

		Money.Add(300, "test");
		GamePhone.Show();
		Click("DeliveryCar");
		EngineLoop.Frame();
		Click("Slow");
		Assert.Equal(200, Money.Count);
		EngineLoop.Frame();
		Assert.True(app.delivering.gameObject.activeSelf);
		Assert.False(app.delivery_slow.gameObject.activeSelf);
		Later(15000);
		EngineLoop.Frame();
		Assert.InRange(app.progress.sizeDelta.x, 150, 170);
		Assert.Null(System.Array.Find(Object.FindObjectsOfType<CarControl>(), c => c.inputOwner == InputControl.firstUser));
		Later(15100);
		EngineLoop.Frames(2);
		var car = System.Array.Find(Object.FindObjectsOfType<CarControl>(), c => c.inputOwner == InputControl.firstUser);
		Assert.True(Vector3.Distance(car.body_pos, user.body_pos) < 5);
		Assert.False(app.delivering.gameObject.activeSelf);
		Assert.False(app.delivery_slow.gameObject.activeSelf);

		app.Delivery(app.delivery_fast);	// no diamonds: nothing happens
		Assert.Empty(DeliveryCarUI.deliverys);
	}

	// R10, R11, P19: the shipped car mission: its cut-scene blocks the player's input while it plays; its car comes from
	// the car pool near the camera, with the target pointer on it, and its timer starts; getting in leads the graph on, and driving the car into the end point wins the event's money;
	// a second run lets the timer run out and fails.
	[Fact]
	public void R10_MissionCar_GetInDriveToThePointWinsTimeOutFails()
	{
		LayMisc();
		var mission = StartEvent("Drive_1");
		var fsm = mission.GetComponent<PlayMakerFSM>();
		var mis = mission.GetComponentInChildren<Mis_Car>();
		EngineLoop.Frame();
		Assert.Equal("Intro", fsm.Fsm.ActiveState.name);	// the cut-scene blocks the player's input while it plays
		Assert.Equal(1, DisablePlayerInput.CountCreated);
		for (int i = 0; i < 150 && fsm.Fsm.ActiveState.name == "Intro"; i++)
			EngineLoop.Frame();
		Assert.Equal(0, DisablePlayerInput.CountCreated);
		var car = mis.GetCreatedCar();
		Assert.Contains("CarLoaded", fsm.Fsm.Events);
		Assert.Equal(car.body.transform, mission.GetComponentInChildren<TargetPointer>().customTarget);
		Assert.Equal("Start", fsm.Fsm.ActiveState.name);
		user.SetParentControl(car);
		EngineLoop.Frames(2);
		Assert.Equal("Drive", fsm.Fsm.ActiveState.name);
		Assert.True(mission.GetComponentInChildren<TimerUI>().gameObject.activeSelf);
		int money = Money.Count;
		car.SetPosAndRot(mission.transform.Find("End").position + new Vector3(0, 0.6f, 0), Quaternion.identity);
		EngineLoop.Frames(3);
		Assert.Equal("Win", fsm.Fsm.ActiveState.name);
		Assert.Equal(money + 2000, Money.Count);
		MissionResultUI.me.misComplite.Complite();
		EngineLoop.Frame();
		Object.Destroy(MissionResultUI.me.gameObject);
		user.SetParentControl(null);	// on foot: the end point wants a car
		EngineLoop.Frame();

		mission = StartEvent("Drive_1");
		fsm = mission.GetComponent<PlayMakerFSM>();
		for (int i = 0; i < 200 && !mission.GetComponentInChildren<TimerUI>(); i++)
			EngineLoop.Frame();
		mission.GetComponentInChildren<TimerUI>().timeForTimer = 100;	// half a minute is long for a test: the time left is short
		EngineLoop.Frames(10);
		Assert.Equal("Fail", fsm.Fsm.ActiveState.name);
		Assert.True(MissionResultUI.me.misFail.gameObject.activeSelf);
	}

	// R12, R11: the shipped ammo mission: the timeline of its cut-scene switches on its trigger (TimelineEnableTriggerAction),
	// which puts up the end point; its car comes with the ammo boxes in its back, and driving them to the point wins;
	// a second run drives the car off without its boxes and fails.
	[Fact]
	public void R12_TransferAmmo_BoxesDrivenToThePointWinLeftBehindFail()
	{
		LayMisc();
		var mission = StartEvent("Transfer_1");
		var fsm = mission.GetComponent<PlayMakerFSM>();
		var end = mission.transform.Find("End");
		Assert.False(end.gameObject.activeSelf);
		for (int i = 0; i < 150 && fsm.Fsm.ActiveState.name == "Intro"; i++)
			EngineLoop.Frame();
		Assert.Equal("Start", fsm.Fsm.ActiveState.name);
		Assert.True(end.gameObject.activeSelf);
		user.SetParentControl(mission.GetComponentInChildren<Mis_Car>().GetCreatedCar());
		EngineLoop.Frames(2);
		int money = Money.Count;
		DriveTo(end);
		Assert.DoesNotContain("LoseBoxes", fsm.Fsm.Events);
		Assert.Equal("Win", fsm.Fsm.ActiveState.name);
		Assert.Equal(money + 2500, Money.Count);
		MissionResultUI.me.misComplite.Complite();
		EngineLoop.Frame();
		Object.Destroy(MissionResultUI.me.gameObject);
		user.SetParentControl(null);
		EngineLoop.Frame();

		mission = StartEvent("Transfer_1");
		fsm = mission.GetComponent<PlayMakerFSM>();
		for (int i = 0; i < 150 && fsm.Fsm.ActiveState.name == "Intro"; i++)
			EngineLoop.Frame();
		var car = mission.GetComponentInChildren<Mis_Car>().GetCreatedCar();
		car.SetPosAndRot(car.body_pos + new Vector3(6, 0, 0), Quaternion.identity);
		EngineLoop.Frames(2);
		Assert.Contains("LoseBoxes", fsm.Fsm.Events);
		Assert.Equal("Fail", fsm.Fsm.ActiveState.name);
	}

	// R12: the shipped early-access mission: its point shows its texts to the user who stops in it, the last one's OK
	// shows no more, and walking 20 m away ends the mission.
	[Fact]
	public void R12_EarlyAccess_PointShowsItsTextsAndWalkingAwayEndsIt()
	{
		LayMisc();
		var mission = StartEvent("Early_1");
		int shown = Mis_Message.createdCount;
		user.SetPosAndRot(mission.transform.Find("Point").position, Quaternion.identity);
		for (int i = 0; i < 50 && Mis_Message.createdCount < shown + 2; i++)
			EngineLoop.Frame();
		Assert.Equal(shown + 2, Mis_Message.createdCount);
		foreach (var message in Object.FindObjectsOfType<Mis_Message>())
			message.Yes();
		EngineLoop.Frame();
		Assert.Equal(shown, Mis_Message.createdCount);
		Assert.True(MissionBase.me);
		user.SetPosAndRot(user.body_pos + new Vector3(0, 0, -30), Quaternion.identity);
		for (int i = 0; i < 50 && MissionBase.me; i++)
			EngineLoop.Frame();
		Assert.False(MissionBase.me);
	}

	// R10, R11: the shipped hunt mission: its man is cloned at its two points; each comes from the human pool near the
	// camera, with the target pointer;
	// the counter counts each one killed, and the second wins the event.
	[Fact]
	public void R10_MissionBots_KillingBothWins()
	{
		LayMisc();
		var mission = StartEvent("Bots_1");
		Mis_Bot[] bots = null;
		for (int i = 0; i < 20 && (bots = mission.GetComponentsInChildren<Mis_Bot>()).Length == 0 || !System.Array.TrueForAll(bots, b => b.created); i++)
			EngineLoop.Frame();
		EngineLoop.Frames(2);
		Assert.Equal(new[] { "cloned Man 0", "cloned Man 1" }, System.Array.ConvertAll(bots, b => b.name));
		Assert.Equal(bots[0].created.body.transform, bots[0].GetComponent<TargetPointer>().customTarget);
		bots[0].created.SetLive(0);
		EngineLoop.Frames(3);
		Assert.Equal("#[Killed] 1/2", GameUI.me.popup.txtCenter.text);
		Assert.Null(MissionResultUI.me);
		bots[1].created.SetLive(0);
		EngineLoop.Frames(3);
		Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
	}

	// R12, A14: the shipped get-your-car-back mission points at the car (target pointer, map icon) while the user is on
	// foot and shows the end point once the user is at its wheel; driving it there wins.
	[Fact]
	public void R12_DriveBackMyCar_PointerLeadsToTheCarThenHome()
	{
		LayMisc();
		var mission = StartEvent("Back_1");
		var mis = mission.GetComponentInChildren<Mis_Car>();
		var end = mission.transform.Find("End").gameObject;
		for (int i = 0; i < 20 && !mis.GetCreatedCar(); i++)
			EngineLoop.Frame();
		EngineLoop.Frame();
		Assert.True(mis.GetComponent<TargetPointer>().enabled);
		Assert.False(end.activeSelf);
		user.SetParentControl(mis.GetCreatedCar());
		EngineLoop.Frames(2);
		Assert.False(mis.GetComponent<TargetPointer>().enabled);
		Assert.True(end.activeSelf);
		mis.GetCreatedCar().SetPosAndRot(end.transform.position + new Vector3(0, 0.6f, 0), Quaternion.identity);
		EngineLoop.Frames(3);
		Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
	}

	// R10: the shipped police mission: its officer comes from the human pool near the camera, with the target pointer,
	// and reaching him wins; a second run lets the timer run out and fails; torn down then, it logs no exception.
	[Fact]
	public void R10_MissionPolice_ReachingTheOfficerWinsTimeOutFails()
	{
		LayMisc();
		var mission = StartEvent("Police_1");
		var fsm = mission.GetComponent<PlayMakerFSM>();
		var officer = mission.GetComponentInChildren<Mis_Bot_Police>();
		for (int i = 0; i < 20 && !officer.created; i++)
			EngineLoop.Frame();
		EngineLoop.Frame();
		Assert.Equal("Meet", fsm.Fsm.ActiveState.name);
		Assert.Equal(officer.created.body.transform, officer.GetComponent<TargetPointer>().customTarget);
		user.SetPosAndRot(officer.transform.position, Quaternion.identity);
		EngineLoop.Frames(3);
		Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
		MissionResultUI.me.misComplite.Complite();
		EngineLoop.Frame();
		Object.Destroy(MissionResultUI.me.gameObject);
		user.SetPosAndRot(user.body_pos + new Vector3(0, 0, 30), Quaternion.identity);
		EngineLoop.Frame();

		mission = StartEvent("Police_1");
		mission.GetComponentInChildren<TimerUI>().timeForTimer = 100;	// a minute is long for a test: the time left is short
		EngineLoop.Frames(10);
		Assert.Equal("Fail", mission.GetComponent<PlayMakerFSM>().Fsm.ActiveState.name);
		EngineLoop.Reset();	// all torn down with the mission on, as the player quits
		Assert.Empty(errors);
	}

	// R12: the shipped bomb mission, at night: the car taken into the garage gets its bomb behind a fade, then wants to be
	// put back where it stood, turned round; that done, the user is put out and running to the end point wins by day.
	// A second run: a bombed car hit hard blows up, and the mission fails.
	[Fact]
	public void R12_BombOnCar_GarageBackAndAwayWinsAHitFails()
	{
		LayMisc();
		var mission = (Mis_BombOnCar)StartEvent("Bomb_1");
		for (int i = 0; i < 20 && !mission.car.GetCreatedCar(); i++)
			EngineLoop.Frame();
		var car = mission.car.GetCreatedCar();
		user.SetParentControl(car);
		EngineLoop.Frames(2);
		Assert.True(mission.garage.activeSelf);
		Assert.True(mission.timer_ui.gameObject.activeSelf);
		car.SetPosAndRot(mission.garage.transform.position + new Vector3(0, 0.6f, 0), Quaternion.identity);
		for (int i = 0; i < 300 && mission.fade_state != 10; i++)
			EngineLoop.Frame();
		Assert.True(mission.bomb_setuped);
		Assert.Equal(1, Mis_Message.createdCount);
		EngineLoop.Frame();
		Assert.True(mission.moveBackPoint.gameObject.activeSelf);
		car.SetPosAndRot(mission.moveBackPoint.position, mission.moveBackPoint.rotation);
		EngineLoop.Frames(3);
		Assert.True(mission.car_returned_back);
		for (int i = 0; i < 200 && user.parent_control; i++)
			EngineLoop.Frame();
		EngineLoop.Frame();
		Assert.True(mission.pointEnd.gameObject.activeSelf);
		user.SetPosAndRot(mission.pointEnd.position, Quaternion.identity);
		EngineLoop.Frames(3);
		Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
		MissionResultUI.me.misComplite.Complite();
		EngineLoop.Frame();
		Object.Destroy(MissionResultUI.me.gameObject);
		user.SetPosAndRot(user.body_pos + new Vector3(0, 0, 30), Quaternion.identity);
		EngineLoop.Frame();

		mission = (Mis_BombOnCar)StartEvent("Bomb_1");
		for (int i = 0; i < 20 && !mission.car.GetCreatedCar(); i++)
			EngineLoop.Frame();
		mission.bomb_setuped = true;
		EngineLoop.Frame();
		mission.car.GetCreatedCar().SetLive(mission.car.GetCreatedCar().live - 20);
		for (int i = 0; i < 100 && !MissionResultUI.me; i++)
			EngineLoop.Frame();
		Assert.True(MissionResultUI.me.misFail.gameObject.activeSelf);
	}

	// R12: the shipped defence mission spawns its men wave by wave at its spawn points, tells the player between waves,
	// and is won once every man of the last wave is killed.
	[Fact]
	public void R12_DefenseWithWaves_SpawnsWavesAndWinsWhenAllAreKilled()
	{
		LayMisc();
		var mission = StartEvent("Defense_1");
		List<Mis_Bot> Men() => new List<Mis_Bot>(System.Array.FindAll(mission.GetComponentsInChildren<Mis_Bot>(), b => b.name.StartsWith("Target ") && b.created && b.created.isAlive));
		for (int i = 0; i < 30 && Men().Count < 1; i++)
			EngineLoop.Frame();
		EngineLoop.Frames(2);
		Assert.Single(Men());
		Men()[0].created.SetLive(0);
		EngineLoop.Frames(2);
		Assert.Equal("#[Wave]\n\r1\\2", GameUI.me.popup.txtCenter.text);
		for (int i = 0; i < 100 && Men().Count < 2; i++)
			EngineLoop.Frame();
		EngineLoop.Frames(2);
		Assert.Equal(2, Men().Count);
		Assert.Null(MissionResultUI.me);
		foreach (var man in Men())
			man.created.SetLive(0);
		EngineLoop.Frames(3);
		Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
	}

	// R12: the shipped hold-speed mission: getting into its car shows the speed meter; reaching the end point wins; a
	// second run standing still past the delay (too slow) kills the car and fails.
	[Fact]
	public void R12_HoldSpeed_ReachingThePointWinsTooSlowKillsTheCar()
	{
		LayMisc();
		var mission = StartEvent("Speed_1");
		var fsm = mission.GetComponent<PlayMakerFSM>();
		var mis = mission.GetComponentInChildren<Mis_Car>();
		for (int i = 0; i < 20 && !mis.GetCreatedCar(); i++)
			EngineLoop.Frame();
		var car = mis.GetCreatedCar();
		user.SetParentControl(car);
		EngineLoop.Frames(2);
		Assert.Equal("Hold", fsm.Fsm.ActiveState.name);
		Assert.True(mission.GetComponentInChildren<SpeedMeterUI>().gameObject.activeSelf);
		car.SetPosAndRot(mission.transform.Find("End").position + new Vector3(0, 0.6f, 0), Quaternion.identity);
		EngineLoop.Frames(3);
		Assert.Equal("Win", fsm.Fsm.ActiveState.name);
		Assert.True(MissionResultUI.me.misComplite.gameObject.activeSelf);
		Assert.Empty(errors);	// the end point's event, unset in its prefab, is there as the serializer leaves it
		MissionResultUI.me.misComplite.Complite();
		EngineLoop.Frame();
		Object.Destroy(MissionResultUI.me.gameObject);
		user.SetParentControl(null);
		EngineLoop.Frame();
		user.SetPosAndRot(mis.transform.position + new Vector3(-4, 0, 0), Quaternion.identity);	// back at the start, by the car's point

		mission = StartEvent("Speed_1");
		fsm = mission.GetComponent<PlayMakerFSM>();
		mis = mission.GetComponentInChildren<Mis_Car>();
		for (int i = 0; i < 20 && !mis.GetCreatedCar(); i++)
			EngineLoop.Frame();
		car = mis.GetCreatedCar();
		user.SetParentControl(car);
		for (int i = 0; i < 300 && car.isAlive; i++)
			EngineLoop.Frame();
		Assert.True(car.isDead);
		EngineLoop.Frames(2);
		Assert.Equal("Fail", fsm.Fsm.ActiveState.name);
		Assert.True(MissionResultUI.me.misFail.gameObject.activeSelf);
	}

	// R5: in a combat race the fire zone opens when the user drives through it: its wall goes, the user's car weapons
	// are made and filled, and aiming is on; the car-weapon key opens the weapon wheel on the car's group; the minimap's
	// side panel lists the weapons; a car killed in this race flies up, comes back to 70 health after 2.5 s and respawns
	// on the track a second later; torn down with the touch HUD and photo mode on, nothing throws.
	[Fact]
	public void R5_CombatRace_FireZoneArmsTheCarsAndAKilledCarRespawns()
	{
		LayMisc();
		var race = (Race)StartEvent("Fire_1");
		Assert.True(race.isHaveFireZone());
		var bot = race.racers.Find(r => !r.isUser());
		GoAfterLoading();
		var zone = Object.FindObjectOfType<RaceFireZone>();
		Assert.False(RaceFireZone.isOpened);
		DriveTo(zone.transform);
		Assert.True(RaceFireZone.isOpened);
		Assert.False(zone.disableMesh.activeSelf);
		var car = (CarControl)user.parent_control;
		Assert.True(user.input.ai.GetAiRacing().fire_to.enabled);
		Assert.Contains(car.weapones, w => w.type == Weapone.Type.CarRocket && w.totalBulletsCount > 0);
		Input.SetKey(KeyCode.Mouse1, true);	// the car-weapon key opens the weapon wheel on the car's group
		EngineLoop.Frames(2);
		Assert.True(GameUI.me.weaponeSelect.gameObject.activeSelf);
		Assert.Equal(WeaponeSelect.SubType.Car, GameUI.me.weaponeSelect.subType);
		Input.SetKey(KeyCode.Mouse1, false);
		EngineLoop.Frame();
		EngineLoop.Frames(31);	// the minimap's side panel lists the car's weapons with their charges
		Assert.Contains(GameUI.me.miniMap.GetComponentsInChildren<Text>(true), t => t.text.StartsWith(car.GetWeapone(Weapone.Type.CarRocket).totalBulletsCount + " "));

		var botCar = (CarControl)bot.currentOrParent;
		botCar.SetLive(0);
		Assert.True(botCar.GetComponent<Race_CarKill>());
		EngineLoop.Frames(130);
		Assert.Equal(70, botCar.live);
		Assert.False(botCar.GetComponent<Race_CarRespaum>());
		EngineLoop.Frames(55);
		Assert.False(botCar.GetComponent<Race_CarKill>());
		Assert.True(botCar.GetComponent<Race_CarRespaum>());
		Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(960, 540), phase = TouchPhase.Began });	// the touch HUD
		EngineLoop.Frame();
		Hold(KeyCode.Escape, 1);
		Click("PhotoMode");
		EngineLoop.Frames(2);
		Assert.True(FlyCamera.me && Touchs.me);
		EngineLoop.Reset();	// all torn down with the race, the touch HUD and photo mode on, as the player quits
		Assert.Empty(errors);
	}

	// R5, W4: the bot fires back: armed by the fire zone, a racer bot drops its mines; with the last one gone it selects
	// its next weapon with charges that can be selected (its rocket, not its nitro), aims at the user's car ahead and
	// fires its rocket at it; when the failed race goes, the bot's race parts go with it.
	[Fact]
	public void R5_CombatRace_BotOutOfMinesSelectsItsRocketAndFiresAtTheUser()
	{
		LayMisc();
		var race = (Race)StartEvent("Fire_1");
		var bot = race.racers.Find(r => !r.isUser());
		GoAfterLoading();
		var zone = Object.FindObjectOfType<RaceFireZone>();
		DriveTo(zone.transform);
		var car = (CarControl)user.parent_control;
		var botCar = (CarControl)bot.currentOrParent;
		botCar.SetPosAndRot(zone.transform.position + new Vector3(0, 0.6f, 0), zone.transform.rotation);
		EngineLoop.Frames(3);
		var mine = botCar.GetWeapone(Weapone.Type.CarMine);
		var rocket = botCar.GetWeapone(Weapone.Type.CarRocket);
		Assert.Null(botCar.selectWeapone);
		mine.totalBulletsCount = 1;
		mine.Fire();
		Assert.Same(rocket, botCar.selectWeapone);
		int rockets = rocket.totalBulletsCount;
		for (int i = 0; i < 200 && rocket.totalBulletsCount == rockets; i++)
		{
			car.SetPosAndRot(botCar.body_pos + botCar.body.transform.forward * 6, botCar.body.transform.rotation);	// the user just ahead
			EngineLoop.Frame();
		}
		Assert.Same(car, bot.ai.GetAiRacing().fire_to.to_fire);
		Assert.Equal(rockets - 1, rocket.totalBulletsCount);

		user.SetLive(0);	// the user dies: the race fails, and the end of its result's clip removes it
		EngineLoop.Frames(2);
		MissionResultUI.me.misFail.Complite();
		EngineLoop.Frames(30);
		Assert.False(bot.GetComponent<AI_Race_CalcSpeed>());	// the bot's race parts went with the race
		Assert.Empty(errors);
	}

	// W5: the combat race's pickups show once the fire zone opens; driving through the rocket pickup gives a car that
	// has fired a rocket (the fire key) one back, the key 30 health; a pickup hides once taken.
	[Fact]
	public void W5_RacePickups_ShowAfterTheFireZoneAndArmTheCar()
	{
		LayMisc();
		var race = (Race)StartEvent("Fire_1");
		GoAfterLoading();
		var rocket = System.Array.Find(race.bonuses, b => b.type == Bonus.BonusType.BonusRoket);
		var key = System.Array.Find(race.bonuses, b => b.type == Bonus.BonusType.BonusKey);
		Assert.False(rocket.gameObject.activeSelf);
		DriveTo(Object.FindObjectOfType<RaceFireZone>().transform);
		var car = (CarControl)user.parent_control;
		var rockets = car.GetWeapone(Weapone.Type.CarRocket);
		for (int i = 0; i < 50 && rockets.totalBulletsCount == 2; i++)
			Hold(KeyCode.Mouse0, 1);	// the fire key fires a rocket (no sooner than 0.8 s of game time after the last)
		Assert.Equal(1, rockets.totalBulletsCount);
		for (int i = 0; i < 100 && !rocket.GetComponent<Collider>().enabled; i++)
			EngineLoop.Frame();
		DriveTo(rocket.transform);
		Assert.Equal(2, rockets.totalBulletsCount);
		Assert.False(rocket.GetComponent<Collider>().enabled);
		car.SetLive(50);
		DriveTo(key.transform);
		Assert.Equal(80, car.live);
	}

	// R2: a player who dies in a mission fails it: the fail window, no money, the event stays open; a second result is
	// not shown over the first; restart asks for the same event again.
	[Fact]
	public void R2_Mission_DeathFailsItAndRestartAsksForItAgain()
	{
		LayMisc();
		var mission = StartEvent("Sprint_1");
		int money = Money.Count;
		user.SetLive(0);
		EngineLoop.Frames(2);
		var result = MissionResultUI.me;
		Assert.True(result.misFail.gameObject.activeSelf);
		Assert.False(result.misComplite.gameObject.activeSelf);
		mission.PlayCompliteAnimation(2000);
		Assert.Equal(money, Money.Count);
		Assert.False(Event("Sprint_1").isComplite);
		Assert.Single(Object.FindObjectsOfType<MissionResultUI>());
		result.misFail.Complite();
		EngineLoop.Frame();
		Assert.False(MissionBase.me);
		result.Pressed_Restart();
		Assert.Equal("Sprint_1", EventsData.me.tryStartEvent.LevelName);
	}

	// R3: a user off the track sees the "back to race" countdown; past 10 s off the track the race is lost.
	[Fact]
	public void R3_CircuitRace_OffTrackTooLongLoses()
	{
		LayMisc();
		StartEvent("Circuit_1");
		GoAfterLoading();
		var ui = GameUI.me.race;
		Assert.False(ui.Back2RaceRoot.gameObject.activeSelf);
		ui.outOfRaceTime = 3;
		Assert.True(ui.Back2RaceRoot.gameObject.activeSelf);
		Assert.Equal("7", ui.Back2RaceTxt.text);
		Assert.Null(MissionResultUI.me);
		ui.outOfRaceTime = 11;
		Assert.True(MissionResultUI.me.misFail.gameObject.activeSelf);
	}

	// R6: in a circuit race a respawned car goes back onto the track ahead and is a ghost (its own layer) until it has
	// been clear of other cars for 2 s.
	[Fact]
	public void R6_Respawn_CircuitCarIsAGhostOnTheTrackFor2s()
	{
		LayMisc();
		var race = (Race)StartEvent("Circuit_1");
		GoAfterLoading();
		var car = (CarControl)user.parent_control;
		var p = race.trassa_select.GetComponentsInChildren<WayPoint>()[1].transform;
		car.SetPosAndRot(p.position + new Vector3(0, 0.6f, 0), Quaternion.identity);
		EngineLoop.Frames(3);
		car.SetPosAndRot(p.position + new Vector3(30, 0.6f, 0), Quaternion.Euler(0, 0, 90));
		car.Resp();
		Assert.Equal(hPhysics.carRespaumLayer, car.body.gameObject.layer);
		Assert.True(Mathf.Abs(car.body_pos.x) < 8);
		EngineLoop.Frames(90);
		Assert.Equal(hPhysics.carRespaumLayer, car.body.gameObject.layer);
		EngineLoop.Frames(20);
		Assert.Equal(hPhysics.carLayer, car.body.gameObject.layer);
		Assert.False(car.GetComponent<Race_CarRespaum>());
	}

	// R11: a text state shows its texts one by one as modal messages, pausing the game while they show, and finishes
	// after the last OK; with an auto-close time they go as popups instead.
	[Fact]
	public void R11_MissionText_ShowsEachTextThenFinishes()
	{
		LayMisc(events: false);
		var fsm = new GameObject("mission").AddComponent<PlayMakerFSM>();
		var text = new Mis_Text { showText = new FsmString[] { "#[Hello]", "#[Go]" }, PauseGame = true, autoCloseTime = 0 };
		fsm.Fsm.Enter(text);
		Assert.True(Nuligine.me.isPaused);
		var msg = Object.FindObjectOfType<Mis_Message>();
		Assert.Equal("#[Hello]", msg.msg.text);
		msg.Yes();
		EngineLoop.Frame();
		msg = Object.FindObjectOfType<Mis_Message>();
		Assert.Equal("#[Go]", msg.msg.text);
		Assert.Empty(fsm.Fsm.Events);
		msg.Yes();
		Assert.Equal(new[] { "FINISHED" }, fsm.Fsm.Events);
		fsm.Fsm.Exit();
		Assert.False(Nuligine.me.isPaused);

		fsm.Fsm.Enter(new Mis_Text { showText = new FsmString[] { "#[Quick]" }, autoCloseTime = 0.2f });
		Assert.Equal("#[Quick]", GameUI.me.popup.txtCenter.text);
		EngineLoop.Frames(12);
		Assert.Equal(2, fsm.Fsm.Events.Count);
	}
}
