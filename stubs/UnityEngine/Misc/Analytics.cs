// Stand-in for UnityEngine.Analytics: custom events go to the log as one line.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string data = eventData == null ? "" : string.Join(", ", eventData.Select(kv => kv.Key + "=" + System.Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture)));
			Debug.Log("Analytics.CustomEvent " + customEventName + " {" + data + "}");
			// Always returns Ok, unlike Unity, whose result can report a failure.
			return AnalyticsResult.Ok;
		}
	}
}
