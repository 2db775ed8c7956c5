using System.Collections.Generic;
using UnityEngine;

// Visibility by distance for the map objects: each registered DistanceWorker works out from the camera
// position whether its object is seen, how opaque and how far it reaches. The pass is the "second
// thread" of the workers: they only queue their events then, and the events reach the objects on the
// main thread when the pass is waited for (WaitSecondThreadIfNeed, before the worker list changes).
// Update is driven each frame, after the camera has moved (hCamera.UpdateCamerasInfo).
public static class DistanceManager
{
	public class Worker
	{
		internal static Data gData = new Data();

		internal class Data
		{
			internal Vector3 camPos;
			internal float camMoveDist;
			internal int imposterCalculateMinMaxCount;
			internal float TimeUpWorkThread;
			internal int curAddedDistanceWorkerCount;
		}
	}

	struct Event
	{
		internal DistanceWorker worker;
		internal DistanceWorker.EventType type;
	}

	static readonly List<DistanceWorker> workers = new List<DistanceWorker>();
	static readonly List<Event> events = new List<Event>();
	static bool isRunEvents;

	internal static void Add(DistanceWorker worker)
	{
		if (worker.addedToIndex != -1)
			return;
		worker.addedToIndex = workers.Count;
		workers.Add(worker);
		Worker.gData.curAddedDistanceWorkerCount = workers.Count;
	}

	// Takes the worker out by moving the last one into its place.
	internal static void RemoveFast(DistanceWorker worker)
	{
		int idx = worker.addedToIndex;
		if (idx < 0 || idx >= workers.Count || workers[idx] != worker)
			return;
		int last = workers.Count - 1;
		workers[idx] = workers[last];
		workers[idx].addedToIndex = idx;
		workers.RemoveAt(last);
		worker.addedToIndex = -1;
		Worker.gData.curAddedDistanceWorkerCount = workers.Count;
	}

	// Queued by a worker during the pass; run on the main thread by WaitSecondThreadIfNeed.
	internal static void AddEvent(DistanceWorker worker, DistanceWorker.EventType type)
	{
		events.Add(new Event { worker = worker, type = type });
	}

	// Ends the last pass: its queued events (and those they queue) reach their objects.
	internal static void WaitSecondThreadIfNeed()
	{
		if (isRunEvents || events.Count == 0)
			return;
		isRunEvents = true;
		try
		{
			for (int i = 0; i < events.Count; i++)
				events[i].worker.ExecuteEvent(events[i].type);
		}
		finally
		{
			events.Clear();
			isRunEvents = false;
		}
	}

	// One pass over every worker from the current camera position.
	internal static void Update()
	{
		WaitSecondThreadIfNeed();
		nTime.Watch watch = nTime.Cur;

		Worker.Data d = Worker.gData;
		Vector3 camPos = hCamera.firstCamGlobalPos;
		d.camMoveDist = (camPos - d.camPos).magnitude;
		d.camPos = camPos;

		int calculateMinMaxCount = 0;
		for (int i = 0; i < workers.Count; i++)
			workers[i].UpDist(true, ref calculateMinMaxCount);
		d.imposterCalculateMinMaxCount = calculateMinMaxCount;
		d.TimeUpWorkThread = watch.Ms;
	}
}
