// The city's scenes, streamed in by the Scenes objects of "Misc" when the camera comes near: the road graph,
// the spawn points (the hospital; the online spawn is in "Misc", Net.cs), the car lot, the tuning garage and the
// home garage. The ground is GroundLoader's tiles (Resources "Ground/").
using UnityEngine;

static class City
{
	internal static readonly string[] Parts = { "City" };

	// Where the player first appears (the home SpawnPos of "Misc").
	internal static readonly Vector3 home = new Vector3(-90, 0.1f, -110);

	internal static void Lay(string part)
	{
		Kit.Add<SceneLoaded>(Kit.Obj(part));
		Object.Instantiate(Resources.Load<GameObject>("AI/CityRoads")).name = "CityRoads";
		Spawn("Hospital", SpawnPos.Type.Hospital, new Vector3(90, 0.1f, 110));
		Shops.CarLot(home + new Vector3(20, 0, 30), "Sedan");	// inside the roads' rings, off the lane at x -94
		Shops.Garage(home + new Vector3(20, 0, 0));
		Garages.Lay(home + new Vector3(0, -0.1f, -31));
		Engine.City();
	}

	static void Spawn(string name, SpawnPos.Type type, Vector3 pos)
	{
		var go = Kit.Obj(name);
		go.transform.position = pos;
		Kit.Add<SpawnPos>(go, s => s.type = type);
	}
}
