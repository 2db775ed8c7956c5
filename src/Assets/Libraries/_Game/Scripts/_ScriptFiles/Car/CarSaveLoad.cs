/*
 * Persists a car's state as XML in PlayerPrefs, under a key made of a fixed prefix plus the car's
 * prefab name. Saving builds a root element through doc.Add("CarMat") and stores the name in it.
 * Every SaveLoad component under the car, inactive ones included, then writes into that element.
 * Loading hands the document's first element back to the same components in read mode, then
 * refreshes the paint preview. A missing key, an empty value or unparsable text ends as an empty
 * document rather than an exception.
 */
using System;
using System.Xml;
using UnityEngine;

public class CarSaveLoad : MonoBehaviour
{
	public CarControl car;

	static string savePrefix = "CarSaved_";

	internal XmlDocument SaveXml()
    {
		XmlDocument doc = new XmlDocument();
		XmlElement rootElement = doc.Add("CarMat");
		rootElement.SetString("Name", car.prefabName);
		SaveLoad[] list = car.GetComponentsInChildren<SaveLoad>(true);
		foreach (SaveLoad sl in list)
		{
			sl.SaveLoad(rootElement, true);
		}
		return doc;
	}

	internal void Save()
	{
		// PlayerPrefs.Save writes to disk right away instead of waiting for the application to
		// quit.
		PlayerPrefs.SetString(savePrefix + car.prefabName, SaveXml().OuterXml);
		PlayerPrefs.Save();
	}

	internal void Load(XmlDocument doc = null)
    {

		if (doc == null)
		{
			doc = TryToLoadXML(savePrefix + car.prefabName);
		}
		// The first child must be an element, as SaveXml writes it; an empty document from a
		// failed load has none and takes the doc.Get fallback instead.
		XmlElement rootElement = doc.FirstChild != null ? (XmlElement)doc.FirstChild : doc.Get("nope");
		SaveLoad[] list = car.GetComponentsInChildren<SaveLoad>(true);
		foreach(SaveLoad sl in list)
        {
			sl.SaveLoad(rootElement, false);
        }
		if(car.paintItems)
        {
			car.paintItems.UpImage();
        }
	}

	public void LoadXml(string xmlData)
    {
		XmlDocument xml = new XmlDocument();
		// With XmlResolver set to null, external entities and DTDs are not fetched while parsing.
		xml.XmlResolver = null;
		try
		{
			if (!string.IsNullOrEmpty(xmlData))
				xml.LoadXml(xmlData);
		}
		catch(Exception e)
        {
			xml = new XmlDocument();
			Debug.Log("Fail to Load xml " + e + " xmlData " + xmlData);
        }
		Load(xml);
	}

	static XmlDocument TryToLoadXML(string key)
    {
		try
		{
			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			string saved = String.Empty;
			if (PlayerPrefs.HasKey(key))
			{
				saved = PlayerPrefs.GetString(key);
			}
			if (saved.Length > 0)
			{
				try
				{
					xml.LoadXml(saved);
					return xml;
				}
				catch
				{
					Debug.LogWarning("Fail to load saves from Xml ");
					return new XmlDocument();
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log("Fail to Load xml " + e);
		}
		return new XmlDocument(); 
	}

	public static string GetXmlForCar(string fileName)
    {
		string key = savePrefix + fileName;
		if (PlayerPrefs.HasKey(key))
			return TryToLoadXML(key).OuterXml;
		return String.Empty;
	}
}
