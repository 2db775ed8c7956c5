using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

public class UiTests : World
{
	// Scene "Misc": the main object and the Settings object with its localization table and mixer links.
	static Settings LaySettings()
	{
		var root = Kit.Obj("Nuligine");
		Kit.Add<Nuligine>(root);
		Kit.Add<DownloadAssetBundle>(root);
		var mixer = new AudioMixer();
		var links = Kit.Add<AudioMixerLinks>(Kit.Child(root, "Links"), l =>
		{
			l.master = new AudioMixerGroup { name = "Master", audioMixer = mixer };
			l.effects = new AudioMixerGroup { name = "Effects", audioMixer = mixer };
			l.music = new AudioMixerGroup { name = "Music", audioMixer = mixer };
			l.carEngine = new AudioMixerGroup { name = "CarEngine", audioMixer = mixer };
			l.menuMusic = new AudioMixerGroup { name = "MenuMusic", audioMixer = mixer };
		});
		var s = Kit.Add<Settings>(Kit.Child(root, "Settings"), x =>
		{
			x.LocalizationXml = Resources.Load<TextAsset>("Localization");
			x.links = links;
		});
		root.SetActive(true);
		return s;
	}

	static float MasterDb()
	{
		Settings.me.links.master.audioMixer.GetFloat("Master", out float db);
		return db;
	}

	// U3: on the menu's settings page, turning the sound off mutes the mixer, a second press on the difficulty
	// steps it; both are saved (XML in PlayerPrefs "Settings") and are there again at the next start.
	[Fact]
	public void U3_Settings_ChangedValueAppliesIsSavedAsXmlAndLoadsBack()
	{
		Play();
		Hold(KeyCode.Escape, 1);
		Click("Settings");
		EngineLoop.Frame();
		Assert.Equal(0f, MasterDb());
		Click("Sound_Enabled");
		var level = SettingsValues.User.curHardLevel.GetValue();
		Click("HardLevel");
		Click("HardLevel");
		Assert.Equal(-80f, MasterDb());
		Assert.NotEqual(level, SettingsValues.User.curHardLevel.GetValue());
		level = SettingsValues.User.curHardLevel.GetValue();
		Assert.Contains("Sound_Enabled=\"false\"", PlayerPrefs.GetString("Settings"));

		EngineLoop.Reset();
		Boot();
		Assert.Equal("false", SettingsValues.me.sound.enabled.GetValue());
		Assert.Equal(level, SettingsValues.User.curHardLevel.GetValue());
		Assert.Equal(-80f, MasterDb());
	}

	// A start after a crash (the "maybe bad settings" mark left set) falls back to the fastest quality; a clean close clears the mark.
	[Fact]
	public void U3_Settings_CrashGuardFallsBackToFastest()
	{
		PlayerPrefs.SetInt("maybe_bad_settings", 1);
		LaySettings();
		Assert.Equal("Fastest", SettingsValues.me.render.quality.GetValue());
		Assert.False(QualitySettings.softParticles);
		Assert.Contains("Quality=\"Fastest\"", PlayerPrefs.GetString("Settings"));

		EngineLoop.Reset();
		Assert.False(PlayerPrefs.HasKey("maybe_bad_settings"));
	}

	// A menu text that Localize translates (as the menus' Text objects carry it).
	static Text LayText(string text)
	{
		var go = Kit.Obj("Label");
		go.AddComponent<RectTransform>();
		var t = Kit.Add<Text>(go, x => x.text = text);
		Kit.Add<Localize>(go);
		go.SetActive(true);
		return t;
	}

	[Fact]
	public void U12_Localization_TranslatesTextsAndFollowsTheLanguageSetting()
	{
		LaySettings();
		var label = LayText("#[Shop]: 5 #[Coins]");

		Assert.Equal("Shop: 5 Coins", label.text);
		SettingsValues.me.user.language.SetValue("ru");
		Assert.Equal("Магазин: 5 Монеты", label.text);
		Assert.Equal("Починить машину", LocalizationManager.me.KeyToString("FixCar"));
	}

