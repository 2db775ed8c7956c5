/*
 * Records the time spent in one place of the game with its average fps, maps it to short JSON
 * fields, and merges consecutive records for the same place. msg_Where and msg_Event are the t
 * values bend_Client puts on queued stat messages.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System;

public class bend_SessionWhere {
    public const string msg_Where = "stat_where";
    public const string msg_Event = "stat_event";
    public int id { get; set; }
    public int session_id { get; set; }
    public DateTime time { get; set; }
    public bool online { get; set; }
    public string name;
    public string info;
    public string car;
    public int name_id { get; set; }
    public float sec { get; set; }
    public float fps_float;
    public int fps { get; set; }

    public bend_SessionWhere Clone()
    {
        return new bend_SessionWhere() {online = online, name = name, info = info, car = car, sec = sec, fps_float = fps_float , fps = fps};
    }

    internal void ToJson(JObject json)
    {
        json["on"] = online;
        json["nm"] = name;
        json["in"] = info;
        json["cr"] = car;
        json["sc"] = sec;
        json["fp"] = fps_float;
    }

    internal void FromJson(JObject json)
    {
        online = (bool)json["on"];
        name = (string)json["nm"];
        info = (string)json["in"];
        car = (string)json["cr"];
        sec = (float)json["sc"];
        fps_float = (float)json["fp"];
        // The integer fps is the fractional value truncated.
        fps = (int)fps_float;
    }

    /// <summary>
    /// Merges when online and name match, ignoring info and car, and makes fps the time-weighted
    /// average. Example: sec 10 at 60 fps plus cur at 5 sec and 30 fps gives cC 10/15, fps_float 50
    /// and sec 15. With sec of 1 or less, the incoming fps replaces the old one.
    /// </summary>
    public bool TryAddTime(bend_SessionWhere cur)
    {
        if(online==cur.online && name==cur.name)
        {
            if(sec>1)
            {
                float cC = sec/(sec + cur.sec);
                fps_float = fps_float * cC + cur.fps_float * ( 1 -cC);
            }
            else
            {
                fps_float = cur.fps_float;
            }
            
            fps = (int)fps_float;

            sec += cur.sec;
            return true;
        }
        return false;
    }
}
