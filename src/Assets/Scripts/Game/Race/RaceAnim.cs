/*
 * Relays the two public entry points of a race animation object to the callbacks set by
 * RaceSettings. Finish passes the stored input and destroys the object. Each frame the child
 * canvas is kept set up for VR through hVR.
 */
using UnityEngine;

public class RaceAnim : MonoBehaviour {

	internal InputControl input;
	internal CallBack StartLoadCallBack;
	internal CallBackInput FinishAnimCallBack;
	private Canvas canvas;
	public Localize winText;
	public Localize loseText;

	internal delegate void CallBack();
	internal delegate void CallBackInput(InputControl input);

	private void Awake() {
		canvas = GetComponentInChildren<Canvas>();
		hVR.ApplyNoZTestMat(transform);
	}

	private void Update() {
		hVR.UpToVr(canvas);
	}

	public void StartLoadLevel() {
		if (StartLoadCallBack != null) {
			StartLoadCallBack();
		}
	}

	public void Finish() {
		if (FinishAnimCallBack != null) {
			FinishAnimCallBack(input);
		}
		// Destroyed after the callback runs, so each instance finishes only once.
		Destroy(gameObject);
	}
}
