/*
 * A phone overlay that switches between a home screen and one active app. It tracks curApp,
 * forwards Back presses to that app, and takes the background colour from the app's current
 * screen. Each frame it eases the phone's scale toward 1 for full-screen screens and 0.85
 * otherwise. Show creates the phone on first use and keeps it in the static me.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamePhone : MonoBehaviour {

    internal static GamePhone me;

    public GameObject homeRoot;
    public GameObject appsRoot;

    public Image screenBackGround;
    Color scneenDefColor;

    public GamePhone_App curApp;


    public RectTransformSize rectSize;
    public GamePhone_App mapApp;

    internal bool isHomeScreen { get { return homeRoot.activeSelf; } }

    void OnEnable() {
        me = this;
    }

    void Awake() {
        scneenDefColor = screenBackGround.color;

        PressHome();
        rectSize.SetMulScale(0.3f);
    }

    void OnDisable() {
        PressHome();
        curApp = null;
    }

    public void PressHome() {
        Debug.Log("Home");
        if (curApp) curApp.gameObject.SetActive(false);
        homeRoot.gameObject.SetActive(true);
        appsRoot.gameObject.SetActive(false);
        UpScreenColor();
    }

    public void PressBack() {
        Debug.Log("Back");
        if (!curApp) return;

        // If the app cannot pop a sub-screen, the phone returns home. If the app was hidden by
        // PressHome, Back reopens it.
        if (curApp.gameObject.activeSelf && !curApp.BackPressed(this))
            PressHome();
        else if (!curApp.gameObject.activeSelf) AppPressed(curApp);

        UpScreenColor();
    }

    public void AppPressed(GamePhone_App appGameObject) {
        Debug.Log("Application start: " + appGameObject.name);

        homeRoot.gameObject.SetActive(false);
        appsRoot.gameObject.SetActive(true);
        if (curApp && curApp != appGameObject) curApp.gameObject.SetActive(false);
        curApp = appGameObject;
        curApp.gameObject.SetActive(true);

        UpScreenColor();
    }

    internal void UpScreenColor() {
        if (curApp && curApp.gameObject.activeSelf && curApp.curScreen) {
            screenBackGround.color = curApp.curScreen.GetBackGroundColor(this);
        } else {
            screenBackGround.color = scneenDefColor;
        }
    }

    public void PressClose() {
        gameObject.SetActive(false);
    }

    private void Update() {
        float curScale = rectSize.mulScale;
        // 1 when the app's current screen requests full screen, otherwise 0.85. FloatStep moves
        // the scale toward that target in 0.02 steps.
        float toScale = !isHomeScreen && curApp && curApp.curScreen && curApp.curScreen.isFullScreenRequred ? 1f : 0.85f;

        toScale = nuBase.FloatStep(curScale, toScale, 0.02f, 0.02f);

        rectSize.SetMulScale(toScale);
    }

    /// <summary>
    /// Instantiates the phone prefab into the game UI on the first call, stretched to fill it.
    /// </summary>
    public static void Show() {
        if (!me) {
            me = Instantiate(Nuligine.me.ui.gamePhone, GameUI.me.rectUI);
            nHelp.FillFull(me.GetComponent<RectTransform>());
        }

        me.gameObject.SetActive(true);
    }

    public void ShowMenuEsc() {
        MenuEsc.OpenIt();
    }

    /// <summary>
    /// Returns whether a visible phone was hidden.
    /// </summary>
    public static bool Hide() {
        if (me && me.gameObject.activeSelf) {
            me.gameObject.SetActive(false);
            return true;
        } else {
            return false;
        }
    }


}
