// Stand-in for UnityEngine's PlayerPrefs: kept in memory, saved to <persistentDataPath>/PlayerPrefs.txt.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// One line per key: key<TAB>i|f|s<TAB>value, with \ tab and line breaks escaped.
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		static string loadedFrom;
		static readonly object sync = new object();

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

		static Dictionary<string, object> Values
		{
			get
			{
				string file = FilePath;
				if (loadedFrom == file) return values;
				loadedFrom = file;
				values.Clear();
				if (!File.Exists(file)) return values;
				foreach (string line in File.ReadAllLines(file))
				{
					string[] p = line.Split('\t');
					if (p.Length != 3) continue;
					string key = Unescape(p[0]), v = Unescape(p[2]);
					if (p[1] == "i") values[key] = int.Parse(v, CultureInfo.InvariantCulture);
					else if (p[1] == "f") values[key] = float.Parse(v, CultureInfo.InvariantCulture);
					else values[key] = v;
				}
				return values;
			}
		}

		public static bool HasKey(string key) { lock (sync) return Values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { lock (sync) return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { lock (sync) return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { lock (sync) return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");

		public static void DeleteKey(string key) { lock (sync) { Values.Remove(key); Write(); } }
		public static void DeleteAll() { lock (sync) { Values.Clear(); Write(); } }
		public static void Save() { lock (sync) Write(); }

		/// <summary>
		/// Rewrites the whole file on every set or delete, whereas Unity keeps changes in memory
		/// until Save or quit.
		/// </summary>
		static void Set(string key, object value) { lock (sync) { Values[key] = value; Write(); } }

		static void Write()
		{
			var sb = new StringBuilder();
			foreach (var kv in Values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : kv.Value is int i ? i.ToString(CultureInfo.InvariantCulture) : (string)kv.Value;
				sb.Append(Escape(kv.Key)).Append('\t').Append(type).Append('\t').Append(Escape(v)).Append('\n');
			}
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, sb.ToString());
		}

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

		static string Unescape(string s)
		{
			var sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					c = s[++i];
					c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
