/*
 * Destroys its GameObject on Awake, except in the editor or a development build.
 */
using UnityEngine;

public class RemoveIfNotEditor : MonoBehaviour {

    private void Awake() {
        if (!Application.isEditor && !Debug.isDebugBuild) {
            Destroy (gameObject);
        }
    }
}
