using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiTests : World
{
	static float MasterDb()
	{
		// -80 dB is the muted mixer and 0 dB the full one.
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
		// The first press selects the difficulty and the second steps it.
		Click("HardLevel");
		Assert.Equal(-80f, MasterDb());
		Assert.NotEqual(level, SettingsValues.User.curHardLevel.GetValue());
		// The stepped level is kept to compare with after the restart.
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
		// Set before Boot, because the start reads it.
		PlayerPrefs.SetInt("maybe_bad_settings", 1);	// the mark that a start which crashed left behind
		Boot();
		Assert.Equal("Fastest", SettingsValues.me.render.quality.GetValue());
		Assert.False(QualitySettings.softParticles);
		Assert.Contains("Quality=\"Fastest\"", PlayerPrefs.GetString("Settings"));

		EngineLoop.Reset();
		Assert.False(PlayerPrefs.HasKey("maybe_bad_settings"));
	}

	// U12: the Settings page's Language, pressed twice, turns the menu to Russian: a page's title, a text of keys
	// among numbers (the events page's closed chapter) and the question before leaving; a text that the table lacks
	// (the key page's Camera) stays as it is.
	[Fact]
	public void U12_Localization_TheLanguageSettingTranslatesTheMenusTexts()
	{
		Boot();
		Click("Settings");
		EngineLoop.Frame();
		Assert.Equal("Settings", MenuTopPanel.me.cur_gruop_txt.ui.text);
		Click("Language");
		// The first press selects the setting and the second steps it to "ru".
		Click("Language");
		Assert.Equal("ru", SettingsValues.me.user.language.GetValue());
		Assert.Equal("Настройки", MenuTopPanel.me.cur_gruop_txt.ui.text);
		Click("Keys");
		EngineLoop.Frame();
		// The table has no "Camera", so its English text stays.
		Assert.Equal("Camera", Object.FindObjectsOfType<MenuSettingBut>().First(b => b.name == "Camera").text.ui.text);
		Click("Back");
		Click("Back");
		Click("Events");
		EngineLoop.Frame();
		Click("NextChapter");
		// The chapter number stays inside the translated words.
		Assert.Equal("Глава 2 Закрыта", Object.FindObjectOfType<UI_Events>().chapterClosedTxt.ui.text);
		Click("Back");
		Click("Exit");
		EngineLoop.Frame();
		Assert.Equal("Выйти из игры", Object.FindObjectOfType<AskBoxUI>().msg.ui.text);
	}

	// A saved language that the table lacks (settings of another build) falls back to the table's first.
	[Fact]
	public void U12_Localization_ASavedLanguageTheTableLacksFallsBackToTheFirst()
	{
		PlayerPrefs.SetString("Settings", "<Settings><User Language=\"de\" /></Settings>");
		Boot();
		// "en" is the table's first language.
		Assert.Equal("en", SettingsValues.me.user.language.GetValue());
	}

	// Where a UI object is on the screen.
	static Vector2 Center(Component c)
	{
		var corners = new Vector3[4];
		c.GetComponent<RectTransform>().GetWorldCorners(corners);
		// The mean of the bottom-left and top-right corners is the centre.
		return (corners[0] + corners[2]) / 2;
	}

	static void Click(Vector2 at)
	{
		Input.SetMouse(at);
		Input.SetKey(KeyCode.Mouse0, true);
		// Press and release fall in separate frames, so the UI sees both a down and an up.
		EngineLoop.Frame();
		Input.SetKey(KeyCode.Mouse0, false);
		EngineLoop.Frame();
	}

	// U2: on the menu, a mouse click selects the time and weather choice (with the click sound), Return steps it,
	// UpArrow moves the focus to the button above it (Settings) and Return opens that page.
	[Fact]
	public void U2_Menu_MouseClicksAButtonAndKeysMoveTheFocus()
	{
		Boot();
		var choice = Object.FindObjectsOfType<MenuButton>().Single(b => b.name == "TimeWeather");
		Click(Center(choice));
		Assert.Same(choice, MenuEsc.me.GetComponent<MenuFocusManager>().curActive);
		Assert.Contains(CachParticles.me.GetComponentsInChildren<AudioSource>(), a => a.isPlaying);
		// A mouse click only selects the choice; Main is still the preset until Return steps it.
		Assert.Equal("Main", WeatherManager.me.cur.name);

		Hold(KeyCode.Return, 1);
		Assert.Equal("Day", WeatherManager.me.cur.name);
		Hold(KeyCode.UpArrow, 1);
		Assert.Equal("Settings", MenuEsc.me.GetComponent<MenuFocusManager>().curActive.name);
		Hold(KeyCode.Return, 1);
		Assert.Equal("Settings", MenuTopPanel.me.cur.name);
	}

	static void Touch(Vector2 at, TouchPhase phase, int tapCount = 1)
	{
		// Each call replaces the touches with this single finger for the next frame.
		Input.SetTouches(new Touch { fingerId = 1, position = at, phase = phase, tapCount = tapCount });
		EngineLoop.Frame();
	}

	[Fact]
	public void U6_Touchs_FirstTouchShowsTheHudItsButtonAndDpadMoveThePlayer()
	{
		var player = Play();
		Touch(new Vector2(10, 10), TouchPhase.Began);
		// The first touch only shows the HUD; its buttons answer after it.
		Touch(new Vector2(10, 10), TouchPhase.Ended);
		var touchs = GameUI.me.touchs;
		var walk = touchs.buts.First(b => b.but == InputBut.But.Human_Walk);
		// Positions are fractions of the screen: the walk button lies at 0.89 of its width.
		Assert.Equal(new Vector2(0.89f, 0.62f), walk.pos);	// the default layout for a big screen

		Touch(Center(walk), TouchPhase.Began);
		// One more frame for the press to reach the player's input.
		EngineLoop.Frame();
		Assert.True(player.input.buts.isPressed(InputBut.But.Human_Walk));
		Touch(Center(walk), TouchPhase.Ended);
		EngineLoop.Frame();
		Assert.False(player.input.buts.isPressed(InputBut.But.Human_Walk));

		var at = Center(touchs.dPad);	// the D-pad pushed up walks the player
		var from = player.body_pos;
		Touch(at, TouchPhase.Began);
		// Dragged 40 px up, the D-pad reads over 0.5 on y.
		Touch(at + new Vector2(0, 40), TouchPhase.Moved);
		for (int i = 0; i < 100 && (player.body_pos - from).magnitude < 1; i++)
			EngineLoop.Frame();
		Assert.True(player.input.buts.dPadValue.y > 0.5f);
		Assert.True((player.body_pos - from).magnitude > 1);
		Touch(at, TouchPhase.Ended);
		// Ending the touch zeroes the D-pad at once.
		Assert.Equal(Vector2.zero, player.input.buts.dPadValue);
	}

	// A triple tap at the top centre opens the layout editor; a button dragged there and "Done" is saved and
	// the next start's HUD lays it there; "Cancel" puts back a move; "Default" goes back to the shipped layout.
	[Fact]
	public void U6_TouchsEdit_LayoutIsSavedAndLoadsBack()
	{
		Play();
		TripleTapAtTheTop();
		Assert.True(TouchsEdit.isOpen);
		Assert.Equal(0f, Time.timeScale);
		var walk = GameUI.me.touchs.buts.First(b => b.but == InputBut.But.Human_Walk);
		// Dropped at the screen's centre, the button is saved as 0.5 of the width.
		Drag(Center(walk), new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
		Click("Show");
		Click("Done");
		Assert.False(TouchsEdit.isOpen);
		Assert.Equal(0.5f, walk.pos.x, 2);
		Assert.Contains("Human_Walk x=\"0.5", PlayerPrefs.GetString("Touchs"));

		EngineLoop.Reset();
		Play();
		TripleTapAtTheTop();
		walk = GameUI.me.touchs.buts.First(b => b.but == InputBut.But.Human_Walk);
		Assert.Equal(0.5f, walk.pos.x, 2);
		Drag(Center(walk), new Vector2(Screen.width * 0.3f, Screen.height * 0.5f));
		Assert.Equal(0.3f, walk.pos.x, 2);
		Click("Show");
		Click("Cancel");
		// Cancel goes back to the saved 0.5, not to the shipped 0.89.
		Assert.Equal(0.5f, walk.pos.x, 2);
		TripleTapAtTheTop();
		Assert.True(TouchsEdit.isOpen);
		Click("Show");
		Click("Default");
		Assert.False(TouchsEdit.isOpen);
		Assert.Equal(0.89f, walk.pos.x, 2);
		// Default removes the key, so the next start lays out the shipped layout.
		Assert.False(PlayerPrefs.HasKey("Touchs"));
	}

	// The first touch shows the touch HUD; a triple tap at the top centre opens its layout editor.
	static void TripleTapAtTheTop()
	{
		var top = new Vector2(Screen.width / 2, Screen.height * 0.9f);
		for (int i = 0; i < 20 && !TouchsEdit.isOpen; i++)
		{
			Touch(top, TouchPhase.Began, 3);
			Touch(top, TouchPhase.Ended, 3);
			// The touches are cleared between taps, so each try starts from no finger down.
			Input.SetTouches();
			EngineLoop.Frame();
			if (!TouchsEdit.isOpen)
				System.Threading.Thread.Sleep(50);	// the HUD takes a triple tap once in half a second of the real clock
		}
	}

	static void Drag(Vector2 from, Vector2 to)
	{
		Input.SetMouse(from);
		Input.SetKey(KeyCode.Mouse0, true);
		EngineLoop.Frame();
		Input.SetMouse(to);
		// The move gets a frame of its own with the button held, so it counts as a drag and not a
		// click.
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
		// Read before another frame, so it still holds the frame in which W was down.
		Assert.Equal(1f, input.buts.GetVertical());
	}

	// U5: the game started in VR (its command line's -vrmode:Cardboard): Play and Single bring its VR user, the human
	// Girl02, at home; W walks her.
	[Fact]
	public void U5_Input_VrPlayStartsWithItsUser()
	{
		using (var game = new HostProcess("-vrmode:Cardboard --frames 30"))
		{
			string log = game.Stop("click Play", "click Single", "wait 600", "key W", "wait 50", "key W up", "scene", "quit");
			// The player stands at x -90, y 0 and z -100 to -109.9 after her walk.
			Assert.Matches(@"host: player Girl02 at \(-90\.0, 0\.0, -10[0-9]\.[0-9]\)", log);
			Assert.DoesNotContain("Exception", log);
		}
	}

	// Keys do not reach the player while the menu is open (a mission's input block is P19's).
	[Fact]
	public void U5_Input_KeysDoNotReachThePlayerUnderTheMenu()
	{
		Play();
		var slot = Cam.me.cur_slot.type;
		Hold(KeyCode.Escape, 1);
		Assert.True(MenuEsc.me);
		// With the menu open C does not reach the player, and the slot stays.
		Hold(KeyCode.C, 1);
		Hold(KeyCode.Escape, 1);
		Assert.False(MenuEsc.me);
		Assert.Equal(slot, Cam.me.cur_slot.type);
		// With the menu closed the same key switches the slot.
		Hold(KeyCode.C, 1);
		Assert.NotEqual(slot, Cam.me.cur_slot.type);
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
		// The second click waits for a key to bind.
		Click("Camera");	// "Press Button"
		var camera = Object.FindObjectsOfType<MenuSettingBut>().First(b => b.name == "Camera");
		Input.SetKey(KeyCode.V, true);
		// Up to 30 frames for the pressed key to be taken.
		for (int i = 0; i < 30 && camera.GetValue() != "V"; i++)
			EngineLoop.Frame();
		Input.SetKey(KeyCode.V, false);
		EngineLoop.Frame();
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
		// After the rebind C no longer switches the camera, even after a restart.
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
		// The pad is looked for every three seconds, so up to 500 frames are allowed.
		for (int i = 0; i < 500 && JoyStick.instances.Count == 0; i++)
			EngineLoop.Frame();
		Assert.Equal("Pad", JoyStick.instances.Single().name);
		var from = player.body_pos;
		Input.SetAxis("J1_Axis_2", 1);	// back, away from the street north of home
		EngineLoop.Frames(50);
		Input.SetAxis("J1_Axis_2", 0);
		Assert.True((player.body_pos - from).magnitude > 2);
		var car = PoolCar(player.body_pos + new Vector3(3, 0, 0));
		Hold((KeyCode)System.Enum.Parse(typeof(KeyCode), "Joystick1Button3"), 1);
		for (int i = 0; i < 300 && player.parent_control != car; i++)
			EngineLoop.Frame();
		Assert.Same(car, player.parent_control);
	}

	[Fact]
	public void U7_Cam_FollowsThePlayerTurnsWithTheMouseAndGoesFirstPerson()
	{
		var player = Play();
		var cam = Cam.me.unityCam.transform;
		Hold(KeyCode.W, 50);
		Vector3 behind = cam.position - player.body_pos;
		// The camera follows 2 to 6 m behind the player's facing and 1 to 3 m above him.
		Assert.InRange(Vector3.Dot(behind, player.body_rot * Vector3.forward), -6f, -2f);
		Assert.InRange(behind.y, 1f, 3f);

		Vector3 look = cam.forward;
		Input.SetAxis("Mouse X", 5);
		EngineLoop.Frames(10);
		Input.SetAxis("Mouse X", 0);
		EngineLoop.Frame();
		// Mouse X at 5 for 10 frames turns the view more than 45°.
		Assert.True(Vector3.Angle(look, cam.forward) > 45);

		Hold(KeyCode.C, 1);
		// The loop waits while the camera is still more than 2 m above the body.
		for (int i = 0; i < 100 && (cam.position - player.body_pos).y > 2; i++)
			EngineLoop.Frame();	// the view blends into the head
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
		// The menu mutes the game's effects (-80 dB) and keeps its own music.
		Assert.True(Db("MenuMusic") > -80f);

		int quits = 0;
		System.Action quit = () => quits++;
		// Removed in the finally, so a quit in a later test is not counted here.
		Application.quitting += quit;
		try
		{
			Click("Exit");
			EngineLoop.Frame();
			Assert.Equal(1, AskBoxUI.createdCount);
			Click("No");
			EngineLoop.Frame();
			// No closes the question and quits nothing.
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
		// 0.849 ends the wait even if the float stops just short of 0.85.
		for (int i = 0; i < 100 && GamePhone.me.rectSize.mulScale < 0.849f; i++)
			EngineLoop.Frame();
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

	// U8: the HUD fills the screen; walked on foot onto the tuning garage east of home, the player is told he needs
	// a car (the popup); the Settings page's ShowFPS shows and hides the FPS counter. (The blood on damage is P5's.)
	[Fact]
	public void U8_Hud_ShowsThePopupOfTheGarageOnFootAndTheFpsCounter()
	{
		var player = Play();
		// The HUD's size is the screen's size in pixels.
		Assert.Equal(new Vector2(Screen.width, Screen.height), GameUI.me.rectUI.sizeDelta);
		var popup = GameUI.me.popup;
		Input.SetAxis("Mouse X", 0.2f);	// the camera turns east, W walks there
		// Turns until the camera faces within 8° of east (+x).
		for (int i = 0; i < 200 && Vector3.Angle(player.cur_cam_dir * Vector3.forward, Vector3.right) > 8; i++)
			EngineLoop.Frame();
		Input.SetAxis("Mouse X", 0);
		Input.SetKey(KeyCode.W, true);
		for (int i = 0; i < 600 && !popup.gameObject.activeSelf; i++)
			EngineLoop.Frame();
		Input.SetKey(KeyCode.W, false);
		Assert.True(popup.gameObject.activeSelf && popup.centerRoot.activeSelf);
		Assert.Equal("You need a car", popup.txtCenter.ui.text);

		Hold(KeyCode.Escape, 1);
		Click("Settings");
		Click("ShowFPS");
		Assert.True(hFPS.me.root.gameObject.activeSelf);
		Click("ShowFPS");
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
	// the menu's Map button opens it too; a click on the map puts the user's point on the ground there or moves it, by
	// fewer metres zoomed in; a click on the map's shop puts none, and a second click on the point takes it away.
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
		Click(new Vector2(960, 360));	// where the main page's buttons lie, hidden by the page
		Assert.True(point.enabled && map.isActiveAndEnabled);
		Assert.Equal(cam.position.x, point.transform.position.x, 0);
		float south = cam.position.z - point.transform.position.z;
		// A click below the centre puts the point more than 100 m south of the camera.
		Assert.True(south > 100);
		Click(new Vector2(1000, 500));	// the point moves
		Assert.True(point.enabled && point.transform.position.x > cam.position.x + 10);
		Input.SetAxis("Mouse ScrollWheel", 0.5f);	// zoomed in: a click moves fewer metres
		EngineLoop.Frame();
		Input.SetAxis("Mouse ScrollWheel", 0);
		Click(new Vector2(960, 360));
		// Zoomed in, the same click lands half as far: 200 m south becomes 100.
		Assert.Equal(south / 2, cam.position.z - point.transform.position.z, 0);
		// (960, 540) lands on the camera's own spot, so the point moves there.
		Click(new Vector2(960, 540));
		Assert.True(point.enabled);
		Assert.Equal(cam.position.x, point.transform.position.x, 0);
		Assert.Equal(cam.position.z, point.transform.position.z, 0);
		// A click on the shop leaves the point where it was.
		Click(Center(map.ingorePastUserPoint));
		Assert.Equal(cam.position.x, point.transform.position.x, 0);
		// A second click on the point takes it away.
		Click(new Vector2(960, 540));
		Assert.False(point.enabled);
		Assert.Empty(errors);
	}

	[Fact]
	public void U11_Radio_PlaysAStationInTheCarTheWheelPicksAnotherAndFadesOutOnLeaving()
	{
		var player = Play();
		var car = PoolCar(player.body_pos + new Vector3(3, 0, 0));
		GetInOrOut(player, car);
		var speaker = Radio.me.GetComponent<AudioSource>();
		// Up to 200 frames for the fade-in to pass 0.995.
		for (int i = 0; i < 200 && !(speaker.isPlaying && speaker.volume > 0.995f); i++)
			EngineLoop.Frame();	// it fades in
		Assert.True(speaker.isPlaying);
		Assert.Contains(speaker.clip.name, new[] { "Rock1", "Rock2", "Pop1", "Pop2" });
		// The station is the clip's name without its trailing 1 or 2: "Rock2" gives "Rock".
		Assert.Equal(car.curRadio.name, speaker.clip.name.TrimEnd('1', '2'));
		Assert.Equal(1f, speaker.volume, 2);

		var other = car.curRadio.name == "Rock" ? "Pop" : "Rock";	// the weapon wheel's radio group picks the other station
		Input.SetKey(KeyCode.Mouse1, true);
		EngineLoop.Frames(3);
		// UpArrow moves the open wheel to its radio group.
		Hold(KeyCode.UpArrow, 1);
		PickOnWheel(other);
		Assert.Equal(other, car.curRadio.name);
		Assert.Equal(other, speaker.clip.name.TrimEnd('1', '2'));

		GetInOrOut(player, null);
		for (int i = 0; i < 100 && speaker.isPlaying; i++)
			EngineLoop.Frame();	// it fades out
		Assert.False(speaker.isPlaying);
	}

	// A car of the cars' pool standing there (no input: the traffic places it).
	static CarControl PoolCar(Vector3 at)
	{
		var car = (CarControl)ControlArray.byType(ControlArray.Type.Car).GetOrCreateByName("Lexi").control;
		car.SetPosAndRot(at, Quaternion.identity);
		EngineLoop.Frames(5);
		return car;
	}

	// A tap of E gets the player into the car beside him (till he sits in it), or out of his car.
	static void GetInOrOut(PlayerControl player, CarControl car)
	{
		Hold(KeyCode.E, 1);
		// Getting out passes null: the wait ends when parent_control is null, and the seat state
		// is checked only when getting in.
		for (int i = 0; i < 400 && (player.parent_control != car || car && player.InCar.carState != PlayerInCar.CarState.InCar); i++)
			EngineLoop.Frame();
		Assert.Same(car, player.parent_control);
	}
}
