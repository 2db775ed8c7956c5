// The game's sounds that scene data holds: the car radio of "Misc" with its stations, and scene "Sound", the ambient
// sounds that AmbienceWeather (a root of that scene) takes from the scene's roots and plays near the camera by the weather.
using UnityEngine;

static class Sounds
{
	internal const string Scene = "Sound";

	// The car radio: its speaker and two stations, each a list of songs (blank clips of a song's length) and the
	// sprite that the weapon wheel's radio items pick it by.
	internal static RadioStation[] Radio()
	{
		var go = Kit.Obj("Radio");
		Kit.Add<AudioSource>(go);
		foreach (var name in new[] { "Rock", "Pop" })
			Kit.Add<RadioStation>(Kit.Child(go, name), st =>
			{
				st.musics = new[]
				{
					new RadioStation.Item { clip = AudioClip.Create(name + "1", 44100 * 180, 2, 44100, false) },
					new RadioStation.Item { clip = AudioClip.Create(name + "2", 44100 * 200, 2, 44100, false) },
				};
				st.sprite = Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), Vector2.zero);
			});
		Kit.Add<global::Radio>(go);
		return go.GetComponentsInChildren<RadioStation>(true);
	}

	// The Scenes object of "Misc" that streams scene "Sound" in (a game server leaves it out: it plays no sound).
	internal static void Streamer()
	{
		Kit.Add<Scenes>(Kit.Obj("Scene " + Scene), s =>
		{
			s.sceneName = Scene;
			s.ignoreInServer = true;
		});
	}

	// Scene "Sound": birds by day and crickets by night around the city, and the waves of the far shore by day;
	// a dog in a yard by home that barks now and then (TimeSound: every 3 to 6 s of game time), quiet at night.
	internal static void Lay()
	{
		var go = Kit.Obj("Ambience");
		Kit.Add<AmbienceWeather>(go);
		Item(go, "Crickets", WeatherType.Night, FrequencyType.Often, new Vector3(60, 1, 80));
		Item(go, "Waves", WeatherType.Day, FrequencyType.Often, new Vector3(600, 0, -600));
		Item(go, "Birds", WeatherType.Day, FrequencyType.Often, new Vector3(-60, 5, -80));
		var dog = Kit.Obj("Dog");
		dog.transform.position = City.home + new Vector3(-10, 0, 10);
		var bark = Kit.Child(dog, "Bark");
		Kit.Add<TimeSound>(dog, t =>
		{
			t.minMaxTime = new Vector2(3000, 6000);
			t.GameObjectSound = bark;
			t.SoundSource = Kit.Add<AudioSource>(bark, a =>
			{
				a.playOnAwake = false;
				a.clip = AudioClip.Create("Bark", 44100, 1, 44100, false);
			});
		});
	}

	static void Item(GameObject parent, string name, WeatherType weather, FrequencyType frequency, Vector3 pos)
	{
		var go = Kit.Child(parent, name);
		go.transform.position = pos;
		Kit.Add<AudioSource>(go, a =>
		{
			a.playOnAwake = false;
			a.clip = AudioClip.Create(name, 44100 * 5, 1, 44100, false);
		});
		Kit.Add<AmbienceItem>(go, i =>
		{
			i.weatherType = weather;
			i.frequency = frequency;
		});
	}
}
