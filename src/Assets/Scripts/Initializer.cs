using System.Collections.Generic;
using UnityEngine;

// The per-frame time budget of the loading work (map objects, ground tiles, traffic, meshes): a loader does
// a piece while isHaveTime and adds what it took with AddTime; the budget starts again each frame.
// The instance (me) sets up the meshes of the loaded cars and characters, one child a step, in that budget.
public class Initializer : MonoBehaviour
{
	internal static Initializer me;

	const float msPerFrame = 5f;

	static int usedFrame = -1;
	static float usedMs;

	readonly List<MeshesLoader> loaders = new List<MeshesLoader>();

	internal static bool isHaveTime
	{
		get { return UsedMs() < msPerFrame; }
	}

	// Meshes are still being set up.
	internal static bool isBusy
	{
		get { return me && me.loaders.Count > 0; }
	}

	internal static void AddTime(float ms)
	{
		UsedMs();
		usedMs += ms;
	}

	static float UsedMs()
	{
		if (usedFrame != Time.frameCount)
		{
			usedFrame = Time.frameCount;
			usedMs = 0;
		}
		return usedMs;
	}

	// A loader whose resource file is loaded: its children get their meshes.
	internal void Add(MeshesLoader loader)
	{
		if (!loaders.Contains(loader))
			loaders.Add(loader);
	}

	internal void Remove(MeshesLoader loader)
	{
		loaders.Remove(loader);
	}

	void Awake()
	{
		me = this;
	}

	void OnDestroy()
	{
		if (me == this)
			me = null;
	}

	// One child a step, while the frame's budget lasts.
	void Update()
	{
		while (loaders.Count > 0 && isHaveTime)
		{
			MeshesLoader loader = loaders[0];
			if (!loader)
			{
				loaders.RemoveAt(0);
				continue;
			}
			nTime.Watch watch = nTime.Cur;
			loader.InitOneChild();
			AddTime(watch.Ms);
			if (loader.isAllInited())
				loaders.Remove(loader);
		}
	}
}
