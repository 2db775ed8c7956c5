using System.Collections.Generic;
using UnityEngine;

// Keeps up to useMaxCount traffic items of one type (cars, pedestrians; PoliceSpawner: police) around the camera:
// every SpawnTime seconds it queues one in AI_TrafficCreator, which places it on this type's road graph
// between MinDist and MaxDist. Lives under the AI_TrafficCreator object.
public class TrafficSpawner : MonoBehaviour
{
	private static List<TrafficSpawner> spawners = new List<TrafficSpawner>();

	public ControlArray.Type type = ControlArray.Type.Car;
	public float MinDist = 70f;
	public float MaxDist = 150f;
	public float SpawnTime = 1f;
	[Tooltip("-1: полиция по звёздам")]
	public int MaxCount = -1;

	// items made by this spawner that are out now (AI_TrafficCreator.CreateOne adds, TrafficItem.MoveToCache takes back)
	internal int count;
	internal bool lastBack;

	private float sinceCreate;
	private AI_Trassa trassa;

	// The lanes of the road graph this type drives or walks on (police cars on the car roads, officers on the pavements).
	internal AI_TrassaBlocks blocks
	{
		get
		{
			if (!trassa) trassa = FindTrassa();
			if (!trassa) return null;
			if (trassa.blocks == null) trassa.Init();
			return trassa.blocks;
		}
	}

	public virtual int useMaxCount
	{
		get { return Mathf.RoundToInt(Mathf.Max(MaxCount, 0) * SettingsValues.Render.TrafficDencity.alpha); }
	}

	public static TrafficSpawner GetByType(ControlArray.Type type)
	{
		for (int i = 0; i < spawners.Count; i++)
		{
			if (spawners[i] && spawners[i].type == type)
				return spawners[i];
		}
		return null;
	}

	public static float GetMinDist(ControlArray.Type type)
	{
		TrafficSpawner spawner = GetByType(type);
		return spawner ? spawner.MinDist : 0f;
	}

	// A new traffic car gets random extras (CarUpgrade items by their popularity) and a random paint, as the game
	// gives a spawned car (a texture if it has some, else a generated colour).
	public static void UpgradeCar(CarControl car)
	{
		if (!car) return;
		foreach (CarUpgrade upgrade in car.GetComponentsInChildren<CarUpgrade>(true))
			upgrade.Fix(true);
		CarMaterial cm = car.GetComponent<CarMaterial>();
		if (cm)
			cm.RandomTextureIfPossible();
	}

	protected virtual void Start()
	{
		nHelp.AddIfNotExits(spawners, this);
		if (AI_Manager.me)
			AI_Manager.me.AddAISpawnerToManager(this);
	}

	private void OnDestroy()
	{
		spawners.Remove(this);
		AI_Manager.AISpawners.Remove(this);
	}

	internal virtual void Update()
	{
		if (!NetManager.isSingleMode || !AI_TrafficCreator.me)
			return;
		if (count + AI_TrafficCreator.me.GetCountInQueueByType(type) >= useMaxCount)
			return;
		sinceCreate += Time.deltaTime;
		if (sinceCreate < SpawnTime)
			return;
		UpCreate();
	}

	protected virtual void UpCreate()
	{
		AI_TrafficCreator.Item item = new AI_TrafficCreator.Item()
		{
			TypeToSpawn = type,
			spawner = this,
		};
		AI_TrafficCreator.me.AddTrafficToCreate(item);

		UpUpdateTime();
		lastBack = !lastBack;
	}

	// The next item waits SpawnTime from now.
	internal virtual void UpUpdateTime()
	{
		sinceCreate = 0;
	}

	private AI_Trassa FindTrassa()
	{
		ControlArray.Type road = type == ControlArray.Type.PoliceCar ? ControlArray.Type.Car
			: type == ControlArray.Type.Policeman ? ControlArray.Type.Human : type;
		foreach (AI_Trassa t in AI_Trassa.trasses)
		{
			if (t && t.spawnType == road)
				return t;
		}
		return null;
	}
}
