/*
 * Controls the menu's top bar. It tracks the open group in cur, shows that group's title, and
 * shows either a back button or a back-to-game button. SetGropuTxt is the single switch point: it
 * records the previous group as the back target unless the new group replaces it, then hides and
 * notifies the old group, activates the new one and refreshes the title, buttons and main panel.
 * BackPressed first lets the group consume the press, then returns to the remembered group, to the
 * main panel, or to the game when no group was open. Update shifts and animates the bar each
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;


public class MenuTopPanel : MonoBehaviour {

    internal static MenuTopPanel me;
    public Localize cur_gruop_txt;
    public MenuSetTopGroup cur;
    public MenuButton back_button;
    public MenuButton back_to_game;
    public GameObject def_button;
    public RectTransform right_panel;
    public RectTransform eventsButton;
    public GameObject mainPanel;
    Vector2 rpanel_pos;

    /// <summary>
    /// Sets the static instance in the constructor, so me points to the most recently constructed
    /// panel.
    /// </summary>
    MenuTopPanel() { me = this; }

    UnityEngine.UI.Image backToGameImg;

    void OnEnable() {
        // Skipped until Start has run, because Start does the first reset itself.
        if (wasStart) {
            SetGropuTxt(def_button.GetComponent<MenuSetTopGroup>(), true);
        }
    }

    public RectTransform coins;
    public Text diamondsTxt;
    public Image shopImg;
    public GameObject root;
    Vector2 coinsPos;
    TextGenerationSettings generationSettings;
    TextGenerator textGen;

    void Awake() {
        textGen = new TextGenerator();
        // Text layout settings are captured once from the rect size at Awake; later resizes do not
        // change the width measured in Update.
        generationSettings = diamondsTxt.GetGenerationSettings(diamondsTxt.GetComponent<RectTransform>().rect.size);
        coinsPos = coins.anchoredPosition;
        backToGameImg = back_to_game.GetComponent<UnityEngine.UI.Image>();
        back_to_game.canChangeColor = false;
    }

    bool wasStart;

    void Start() {
        wasStart = true;
        SetGropuTxt(def_button.GetComponent<MenuSetTopGroup>(), true);
        rpanel_pos = right_panel.anchoredPosition;
    }

    public void BackPressed() {
        bool wasNullCur = !cur;
        // When backPressed returns false, the group handled the press internally, so only the
        // title and button focus are refreshed.
        if (cur && !cur.backPressed()) {
            UpCurGroupTxt();
            ResetBackButtonSelect();
            return;
        }
        if (cur && cur.wasBeforeThisGropu) {
            SetGropuTxt(cur.wasBeforeThisGropu, false, true);
        } else {
            // Going back with no open group leaves the menu for the game; going back from a group
            // with no back target returns to the main panel.
            if (wasNullCur) {
                BackToGaemPressed();
                return;
            } else {
                SetGropuTxt(null);
            }
        }

        ResetBackButtonSelect();
    }

    void ResetBackButtonSelect() {
        if (back_button.focusManger) {
            back_button.focusManger.curActive = null;
        }
        back_button.isUnderMouseChanget();
    }

    void Update() {
        if (SettingsResolution.isWideScreen) {
            right_panel.anchoredPosition = rpanel_pos;
        } else {
            float plusx = 0;
            // Example: on a narrow screen with the exit button and FPS counter both visible, the
            // right panel moves 265 units left.
            if (Platform.isNeedExitButton()) {
                plusx += 135;
            }
            if (hFPS.isActualyVisible) {
                plusx += 130;
            }
            right_panel.anchoredPosition = rpanel_pos - new Vector2(plusx, 0);
        }
        float speed = 0.5f;

        Color from = new Color(0.2f, 0.25f, 0.27f);
        Color to = new Color(0.39f, 0.5f, 0.53f);

        // perst swings between 0 and 1, with a period of about 1257 ms; at 1 the color equals
        // from, and at 0 it equals to.
        float perst = 0.5f + (Mathf.Sin(nTime.Ms * 0.01f * speed) * 0.5f);
        float mod = 1f - perst;
        Color now = new Color((perst * from.r) + (mod * to.r), (perst * from.g) + (mod * to.g), (perst * from.b) + (mod * to.b));

        shopImg.color = now;
        backToGameImg.color = now;

        float width = textGen.GetPreferredWidth(diamondsTxt.text, generationSettings);
        width *= 2f;
        // The coins block moves left by twice the diamonds text's preferred width, so longer
        // numbers push it further left.
        coins.anchoredPosition = new Vector2(coinsPos.x - width, coinsPos.y);
        
    }

    public void EventsPresssed() {
    }

    public void BackToGaemPressed() {
        MenuEsc.me.BackToGame();
    }

    internal void SetGropuTxt(MenuSetTopGroup set, bool isReset = false, bool isBackPressed = false) {
        // Choosing the current group again does nothing unless isReset is set. On back navigation
        // the target's stored back link is kept.
        if (set == cur && !isReset) {
            return;
        }
        if (set && !isBackPressed) {
            set.wasBeforeThisGropu = null;
            if (cur && !set.isNeedReplaceCurMenu(cur)) {
                set.wasBeforeThisGropu = cur;
            }
        }

        if (cur) {
            // The old group stays visible only when the new group is stacked on it, which means a
            // back target was set and this is not a back press.
            if (isBackPressed || !set || !set.wasBeforeThisGropu) {
                cur.gameObject.SetActive(false);
            }
            
        }

        if (cur && cur != set) {
            cur.ChangeNowActive(false, isBackPressed);
        }
        cur = set;

        if (cur) {
            cur.ChangeNowActive(true, isBackPressed);
        }

        UpCurGroupTxt();
        UpBackButton();

        MenuGroup menu = GetComponentInParent<MenuGroup>();
        // Clearing the group also clears the parent MenuGroup's CurGroup.
        if (menu && !cur) {
            menu.CurGroup = null;
        }

        if (isReset && cur) {
            cur.gameObject.SetActive(true);
        }

        // The main panel shows only when no group is open.
        mainPanel.SetActive(!set);
    }

    internal void UpCurGroupTxt() {
        cur_gruop_txt.text = cur ? cur.GetText() : "";
        root.SetActive(!cur || !cur.hideTopPanel);
    }

    void UpBackButton() {
        // Exactly one of the two buttons is active: back appears when a group is open and does not
        // ask for return-to-game.
        bool isNeedBackButton = cur && !cur.IsIgnoreBackAndShowReturn2Game();
        back_button.gameObject.SetActive(isNeedBackButton);
        back_to_game.gameObject.SetActive(!isNeedBackButton);

    }
    public delegate bool BackCallBack();
}
