/*
 * Sums per-label timings in milliseconds between Start and End. Once a second, a lazily created
 * ProfilerRoot turns these sums into per-frame averages. Only one measurement can be open at a
 * time, because the label and start time are static and the next Start overwrites them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class mProfiler
{
	private static ProfilerRoot root;


	private static string where;
	private static float startTime;
		

	
	internal static void Start(string setWhere)
	{
		where = setWhere;
		startTime = nTime.Ms;


		if (!root)
		{
			var go = new GameObject("Profiler");
			root = go.AddComponent<ProfilerRoot>();
		}
	}

	internal static void End()
	{
		float curTime;

        var times = root.times;
        float dif = nTime.Ms - startTime;

        if (times.TryGetValue(where, out curTime))
        {
            times[where] = curTime + dif;
        }
        else
        {
            times.Add(where, dif);
        }
    }

	private class ProfilerRoot : MonoBehaviour
    {
		float lastUp = nTime.Ms;

        public Dictionary<string, float> times = new Dictionary<string, float>();
        public Dictionary<string, float> result = new Dictionary<string, float>();

		int countUp = 0;
		void LateUpdate()
        {
            if ((nTime.Ms-lastUp)>=1000.0f)
            {
				lastUp = nTime.Ms;
				if (countUp > 0)
				{
					for (int l = 0; l < times.Count; ++l)
					{
						var pair = times.ElementAt(l);
						// For example, 120 ms accumulated over 60 frames stores 2 ms. The sums are
						// then zeroed, but the labels remain.
						result[pair.Key] = pair.Value / (float)countUp;
						times[pair.Key] = 0;
					}
				}
				countUp = 0;
            }
			countUp++;
        }
	}
}
