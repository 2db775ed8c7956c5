// Stand-in for UnityEngine's JsonUtility: Newtonsoft.Json with Unity's rules (public and [SerializeField] fields, no properties).
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityFieldsResolver(),
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint) =>
			obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

		public static T FromJson<T>(string json) =>
			string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, Settings);
	}

	// Fields only: public or [SerializeField], not static, readonly, [NonSerialized] or engine objects.
	class UnityFieldsResolver : DefaultContractResolver
	{
		/// <summary>
		/// Unlike Unity, a field's class needs no [Serializable] attribute here, and fields holding
		/// engine objects are left out rather than written as instance ids.
		/// </summary>
		protected override List<MemberInfo> GetSerializableMembers(Type type)
		{
			var list = new List<MemberInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized
						&& !typeof(Object).IsAssignableFrom(f.FieldType))
						list.Add(f);
			return list;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty p = base.CreateProperty(member, memberSerialization);
			p.Readable = p.Writable = true;
			return p;
		}
	}
}
