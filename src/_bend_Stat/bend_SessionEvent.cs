/*
 * Maps a stats event of group, key and value strings to and from the g, k and v JSON fields, and
 * lets repeated identical events merge into one record with a count.
 */
using Newtonsoft.Json.Linq;
using System;

public class bend_SessionEvent {
	public int id { get; set; }
    public int session_id { get; set; }
    public DateTime time { get; set; }

    public int group_id { get; set; }
    public int key_id { get; set; }
    public int value_id { get; set; }
    public int count { get; set; }

	public string groupTxt;
    public string keyTxt;
    public string valueTxt;

	/// <summary>
	/// Matches on the three texts only; on a match this record's count grows by one, so the caller
	/// can drop cur.
	/// </summary>
	public  bool AddCountIfSame(bend_SessionEvent cur)
	{
		if(groupTxt==cur.groupTxt && keyTxt==cur.keyTxt && valueTxt==cur.valueTxt)
		{
			count++;
			return true;
		}
		return false;
	}

    internal static void ToJson(JObject json, string group, string key, string val)
    {
        json["g"] = group;
        json["k"] = key;
        json["v"] = val;
    }

    internal void FromJson(JObject json)
    {
        groupTxt = (string)json["g"]; 
        keyTxt = (string)json["k"]; 
        valueTxt = (string)json["v"];
    }
}
