// The city's traffic and police: the AI tick loop and NavMesh, the spawn queue with its spawners (cars,
// pedestrians, patrolling officers, police cars), the wanted level with its star icons, the police radio, the
// road barricades (barriers and cones).
using UnityEngine;
using UnityEngine.UI;

static class Traffic
{
	internal static void Lay()
	{
		Kit.Add<AI_Manager>(Kit.Obj("AI_Manager"));
		var nav = Kit.Obj("AI_NavMesh");
		var surface = Kit.Child(nav, "NavMeshSurface");
		Kit.Add<UnityEngine.AI.NavMeshSurface>(surface);
		Kit.Add<NavigationBaker>(surface, b => Kit.Set(b, "_timeBetweenBakes", 5f));	// rebaked around the player every 5 s
		Kit.Add<AI_NavMesh>(nav);
		Kit.Add<TrafficSounds>(Kit.Obj("TrafficSounds"), Kit.Sounds);
		Kit.Add<PoliceManager>(Kit.Obj("PoliceManager"), p =>
		{
			p.hidePoliceCurve = AnimationCurve.Linear(0, 20, 8, 60);
			p.PoliceCarSkins = new[] { "Sedan", "Sedan" };
			p.PolicemanSkins = new[] { "policeman_simple", "policeman_simple" };
			p.policemanIcon = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
			p.policeCarIcon = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		});
		var creator = Kit.Obj("AI_TrafficCreator");
		Kit.Add<AI_TrafficCreator>(creator);
		Spawner<TrafficSpawner>(creator, ControlArray.Type.Car, 2);
		Spawner<TrafficSpawner>(creator, ControlArray.Type.Human, 4);
		Spawner<PoliceSpawner>(creator, ControlArray.Type.Policeman, -1);
		Spawner<PoliceSpawner>(creator, ControlArray.Type.PoliceCar, -1);
		Stars();
		Kit.Add<PoliceRoadBarricade>(Kit.Obj("PoliceRoadBarricade"), b =>
		{
			b.minDist = 60;
			b.maxDist = 120;
			b.spawnTimeByStarsCurve = AnimationCurve.Linear(0, 8, 4, 1);
			b.roadBarrage = Kit.Prefab("RoadBarrage", g => Kit.Add<BoxCollider>(g, c => c.size = new Vector3(2, 1, 0.5f)));
			b.cone = Kit.Prefab("Cone", g => Kit.Add<BoxCollider>(g, c => c.size = new Vector3(0.4f, 0.7f, 0.4f)));
		});
	}

	static void Spawner<T>(GameObject creator, ControlArray.Type type, int maxCount) where T : TrafficSpawner
	{
		Kit.Add<T>(Kit.Child(creator, type.ToString()), s =>
		{
			s.type = type;
			s.MaxCount = maxCount;
			s.MinDist = 40;
			s.MaxDist = 120;
		});
	}

	// The wanted level on the HUD: a panel with four star icons (Image and Animator each).
	static void Stars()
	{
		var go = Kit.Obj("Stars");
		go.AddComponent<RectTransform>();
		Kit.Add<Image>(go);
		for (int i = 0; i < PoliceManager.MaxStars; i++)
		{
			var star = Kit.UI<Image>(go, "Star" + (i + 1)).gameObject;
			Kit.Add<Animator>(star);
			Kit.Add<PoliceStarUI>(star);
		}
		Kit.Add<StarsManager>(go, m =>
		{
			m.FullStarImage = Sprite.Create(new Texture2D(1, 1) { name = "StarFull" }, new Rect(0, 0, 1, 1), Vector2.zero);
			m.EmptyStarImage = Sprite.Create(new Texture2D(1, 1) { name = "StarEmpty" }, new Rect(0, 0, 1, 1), Vector2.zero);
		});
	}
}
