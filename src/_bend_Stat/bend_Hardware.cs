/*
 * Describes the device hardware and caches the server-assigned hardware ID in PlayerPrefs under
 * hard_json. Init reads live values from SystemInfo and the resolution settings, InitAndWrite and
 * Read map them to short JSON keys, and isSame compares two records field by field. GetClientSaved
 * returns the saved record only while it still matches the current device. ReceiveID rewrites or
 * deletes that record when the server confirms or rejects the hardware, which decides whether a
 * session begin sends only an ID or the full description.
 */
using UnityEngine;
using LiteDB;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;

public class bend_Hardware  {
    public int ID { get; set; }
	public string uid { get; set; }
	public int user_create { get; set; }
    public DateTime created { get; set; }

    public string name { get; set; }
	public string platform { get; set; }

    public string cpu { get; set; }
	public int ram { get; set; }
	public int cpu_Count { get; set; }
	public int cpu_Frequency { get; set; }
    public string gpu { get; set; }
	public string gpu_Type { get; set; }
	public string gpu_Vendor { get; set; }
	public string gpu_Version { get; set; }
	public int gpu_Memory { get; set; }
	public short screenW { get; set; }
	public short screenH { get; set; }

	internal void Init()
	{
		platform	= Application.platform.ToString();
        name        = SystemInfo.deviceModel;
		
		cpu_Count	= SystemInfo.processorCount;
		cpu_Frequency=	SystemInfo.processorFrequency;
		cpu			= SystemInfo.processorType;
        ram         = SystemInfo.systemMemorySize;

        gpu         = SystemInfo.graphicsDeviceName;
		gpu_Type	= SystemInfo.graphicsDeviceType.ToString();
		gpu_Vendor	= SystemInfo.graphicsDeviceVendor;
		gpu_Version	= SystemInfo.graphicsDeviceVersion;
		gpu_Memory	= SystemInfo.graphicsMemorySize;
		
		// In the editor the screen size is fixed at 1920x1080 instead of being read from the
		// resolution settings.
		if(Application.isEditor)
        {
			screenW = 1920;		
             screenH = 1080;		
			return;
		}
		
		SettingsResolution.CheckResolution();		
		screenW = (short)SettingsResolution.defW;		
		screenH = (short)SettingsResolution.defH;
    }

	/// <summary>
	/// ID, uid, user_create and created are not compared. With isNeedInit this object is first
	/// overwritten with live device values, so the call compares the current device against w.
	/// </summary>
	public bool isSame(bend_Hardware w, bool isNeedInit=true)
	{
		if(isNeedInit) Init();
		if(name != w.name) return false;
		if(platform != w.platform) return false;
		
		if(screenW != w.screenW) return false;
		if(screenH != w.screenH) return false;
		if(cpu_Count != w.cpu_Count) return false;
		if(cpu_Frequency != w.cpu_Frequency) return false;
		if(cpu != w.cpu) return false;
		if(ram != w.ram) return false;
		if(gpu != w.gpu) return false;
		if(gpu_Type != w.gpu_Type) return false;
		if(gpu_Vendor != w.gpu_Vendor) return false;
		if(gpu_Version != w.gpu_Version) return false;
		if(gpu_Memory != w.gpu_Memory) return false;

		return true;
	}

	internal void InitAndWrite(JObject w, bool write_id=false)
	{
		Init();
		w["h_n"] = name;
		w["h_p"] = platform;
		w["hg_n"] = gpu;
		w["hg_t"] = gpu_Type;
		w["hg_v"] = gpu_Vendor;
		w["hg_s"] = gpu_Version;
		w["hg_m"] = gpu_Memory;
		w["hc_t"] = cpu;
		w["hc_c"] = cpu_Count;
		w["hc_f"] = cpu_Frequency;
		w["hc_m"] = ram;
		w["h_w"] = screenW;
		w["h_h"] = screenH;
		// The ID and uid are written only for the locally saved record; session requests send them
		// under hard_id and hard_uid instead.
		if(write_id) w["h_id"] = ID;
		if(write_id) w["h_uid"] = uid;
	}

	internal void Read(JObject r)
	{
		name = (string)r["h_n"];
		platform = (string)r["h_p"];
		gpu = (string)r["hg_n"];
		gpu_Type = (string)r["hg_t"];
		gpu_Vendor = (string)r["hg_v"];
		gpu_Version = (string)r["hg_s"];
		gpu_Memory = (int)r["hg_m"];
		cpu = (string)r["hc_t"];
		cpu_Count = (int)r["hc_c"];
		cpu_Frequency = (int)r["hc_f"];
		ram = (int)r["hc_m"];
		screenW = (short)r["h_w"];
		screenH = (short)r["h_h"];
		// ID and uid are read only when present, so a record without them keeps the default
		// values.
		if(r.ContainsKey("h_id"))
		{
			ID = (int)r["h_id"];
			uid = (string)r["h_uid"];
		}
	}

	public static bend_Hardware GetClientSaved()
	{
		string jsonStr = PlayerPrefs.GetString("hard_json");
		if(string.IsNullOrEmpty(jsonStr) ) return null;
		bend_Hardware hardware = new bend_Hardware();
		try{
			JObject loadedJson = JObject.Parse(jsonStr);
			hardware.Read(loadedJson);
			// isSame's Init refills cur from the live device, so this compares the current
			// hardware with the saved record. Any changed field, such as a new screen size,
			// discards the saved record and the full description is sent again.
			bend_Hardware cur = new bend_Hardware();
			cur.Read(loadedJson);
			if(!cur.isSame(hardware)) return null;
		}
		catch(System.Exception er)
		{
			if(bend.isLog(bend.LogType.Exception)) Debug.LogError("Fail To load json or check same, err: "+er + ", \n json: "+ jsonStr);
			return null;
		}
		return hardware;
	}

    public static void ReceiveID(int id, string uid)
    {
        // Zero deletes the saved record; c_BeginSession_Result uses this when the server asks for
        // the hardware again.
        if(id==0)
		{
			Debug.Log("Delete Saved Hardware ID");
			PlayerPrefs.DeleteKey("hard_json");
			PlayerPrefs.Save();
			return;
		}

		bend_Hardware c = GetClientSaved();
		// Nothing is written when the saved record already holds this ID and uid.
		if(c!=null && c.ID==id && c.uid==uid) return;
		
		bend_Hardware hardware = new bend_Hardware();
		hardware.ID = id;
		hardware.uid = uid;
		try{
			JObject json = new JObject();
			// The saved copy takes the current device values with the new ID and uid, so
			// GetClientSaved matches it until the hardware changes.
			hardware.InitAndWrite(json, true);
			PlayerPrefs.SetString("hard_json", json.ToString(Formatting.Indented));
			PlayerPrefs.Save();
			if(bend.isLog(bend.LogType.Warning)) Debug.Log("[C] Saved new Hardware id: "+id+" uid "+uid);
		}
		catch (System.Exception er)
		{
			if(bend.isLog(bend.LogType.Exception)) Debug.LogError("Fail to save Hardware json to player prefs, ex: "+er);
		}
		
    }

}
