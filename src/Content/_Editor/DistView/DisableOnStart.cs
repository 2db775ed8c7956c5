/*
 * At Start turns off one thing, by priority: the UI Graphic if disable_graphisc is set, else the
 * Renderer if disable_only_render is set, else the whole GameObject.
 */
using UnityEngine;

public class DisableOnStart : MonoBehaviour {
    public bool disable_only_render;
    public bool disable_graphisc;

    void Start() {
        if (disable_graphisc)
            GetComponent<UnityEngine.UI.Graphic>().enabled = false;
        else
            if (disable_only_render)
            GetComponent<Renderer>().enabled = false;
        else
            gameObject.SetActive(false);
	}
}
