/*
 * Shows a race time split into whole and fractional parts, on a canvas kept set up for VR through
 * hVR each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceTimeUI : MonoBehaviour {

	internal InputControl input;
	public Text time;
	public Text time_ms;

	private Canvas canvas;
	
	private void Awake() {
		canvas = GetComponent<Canvas>();
		hVR.ApplyNoZTestMat(transform);
	}

	private void Update() {
		hVR.UpToVr(canvas);
	}

	internal void SetTime(float setTime) {
		// The invariant culture guarantees a dot separator. Example: 12.345 shows "12" and ".3";
		// 12 shows "12" and ".0".
		string str = setTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
		int dotIndex = str.IndexOf(".", System.StringComparison.Ordinal);
		if (dotIndex != -1) {
			time.text = str.Substring(0, dotIndex);
			time_ms.text = str.Substring(dotIndex, 2);
		} else {
			time.text = str;
			time_ms.text = ".0";
		}
	}
}
