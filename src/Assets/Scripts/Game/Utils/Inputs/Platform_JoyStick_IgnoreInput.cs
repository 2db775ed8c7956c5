/*
 * Keeps the static isIgnoreInput flag true while at least one instance is enabled, registering on
 * enable and removing on disable or destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class JoyStick_IgnoreInput:MonoBehaviour {
	static internal bool isIgnoreInput;
	static List<JoyStick_IgnoreInput> instances = new List<JoyStick_IgnoreInput>();
	void OnEnable() {
		nHelp.AddIfNotExits(instances, this);
		isIgnoreInput =  nHelp.NotEmpty(instances);
	}	
	void OnDisable() {
		instances.Remove(this);
		isIgnoreInput = nHelp.NotEmpty(instances);
	}
	void OnDestroy() {
		OnDisable();
	}
}