	// U12: the menu's own texts have their keys: in Russian the question before leaving and a page's title are translated.
	[Fact]
	public void U12_Localization_TheMenusTextsAreTranslated()
	{
		Boot();
		SettingsValues.me.user.language.SetValue("ru");
		Click("Exit");
		EngineLoop.Frame();
		Assert.Equal("Выйти из игры", Object.FindObjectOfType<AskBoxUI>().msg.ui.text);
		Click("No");
		Click("Settings");
		EngineLoop.Frame();
		Assert.Equal("Настройки", MenuTopPanel.me.cur_gruop_txt.ui.text);
	}

	// Keys the table lacks show as the bare key; a whole text is a key; a language the table lacks falls back to the first.
	[Fact]
	public void U12_Localization_UnknownKeysAndLanguages()
	{
		LaySettings();
		Assert.Equal("Fix Car / nokey", LayText("#[FixCar] / #[nokey]").text);
		Assert.Equal("Fix Car", LayText("FixCar").text);
		Assert.Equal("Unknown", LayText("Unknown").text);

		SettingsValues.me.user.language.SetValue("de");
		Assert.Equal("en", SettingsValues.me.user.language.GetValue());
	}

	// The menu's click sound, as the mission data of the main scene holds it.
	static AudioSource LayClickSound()
	{
		var go = Kit.Obj("Mis_Data");
		var sound = Kit.Child(go, "ButtonClick");
		sound.AddComponent<AudioSource>().clip = AudioClip.Create("click", 44100, 1, 44100, false);
		Kit.Add<Mis_Data>(go, d => d.mis_sound.ButtonClickSound = sound);
		go.SetActive(true);
		return sound.GetComponent<AudioSource>();
	}

