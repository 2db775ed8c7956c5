/*
 * Deactivates its GameObject at Start when VR mode is on, and logs the object's name.
 */
using UnityEngine;

public class DisableInVr :MonoBehaviour {

	void Start () {
        if (hVR.isVrMode) {
            gameObject.SetActive(false);
            Debug.Log("Disabled in VR " + name);
        }
	}
}
