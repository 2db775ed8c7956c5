/*
 * Holds the Resources folder prefix that saved skin names are appended to.
 */
using UnityEngine;

[System.Serializable]
public class PlayerSavedSkins
{
	internal const string loadResources = "HumanSkins/";
}
