/*
 * Holds key/value settings received from the server in a static dictionary and serves them through
 * typed getters. SetInitData rebuilds the dictionary from a settings object whose entries each
 * carry a value string under v and a type number under t, then marks the store ready. Until then
 * every getter returns its default and HasKey returns false. Getters also return the default for a
 * missing key and for a key stored under another type, logging the latter case.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class bend_RemoteSettings
{
    internal const string msg_Data = "remote_settgins";

    private struct ValJSon
    {
        public string key;
        public string val;
        public int type;

        /// <summary>
        /// Bools are encoded as "1" or "0", which is the form GetBool tests through intVal.
        /// </summary>
        internal static ValJSon Val(string key, float val)
        {
            return new ValJSon() {key = key, val = val.ToString(), type = (int)ValType.Float};
        }

        internal static ValJSon Val(string key, bool val)
        {
            return new ValJSon() {key = key, val = val ? "1" : "0", type = (int)ValType.Bool};
        }
        

        internal void ToJson(JObject json)
        {
            
        }
    }

    /// <summary>
    /// The numbers match the t field of each received entry; Any is for HasKey lookups that accept
    /// every stored type.
    /// </summary>
    internal enum ValType
    {
        Any = 0,
        Float = 1,
        Int = 2,
        Bool = 3,
        String = 4
    }


    internal class Val
    {
        internal ValType type;
        internal float floatVal;
        internal int intVal;
        internal string strVal;

        /// <summary>
        /// Both numeric forms are parsed from the same string at construction, so the getters only
        /// read the field for the requested type.
        /// </summary>
        public Val(ValType valType, string valStr)
        {
            type = valType;
            strVal = valStr;
            floatVal = valStr.ToFloatSafe();
            intVal = valStr.ToIntFafe();
        }
    }

    internal static Dictionary<string, Val> keyValues = new Dictionary<string, Val>();

    private static bool _isReady;
    internal static bool isReady { get { return _isReady; } }

    internal static bool HasKey(string key, ValType type = ValType.Any)
    {
        if (!isReady)
            return false;

        // With ValType.Any the type check is off and any stored entry counts; with a concrete
        // type, an entry of another type gives false and logs an error.
        return (GetValue(key, type, type != ValType.Any) != null);
    }

    internal static float GetFloat(string key, float dev = 0, bool checkType = true)
    {
        if (!isReady) return dev;
        return GetValue(key, ValType.Float, checkType)?.floatVal ?? dev;
    }

    internal static float GetInt(string key, int dev = 0, bool checkType = true)
    {
        if (!isReady) return dev;
        return GetValue(key, ValType.Int, checkType)?.intVal ?? dev;
    }

    internal static bool GetBool(string key, bool dev = false, bool checkType = true)
    {
        if (!isReady) return dev;
        var val = GetValue(key, ValType.Bool, checkType);
        if (val == null) return dev;
        // Example: a Bool entry received with v "1" returns true; any other stored string returns
        // false.
        return val.intVal == 1;
    }

    internal static string GetString(string key, string dev = "", bool checkType = true)
    {
        if (!isReady) return dev;
        return GetValue(key, ValType.String, checkType)?.strVal ?? dev;
    }

    private static Val GetValue(string key, ValType valType, bool checkType = true)
    {
        Val value;
        bool isKeyAdd = keyValues.TryGetValue(key, out value);
        if (!isKeyAdd)
            return null;

        // Example: a key stored as Float and read through GetBool logs this error and the getter
        // returns its default; with checkType false the entry is returned anyway.
        if(value.type != valType && checkType)
        {
            Debug.LogError("bend_RemoteSettings, Wrong type, key: "+key + " type is: "+value.type+ " but Try Use: "+ valType);
            return null;
            
        }
        return value;
    }

    internal static void TryFindSettings(JObject obj)
    {
        if (obj.ContainsKey("settings"))
        {
            SetInitData(obj["settings"] as JObject);
        }
    }

    internal static void SetInitData(JObject json)
    {
		string jsonStr = string.Empty;
        try
        {
            // The dictionary is cleared first, so settings absent from the new object are dropped.
            // If parsing fails partway, the dictionary holds only what was added and isReady keeps
            // its previous value.
            keyValues.Clear();
            jsonStr = (string)json["v"];

            for (JToken jToken = json.First; jToken != null; jToken = jToken.Next)
            {
                string key = jToken.Path;
                // An entry named t is skipped.
                if(key=="t") continue;
                try
                {
                    string valString = (string)jToken.First["v"];
                    ValType valType = (ValType)(int)jToken.First["t"];

                    // A duplicate key throws on Add and is caught below, so the first value is
                    // kept.
                    keyValues.Add(key, new Val(valType, valString));
                }
                catch (System.Exception er)
                {
                    Debug.LogError("Fail to add key value in to bend_RemoteSettings.Json, key: "+key + " json: "+jToken.ToString() + " err: "+er);
                }
            }
            // The store is marked ready even when some entries failed to parse.
            _isReady = true;
        }
        catch (System.Exception er)
        {
           Debug.LogError("Fail to parce RemoteSettiongs, er: " + er+" \n jsonStr: \n"+ jsonStr);
        }
    }
}
