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

	// A settings page: a focus manager that saves into SettingsValues (as MenuEsc.Start sets it) and a group of widgets.
	static T LayWidget<T>(string value) where T : MenuButton
	{
		var menu = Kit.Obj("Menu");
		menu.AddComponent<RectTransform>();
		Kit.Add<MenuFocusManager>(menu, f => f.saveSettingsTo = SettingsValues.me);
		Kit.Add<MenuGroup>(menu);
		var w = Kit.Child(menu, value);
		w.AddComponent<RectTransform>();
		w.AddComponent<Image>();
		var b = Kit.Add<T>(w);
		menu.SetActive(true);
		return b;
	}

	[Fact]
	public void U3_Settings_ChangedValueAppliesIsSavedAsXmlAndLoadsBack()
	{
		LaySettings();
		var sound = LayWidget<MenuSettingBool>("Sound_Enabled");
		EngineLoop.Frames(2);
		Assert.True(sound.GetBool());
		Assert.Equal(0f, MasterDb());

		sound.MakeActive(true);

		Assert.Equal(-80f, MasterDb());
		Assert.Contains("Sound_Enabled=\"false\"", PlayerPrefs.GetString("Settings"));
		EngineLoop.Reset();
		LaySettings();
		EngineLoop.Frame();
		Assert.Equal("false", SettingsValues.me.sound.enabled.GetValue());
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

	static void Click(Vector2 at)
	{
		Input.SetMouse(at);
		Input.SetKey(KeyCode.Mouse0, true);
		EngineLoop.Frame();
		Input.SetKey(KeyCode.Mouse0, false);
		EngineLoop.Frame();
	}

	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		EngineLoop.Frame();
		Input.SetKey(key, false);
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
		Assert.True(gunsButton.transform.position.y < carsButton.transform.position.y);

		Click(carsButton.transform.position);
		Assert.Equal(1, cars);
		Assert.Contains(CachParticles.me.GetComponentsInChildren<AudioSource>(), a => a.isPlaying);

		Press(KeyCode.DownArrow);
		Press(KeyCode.Return);
		Assert.Equal((1, 1), (cars, guns));
		Assert.Same(gunsButton, menu.GetComponent<MenuFocusManager>().curActive);
	}
}
