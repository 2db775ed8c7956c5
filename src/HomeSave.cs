/*
 * Keeps a save slot in PlayerPrefs keyed by the home's position on a 300-unit grid, and can read
 * it back as XML. Enabled instances are registered in a static list that LoadAll walks.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using UnityEngine;


 public class HomeSave : MonoBehaviour {
	List<CarData> need_load_cars = new List<CarData>();
	
	static List<HomeSave> arr = new List<HomeSave>();
	
	private class CarData {
		public string name;
		public Vector3 pos;
		public Quaternion rot;
		public XmlElement info;
	}
	
	/// <summary>
	/// The int cast truncates toward zero. x 650 and z -310 give the key "Save_Home_x_2_z_-1".
	/// Homes in the same cell share a key.
	/// </summary>
	string GetNameForSaveOrLoad() {
		int x = (int)(transform.position.x / 300);
		int z = (int)(transform.position.z / 300);
		return "Save_Home_x_"+x+"_z_"+z;
	}
	
	void OnEnable() {
		nHelp.AddIfNotExits(arr, this);
	}
	
	void OnDisable() {
		arr.Remove(this);
	}
	
	internal void Save() {
		
	}
	
	public static void LoadAll() {
		foreach (HomeSave save in arr) {
			save.Load();
		}
	}
	
	void Load() {
	}
	
	/// <summary>
	/// Returns the first child of the stored XML, or null for an empty string or a parse failure.
	/// If that first child is not an element, the cast throws and the inner catch also returns
	/// null. XmlResolver is null, so no external resources are fetched.
	/// </summary>
	XmlElement TryToLoadXML() {
		try {
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			string editString = GetDataString();
			if ( editString.Length > 0 ) {
				try {
					xmlDoc.LoadXml(editString);
					return (XmlElement)xmlDoc.FirstChild;
				}
				catch {
					Debug.LogWarning("Fail to load saves from Xml ");
				}
			}
		}
		catch (Exception e) {
			Console.WriteLine("Fail to Load xml "+e);
		}
		return null;
	}
	
	string GetDataString() {
		if ( !PlayerPrefs.HasKey(GetNameForSaveOrLoad()) )
			return "";
		return PlayerPrefs.GetString(GetNameForSaveOrLoad());
	}
	
	void SetDataString(string str) {
		PlayerPrefs.SetString( GetNameForSaveOrLoad(), str );
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Returns the first door in GarageDoor.arr order within 80 units, not the nearest one.
	/// </summary>
	GarageDoor GetNearGarage() {
		Vector3 pos = transform.position;
		for (int i=0; i<GarageDoor.arr.Count; i++) {
			GarageDoor garage = GarageDoor.arr[i];
			if ( (pos - garage.transform.position).magnitude < 80 ) {
				return garage;
			}
		}
		return null;
	}
}
