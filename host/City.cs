// The city's scenes, streamed in by the Scenes objects of "Misc" when the camera comes near: the road graph
// and the spawn points (hospital, online spawn). The ground is GroundLoader's tiles (Resources "Ground/").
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
		Spawn("NetPos", SpawnPos.Type.NetPos, new Vector3(0, 0.1f, -110));
		Engine.City();
	}

	static void Spawn(string name, SpawnPos.Type type, Vector3 pos)
	{
		var go = Kit.Obj(name);
		go.transform.position = pos;
		Kit.Add<SpawnPos>(go, s => s.type = type);
	}
}
