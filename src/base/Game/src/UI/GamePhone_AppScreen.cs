/*
 * A screen inside a phone app, with a flag asking for full-screen scale and a background colour
 * for the phone.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamePhone_AppScreen : MonoBehaviour {
    public bool isFullScreenRequred = false;

    public GamePhone_App curApp {
        get {
            var app = GetComponent<GamePhone_App>();
            return app ? app : GetComponentInParent<GamePhone_App>(); ;
        }
    }

    /// <summary>
    /// When this screen has its own Image, that image is hidden and its colour is used as the
    /// phone's background. Otherwise the phone keeps its current colour.
    /// </summary>
    internal virtual Color GetBackGroundColor(GamePhone gamePhone) {
        var img = GetComponent<Image>();
        if (!img) {
            return gamePhone.screenBackGround.color;
        } else {
            img.enabled = false;
            return img.color;
        }
    }
}