	static MenuButtonEvent LayButton(GameObject menu, string name, System.Action onClick)
	{
		var go = Kit.Child(menu, name);
		go.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 60);
		go.AddComponent<Image>();
		var b = Kit.Add<MenuButtonEvent>(go, x => x.OnClickEvent = new UnityEngine.Events.UnityEvent());
		b.OnClickEvent.AddListener(() => onClick());
		return b;
	}

	// Where a UI object is on the screen.
	static Vector2 Center(Component c)
	{
		var corners = new Vector3[4];
		c.GetComponent<RectTransform>().GetWorldCorners(corners);
		return (corners[0] + corners[2]) / 2;
	}

	static void Click(Vector2 at)
	{
		Input.SetMouse(at);
		Input.SetKey(KeyCode.Mouse0, true);
		EngineLoop.Frame();
		Input.SetKey(KeyCode.Mouse0, false);
		EngineLoop.Frame();
	}

	[Fact]
	public void U2_Menu_MouseClicksAButtonAndKeysMoveTheFocus()
	{
		LaySettings();
		LayClickSound();
		var menu = Kit.Obj("Menu");
		menu.AddComponent<RectTransform>();
		menu.AddComponent<Canvas>();
		Kit.Add<MenuFocusManager>(menu);
		Kit.Add<MenuGroup>(menu);
		int cars = 0, guns = 0;
		var carsButton = LayButton(menu, "Cars", () => cars++);
		var gunsButton = LayButton(menu, "Guns", () => guns++);
		menu.SetActive(true);
		EngineLoop.Frames(2);
		Assert.True(Center(gunsButton).y < Center(carsButton).y);

		Click(Center(carsButton));
		Assert.Equal(1, cars);
		Assert.Contains(CachParticles.me.GetComponentsInChildren<AudioSource>(), a => a.isPlaying);

		Hold(KeyCode.DownArrow, 1);
		Hold(KeyCode.Return, 1);
		Assert.Equal((1, 1), (cars, guns));
		Assert.Same(gunsButton, menu.GetComponent<MenuFocusManager>().curActive);
	}

	static void Touch(Vector2 at, TouchPhase phase, int tapCount = 1)
	{
		Input.SetTouches(new Touch { fingerId = 1, position = at, phase = phase, tapCount = tapCount });
		EngineLoop.Frame();
	}

	[Fact]
	public void U6_Touchs_FirstTouchShowsTheHudItsButtonAndDpadMoveThePlayer()
	{
		var player = Play();
		Touch(new Vector2(10, 10), TouchPhase.Began);
		Touch(new Vector2(10, 10), TouchPhase.Ended);
		var touchs = GameUI.me.touchs;
		var walk = touchs.buts.First(b => b.but == InputBut.But.Human_Walk);
		Assert.Equal(new Vector2(0.89f, 0.62f), walk.pos);	// the default layout for a big screen

		Touch(Center(walk), TouchPhase.Began);
		EngineLoop.Frame();
		Assert.True(player.input.buts.isPressed(InputBut.But.Human_Walk));
		Touch(Center(walk), TouchPhase.Ended);
		EngineLoop.Frame();
		Assert.False(player.input.buts.isPressed(InputBut.But.Human_Walk));

		var at = Center(touchs.dPad);	// the D-pad pushed up walks the player
		var from = player.body_pos;
		Touch(at, TouchPhase.Began);
		Touch(at + new Vector2(0, 40), TouchPhase.Moved);
		for (int i = 0; i < 100 && (player.body_pos - from).magnitude < 1; i++)
			EngineLoop.Frame();
		Assert.True(player.input.buts.dPadValue.y > 0.5f);
		Assert.True((player.body_pos - from).magnitude > 1);
		Touch(at, TouchPhase.Ended);
		Assert.Equal(Vector2.zero, player.input.buts.dPadValue);
	}

	// A triple tap at the top centre opens the layout editor; a button dragged there and "Done" is saved and
	// the next HUD lays it there; "Cancel" puts back a move; "Default" goes back to the shipped layout.
	[Fact]
	public void U6_TouchsEdit_LayoutIsSavedAndLoadsBack()
	{
		Play();
		GameUI.me.UpTouchsIfNeed(true);
		var touchs = GameUI.me.touchs;
		var top = new Vector2(Screen.width / 2, Screen.height * 0.9f);
		Touch(top, TouchPhase.Began, 3);
		Touch(top, TouchPhase.Ended, 3);
		Assert.True(TouchsEdit.isOpen);
		Assert.Equal(0f, Time.timeScale);

		var walk = touchs.buts.First(b => b.but == InputBut.But.Human_Walk);
		Drag(Center(walk), new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
		Click("Show");
		Click("Done");
		Assert.False(TouchsEdit.isOpen);
		Assert.Equal(0.5f, walk.pos.x, 2);
		Assert.Contains("Human_Walk x=\"0.5", PlayerPrefs.GetString("Touchs"));

		Object.Destroy(touchs.gameObject);
		EngineLoop.Frame();
		GameUI.me.UpTouchsIfNeed(true);
		walk = GameUI.me.touchs.buts.First(b => b.but == InputBut.But.Human_Walk);
		Assert.Equal(0.5f, walk.pos.x, 2);
		GameUI.me.touchs.StartEdit();
		Drag(Center(walk), new Vector2(Screen.width * 0.3f, Screen.height * 0.5f));
		Assert.Equal(0.3f, walk.pos.x, 2);
		Click("Show");
		Click("Cancel");
		Assert.Equal(0.5f, walk.pos.x, 2);
		GameUI.me.touchs.StartEdit();
		Click("Show");
		Click("Default");
		Assert.False(TouchsEdit.isOpen);
		Assert.Equal(0.89f, walk.pos.x, 2);
		Assert.False(PlayerPrefs.HasKey("Touchs"));
	}

	static void Drag(Vector2 from, Vector2 to)
	{
		Input.SetMouse(from);
		Input.SetKey(KeyCode.Mouse0, true);
		EngineLoop.Frame();
		Input.SetMouse(to);
		EngineLoop.Frame();
		Input.SetKey(KeyCode.Mouse0, false);
		EngineLoop.Frame();
	}

	[Fact]
	public void U5_Input_TheLocalPlayerIsSpawnedAndKeysReachItsButtons()
	{
		var player = Play();
		var input = InputControl.GetFirstUser();
		Assert.Equal(InputControl.Type.User, input.type);
		Assert.Same(player, input.current);
		Assert.Equal("Male", player.name);
		var slot = Cam.me.cur_slot.type;

		Hold(KeyCode.C, 1);	// Camera: the player's next camera slot
		Assert.NotEqual(slot, Cam.me.cur_slot.type);
		Input.SetKey(KeyCode.W, true);
		EngineLoop.Frame();
		Input.SetKey(KeyCode.W, false);
		Assert.Equal(1f, input.buts.GetVertical());
	}

	// Keys do not reach the player while a menu is open or the input is blocked.
	// U5: the game started in VR (its command line's -vrmode:Cardboard): Play and Single bring its VR user, the human
	// Girl02, at home; W walks her.
	[Fact]
	public void U5_Input_VrPlayStartsWithItsUser()
	{
		using (var game = new HostProcess("-vrmode:Cardboard --frames 30"))
		{
			string log = game.Stop("click Play", "click Single", "wait 600", "key W", "wait 50", "key W up", "scene", "quit");
			Assert.Matches(@"host: player Girl02 at \(-90\.0, 0\.0, -10[0-9]\.[0-9]\)", log);
			Assert.DoesNotContain("Exception", log);
		}
	}

	[Fact]
	public void U5_Input_BlockedUnderTheMenuAndByDisablePlayerInput()
	{
		Play();
		var input = InputControl.GetFirstUser();
		var slot = Cam.me.cur_slot.type;
		MenuEsc.OpenIt();
		EngineLoop.Frame();
		Hold(KeyCode.C, 1);
		Assert.Equal(slot, Cam.me.cur_slot.type);
		MenuEsc.me.gameObject.SetActive(false);

		var block = new GameObject("Block").AddComponent<DisablePlayerInput>();
		EngineLoop.Frame();
		Input.SetKey(KeyCode.W, true);
		EngineLoop.Frame();
		Input.SetKey(KeyCode.W, false);
		Assert.Equal(0f, input.buts.GetVertical());
	}

	[Fact]
	public void U4_Rebind_PressedKeyIsSavedAndDrivesTheButtonAfterARestart()
	{
		Play();
		Hold(KeyCode.Escape, 1);
		Click("Settings");
		Click("Keys");
		EngineLoop.Frame();
		Click("Camera");
		Click("Camera");	// "Press Button"
		EngineLoop.Frames(7);
		Hold(KeyCode.V, 1);
		var camera = Object.FindObjectsOfType<MenuSettingBut>().First(b => b.name == "Camera");
		Assert.Equal("V", camera.GetValue());
		Assert.Contains("Camera=\"V\"", PlayerPrefs.GetString("Settings"));
		Click("Back");
		Click("Play");
		EngineLoop.Frame();
		var slot = Cam.me.cur_slot.type;
		Hold(KeyCode.V, 1);
		Assert.NotEqual(slot, Cam.me.cur_slot.type);

		EngineLoop.Reset();
		Play();
		slot = Cam.me.cur_slot.type;
		Hold(KeyCode.C, 1);
		Assert.Equal(slot, Cam.me.cur_slot.type);
		Hold(KeyCode.V, 1);
		Assert.NotEqual(slot, Cam.me.cur_slot.type);
	}

	// U4: a pad attached is found by name (the game looks every three seconds); its left stick walks the player, and
	// its Y button (Joystick1Button3, as the host's key line names it) gets him into the car beside him.
	[Fact]
	public void U4_Pad_AttachedPadsStickWalksThePlayerItsYGetsHimIn()
	{
		var player = Play();
		Input.SetJoysticks("Pad");
		for (int i = 0; i < 500 && JoyStick.instances.Count == 0; i++)
			EngineLoop.Frame();
		Assert.Equal("Pad", JoyStick.instances.Single().name);
		var from = player.body_pos;
		Input.SetAxis("J1_Axis_2", -1);
		EngineLoop.Frames(50);
		Input.SetAxis("J1_Axis_2", 0);
		Assert.True((player.body_pos - from).magnitude > 2);
		var car = CarWorld.Car();
		car.SetPosAndRot(player.body_pos + new Vector3(3, 0, 0), player.body_rot);
		EngineLoop.Frames(5);
		Hold((KeyCode)System.Enum.Parse(typeof(KeyCode), "Joystick1Button3"), 1);
		for (int i = 0; i < 300 && player.parent_control != car; i++)
			EngineLoop.Frame();
		Assert.Same(car, player.parent_control);
	}

	[Fact]
	public void U7_Cam_FollowsThePlayerTurnsWithTheMouseAndGoesFirstPerson()
	{
		var player = Play();
		if (!Cam.me.GetComponent<CamApply>())
			Cam.me.gameObject.AddComponent<CamApply>();	// the camera rig's script that puts the view on the real camera
		var cam = Cam.me.unityCam.transform;
		Hold(KeyCode.W, 50);
		Vector3 behind = cam.position - player.body_pos;
		Assert.InRange(Vector3.Dot(behind, player.body_rot * Vector3.forward), -6f, -2f);
		Assert.InRange(behind.y, 1f, 3f);

		Vector3 look = cam.forward;
		Input.SetAxis("Mouse X", 5);
		EngineLoop.Frames(10);
		Input.SetAxis("Mouse X", 0);
		EngineLoop.Frame();
		Assert.True(Vector3.Angle(look, cam.forward) > 45);

		Hold(KeyCode.C, 1);
		EngineLoop.Frames(30);
		Assert.True(Cam.me.isFirstPerson);
		Assert.Equal(player.body_pos.x, cam.position.x, 1);
		Assert.Equal(player.body_pos.z, cam.position.z, 1);
		Assert.InRange(cam.position.y - player.body_pos.y, 1.2f, 2f);
		Assert.Empty(errors);
	}

	// U7: the Esc menu's photo mode: a free camera with the game paused; Escape leaves it, back to the game
	// (not to the menu).
	[Fact]
	public void U7_PhotoMode_EscapeLeavesItToTheGame()
	{
		Play();
		Hold(KeyCode.Escape, 1);
		Assert.True(MenuEsc.me);
		Click("PhotoMode");
		EngineLoop.Frames(2);
		Assert.True(FlyCamera.me);
		Assert.False(MenuEsc.me);
		Hold(KeyCode.Escape, 1);
		EngineLoop.Frame();
		Assert.False(FlyCamera.me);
		Assert.False(MenuEsc.me);
	}

	static float Db(string group)
	{
		Settings.me.links.master.audioMixer.GetFloat(group, out float db);
		return db;
	}

	[Fact]
	public void U1_MenuEsc_PausesMutesTheGameAsksBeforeExitAndGoesBack()
	{
		Play();
		Hold(KeyCode.Escape, 1);
		Assert.True(MenuEsc.me);
		Assert.True(Nuligine.me.isPaused);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(-80f, Db("Effects"));
		Assert.True(Db("MenuMusic") > -80f);

		int quits = 0;
		System.Action quit = () => quits++;
		Application.quitting += quit;
		try
		{
			Click("Exit");
			EngineLoop.Frame();
			Assert.Equal(1, AskBoxUI.createdCount);
			Click("No");
			EngineLoop.Frame();
			Assert.Equal((0, 0), (AskBoxUI.createdCount, quits));
			Click("Exit");
			EngineLoop.Frame();
			Click("Yes");
			Assert.Equal(1, quits);
		}
		finally { Application.quitting -= quit; }

		Click("Play");
		EngineLoop.Frame();
		Assert.False(MenuEsc.me);
		Assert.False(Nuligine.me.isPaused);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Db("Effects") > -80f);
	}

	[Fact]
	public void U10_Phone_TabShowsItItsButtonsOpenTheMenuAndCloseIt()
	{
		Play();
		Hold(KeyCode.Tab, 1);
		Assert.True(GamePhone.me && GamePhone.me.gameObject.activeSelf);
		Assert.True(GamePhone.me.isHomeScreen);
		EngineLoop.Frames(60);
		Assert.Equal(0.85f, GamePhone.me.rectSize.mulScale, 2);	// zoomed in from 0.3

		Click("Menu");
		EngineLoop.Frame();
		Assert.True(MenuEsc.me);
		Assert.False(GamePhone.me.gameObject.activeSelf);
		Click("Play");
		EngineLoop.Frame();

		Hold(KeyCode.Tab, 1);
		Assert.True(GamePhone.me.gameObject.activeSelf);
		Click("Close");
		Assert.False(GamePhone.me.gameObject.activeSelf);
	}

	[Fact]
	public void U8_Hud_FlashesBloodOnDamageShowsPopupsAndTheFpsCounter()
	{
		var player = Play();
		Assert.Equal(new Vector2(Screen.width, Screen.height), GameUI.me.rectUI.sizeDelta);
		var blood = GameUI.me.rectUI.Find("Blood").gameObject;
		player.SetLive(player.live - 20);
		EngineLoop.Frame();
		Assert.True(blood.activeSelf);
		EngineLoop.Frames(40);	// 650 ms of game time
		Assert.False(blood.activeSelf);

		Money.Add(2500, "test", true);
		Assert.True(GameUI.me.popup.gameObject.activeSelf && GameUI.me.popup.bottomRoot.activeSelf);
		Assert.Equal("+2 500 $", GameUI.me.popup.txtBottom.ui.text);

		SettingsValues.me.dev.showFps.SetValue("true");
		Assert.True(hFPS.me.root.gameObject.activeSelf);
		SettingsValues.me.dev.showFps.SetValue("false");
		Assert.False(hFPS.me.root.gameObject.activeSelf);
	}

	// The minimap's camera looks down on the player from above and turns with the game camera.
	[Fact]
	public void U9_MiniMap_FollowsThePlayer()
	{
		var player = Play();
		Hold(KeyCode.W, 50);
		var render = GameUI.me.miniMap.render;
		var cam = render.useCamera;
		float Off() => new Vector2(player.body_pos.x - cam.transform.position.x, player.body_pos.z - cam.transform.position.z).magnitude;
		for (int i = 0; i < 3000 && (Off() >= 0.5f || FadeUI.fadeState != FadeUI.FadeState.Unfaded); i++)
			EngineLoop.Frame();	// the minimap renders at most every 10-40 ms of the real clock, and shows once the fade is gone
		Assert.True(Off() < 0.5f);
		Assert.True(Vector3.Angle(cam.transform.forward, Vector3.down) < 1);
	}

	// U9: a click on the minimap opens the menu on the full map, centred on the player; W moves the map north;
	// the menu's Map button opens it too; a click on the map puts the user's point on the ground there, a click on
	// the map's shop puts none, and a second click on the point takes it away.
	[Fact]
	public void U9_FullMap_OpensFromTheMinimapAndMovesWithTheKeys()
	{
		var player = Play();
		for (int i = 0; i < 3000 && !GameUI.me.miniMap.render.isActiveAndEnabled; i++)
			EngineLoop.Frame();	// the minimap shows once the fade is gone (on the real clock)
		Click("Render");
		EngineLoop.Frames(2);
		var map = Object.FindObjectOfType<EscMapRender>();
		var cam = map.GetComponentInChildren<MiniMap_Render>().useCamera.transform;
		Assert.Equal(player.body_pos.x, cam.position.x, 1);
		float z = cam.position.z;
		Hold(KeyCode.W, 10);
		Assert.True(cam.position.z > z + 10);
		Click("Back");
		EngineLoop.Frame();
		Assert.False(map.isActiveAndEnabled);
		Click("Map");
		EngineLoop.Frame();
		Assert.True(map.isActiveAndEnabled);
		var point = MiniMap_Icon.globalUserPoint;
		Click(new Vector2(960, 540));
		Assert.True(point.enabled);
		Assert.Equal(cam.position.x, point.transform.position.x, 0);
		Assert.Equal(cam.position.z, point.transform.position.z, 0);
		Click(Center(map.ingorePastUserPoint));
		Assert.Equal(cam.position.x, point.transform.position.x, 0);
		Click(new Vector2(960, 540));
		Assert.False(point.enabled);
		Assert.Empty(errors);
	}

	[Fact]
	public void U11_Radio_PlaysAStationInTheCarTheWheelPicksAnotherAndFadesOutOnLeaving()
	{
		var player = Play();
		var car = CarWorld.Car(player.body_pos + new Vector3(3, 0, 0));
		EngineLoop.Frames(5);
		player.SetParentControl(car);
		EngineLoop.Frames(20);
		var speaker = Radio.me.GetComponent<AudioSource>();
		Assert.True(speaker.isPlaying);
		Assert.Contains(speaker.clip.name, new[] { "Rock1", "Rock2", "Pop1", "Pop2" });
		Assert.Equal(car.curRadio.name, speaker.clip.name.TrimEnd('1', '2'));
		Assert.Equal(1f, speaker.volume, 2);

		var other = car.curRadio.name == "Rock" ? "Pop" : "Rock";	// the weapon wheel's radio group picks the other station
		Input.SetKey(KeyCode.Mouse1, true);
		EngineLoop.Frames(3);
		Hold(KeyCode.UpArrow, 1);
		PickOnWheel(other);
		Assert.Equal(other, car.curRadio.name);
		Assert.Equal(other, speaker.clip.name.TrimEnd('1', '2'));

		player.SetParentControl(null);
		EngineLoop.Frames(20);
		Assert.False(speaker.isPlaying);
	}
}
