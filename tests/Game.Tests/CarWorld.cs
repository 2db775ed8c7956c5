using UnityEngine;

// A world for cars and their weapons without the menu and the city: the main object with the car weapons, the car
// data of scene "Misc" (as the host lays them), the containers of created objects, the camera, a ground to stand on.
static class CarWorld
{
	internal static void Lay()
	{
		if (Nuligine.me)
			return;
		nTime.UpTime();	// the game clock starts again with the engine's, the camera at the origin
		hCamera.firstCamPos = Vector3.zero;

		var main = Kit.Obj("Nuligine");
		Arms.Car(Kit.Add<Nuligine>(main).weapones);
		main.AddComponent<Created>();
		main.AddComponent<Initializer>();
		main.AddComponent<PlayerWeaponesOwn>();
		var data = Cars.Lay();
		var cam = Kit.Obj("Cam");
		cam.AddComponent<Cam>().unityCam = cam.AddComponent<Camera>();
		cam.SetActive(true);
		var ground = new GameObject("Ground");
		ground.layer = hPhysics.layerStatic;
		ground.transform.position = new Vector3(0, -0.5f, 0);
		ground.AddComponent<BoxCollider>().size = new Vector3(2000, 1, 2000);
		main.SetActive(true);
		data.SetActive(true);
	}

	// The game as the player starts it.
	internal static PlayerControl Game() => World.Play();

	// The pools of controls with the car prefabs linked, as scene "Misc" holds them; gives the Sedan prefab.
	internal static CarControl Pools()
	{
		Lay();
		Misc.Controls().SetActive(true);
		return Resources.Load<CarControl>("Cars/Sedan");
	}

	internal static CarControl Car(Vector3 pos = default, float yaw = 0, string name = "Sedan")
	{
		Lay();
		var prefab = Resources.Load<GameObject>("Cars/" + name);
		var go = Object.Instantiate(prefab, pos, Quaternion.Euler(0, yaw, 0));
		return go.GetComponent<CarControl>();
	}

	// The car's weapon made at its mount point, as a race does for its cars.
	internal static T Weapone<T>(CarControl car, string mount) where T : Weapone
	{
		var setup = car.tr_view.Find(mount).GetComponent<WeaponeSetup>();
		return (T)setup.Create();
	}
}
