// Stand-in for UnityEngine's RemoteSettings: a flat JSON object read from <AppContext.BaseDirectory>/Resources/RemoteSettings.json.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class RemoteSettings
	{
		static JObject values;

		/// <summary>
		/// Parsed once on first use and kept until ForceUpdate, where Unity fetches these values
		/// from its Remote Settings service.
		/// </summary>
		static JObject Values => values ?? (values = Read());

		static JObject Read()
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", "RemoteSettings.json");
			return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
		}

		// Reads the file again.
		public static void ForceUpdate() => values = Read();

		public static bool HasKey(string key) => Values[key] != null;
		public static int GetInt(string key, int defaultValue = 0) => Values[key] is JToken v ? v.Value<int>() : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Values[key] is JToken v ? v.Type == JTokenType.String ? (string)v : v.ToString(Newtonsoft.Json.Formatting.None) : defaultValue;
		public static bool GetBool(string key, bool defaultValue = false) => Values[key] is JToken v ? v.Value<bool>() : defaultValue;
	}
}
