using System.Collections.Generic;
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
		new GameObject("Funnels").AddComponent<Funnels>();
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

	// R9: the obstacles follow the game clock, so every client shows the same pose.
	[Fact]
	public void R9_DynamicObstacles_FollowTheGameClock()
	{
		var rot = new GameObject("rot").AddComponent<Race_Dynamic_Rotate>();
		rot.speed = new Vector3(0, 1, 0);
		var move = new GameObject("move").AddComponent<Race_Dynamic_Move>();
		move.offset = new Vector3(0, 0, 10);
		move.speed = 2;
		var swing = new GameObject("swing").AddComponent<Race_Dynamic_RotateLoopBack>();
		swing.ange = 30;
		swing.speed = 1;
		EngineLoop.Frames(30);
		float t = Time.time;
		Assert.True(t > 0.2f);
		Assert.Equal(t * Mathf.Rad2Deg, rot.transform.localRotation.eulerAngles.y, 1);
		Assert.Equal(Mathf.Sin(2 * t) * 10, move.transform.localPosition.z, 2);
		Assert.Equal(Mathf.Sin(t) * 30, swing.transform.localRotation.eulerAngles.z, 1);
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

	// R16: the teleport moves the control to its own pose once the screen is faded, then ends and drops its load camera.
	[Fact]
	public void R16_Teleport_MovesTheControlWhenFadedAndFinishes()
	{
		var control = NewControl("player", Vector3.zero);
		var tp = PlayerTeleport.CreatGo("tp");
		tp.transform.SetPositionAndRotation(new Vector3(50, 1, -20), Quaternion.Euler(0, 90, 0));
		FadeUI.fadeState = FadeUI.FadeState.MoveToFade;
		tp.Init(true, false, control);
		EngineLoop.Frames(2);
		Assert.False(tp.WasFinish);
		Assert.True(control.body.position.magnitude < 1);
		FadeUI.fadeState = FadeUI.FadeState.Faded;
		EngineLoop.Frames(2);
		Assert.True(tp.WasFinish);
		Assert.True((control.body.position - new Vector3(50, 1, -20)).magnitude < 0.5f);
		Assert.Equal(90, control.transform.rotation.eulerAngles.y, 1);
		Assert.False(Object.FindObjectOfType<CamCurrent>());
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
}
