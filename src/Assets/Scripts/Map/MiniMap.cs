/*
 * Runs the minimap canvas each frame. It hides the minimap when a blocking UI state is open or the
 * player is dead, and moves it to a corner when touch controls exist. It then places the canvas
 * either on a MiniMapPosInVR anchor found under the current control or by the general VR
 * placement. After placement it passes the input and control to the child renderer and scales the
 * health bar by the control's live value. Every 30 frames it rebuilds a right-side list of ammo
 * panels, which UpRightPanel and Get share through the panels list. Awake must run first, because
 * it caches the sizes, canvas and rects that LateUpdate reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MiniMap : MonoBehaviour {

    public RectTransform liveBar;
    /// <summary>
    /// Full size of liveBar, captured once in Awake; LateUpdate always scales x from this copy, so
    /// the shrink never compounds across frames.
    /// </summary>
    Vector2 liveBarInitSize;

    internal MiniMap_Render render;
    public Image rightPanel;
    /// <summary>
    /// Frame countdown for UpRightPanel; the panel list is refreshed only when it reaches zero or
    /// below, then it is reset to 30.
    /// </summary>
    int lastUpRightPanel;

    RectTransform root;
    RectTransform imgRoot;
    Canvas canvas;

    public bool isIntersect(Vector2 pressPos) {
        return nHelp.isMouseIntersect(root, pressPos);
    }
    public Vector3 rotInVR;
    public Vector3 posInVR;

    void Awake() {
        render = GetComponentInChildren<MiniMap_Render>();
        liveBarInitSize = liveBar.sizeDelta;
        // The rightPanel image stays inactive as a template; Get clones it and activates only the
        // clones.
        rightPanel.gameObject.SetActive(false);
        gameObject.SetActive(false);
        canvas = GetComponent<Canvas>();

        hVR.ApplyNoZTestMat(transform);
        // root is the first child and imgRoot is the parent rect; LateUpdate positions root
        // relative to imgRoot's height.
        root = transform.GetChild(0).GetComponent<RectTransform>();
        imgRoot = transform.parent.GetComponent<RectTransform>();

        gameObject.SetActive(true);
        render.Init(true, false);
    }

    Control lastControl;
    MiniMapPosInVR miniMapPosInVr;
    void LateUpdate() {
        InputControl input = InputControl.GetFirstUser();

        UpVisible(input);

        if (Touchs.instanceCount > 0) {
            Vector2 pos = root.anchoredPosition;

            float scale = root.transform.localScale.x;
            // Example: scale 1, not widescreen, imgRoot height 1080 gives root at (25, 880);
            // widescreen gives x = -20.
            pos.x = SettingsResolution.isWideScreen ? -20 * scale : 25 * scale;
            float h = imgRoot.sizeDelta.y;
            pos.y = h - (200 * scale);

            root.anchoredPosition = pos;
        } else {
            root.anchoredPosition = Vector2.zero;
        }

        if (!input) {
            return;
        }
        Control now = input ? input.currentOrParent : null;

        // The anchor lookup runs only when the control changes, so GetComponentInChildren is not
        // called every frame; a stale anchor after a null control is unused because the method
        // returns below.
        if (lastControl != now) {
            lastControl = now;
            if (lastControl) {
                miniMapPosInVr = lastControl.GetComponentInChildren<MiniMapPosInVR>();
            }
        }

        if (!now) {
            return;
        }

        // In first-person VR with an anchor, the canvas is parented to it at identity rotation and
        // miniMapOffset. Otherwise hVR places it, and the inspector offsets rotInVR and posInVR
        // are added on top in VR.
        if (miniMapPosInVr && hVR.isVrNoVirtualScreen && Cam.me.isFirstPerson) {
            if (canvas.transform.parent != miniMapPosInVr.transform) {
                canvas.transform.SetParent(miniMapPosInVr.transform);
            }
            canvas.transform.localRotation = Quaternion.identity;
            canvas.transform.localPosition = miniMapPosInVr.miniMapOffset;
        } else {
            hVR.UpToVr(canvas);
            if (hVR.isVrNoVirtualScreen) {
                canvas.transform.localRotation *= Quaternion.Euler(rotInVR);
                canvas.transform.localPosition += posInVR;
            }
        }

        render.mLateUpdate(input, lastControl);

        if (input.current != null) {
            Vector2 liveBarNowSize = liveBarInitSize;
            // live is read as a percentage: live 50 makes the bar half its initial width.
            liveBarNowSize.x *= ((float)input.current.live) / 100f;
            liveBar.sizeDelta = liveBarNowSize;
        }

        UpRightPanel();
    }
    internal static bool isNeedHide(InputControl input) {
        bool isHide = false;
        isHide |= WeaponeSelect.isStartSelect || MenuEsc.me || CarGarageUI.createdCount > 0 || TouchsEdit.isOpen || FadeUI.fadeState != FadeUI.FadeState.Unfaded || FlyCamera.me || Nuligine.me.isPaused || NetUI_PlayersList.me || !SettingsValues.User.ShowGui.isVisibleGui || DisableGameUI.CountCreated > 0 || Ads.isNeedHideTouches;
        if (input) {
            PlayerControl c = input.currentPlayer;
            if (c && c.isDead) {
                isHide = true;
            }
        }
        return isHide;
    }

    void UpVisible(InputControl input) {
        root.gameObject.SetActive(!isNeedHide(input));
    }

    void UpRightPanel() {

        lastUpRightPanel--;
        if (lastUpRightPanel > 0) { return; }
        lastUpRightPanel = 30;

        int timeUp = (int)nTime.Ms;

        float y = 0;
        // Only weapons not in the excluded type list and with ammo above zero get a panel; each
        // panel is stamped with this pass's timeUp.
        for (int i = 0; i < lastControl.weapones.Count; i++) {
            Weapone w = lastControl.weapones[i];

            System.Type wType = w.GetType();
            if (
                wType != typeof(PlayerWeaponeHand) &&
                wType != typeof(PlayerWeaponePistol) &&
                wType != typeof(PlayerWeaponeAk47) &&
                wType != typeof(PlayerWeaponeUzi) &&
                wType != typeof(PlayerWeaponeBomb) &&
                wType != typeof(Chainsaw) &&
                wType != typeof(PlayerWeaponeM4A1) &&
                wType != typeof(PlayerWeaponeMP5) &&
                wType != typeof(PlayerWeaponeDeagle) &&
                wType != typeof(PlayerWeaponeFamas) &&
                wType != typeof(PlayerWeaponeBison) &&
                wType != typeof(PlayerWeaponeUsp) &&

                w.totalBulletsCount > 0
                ) {
                RightPanel p = Get(w);
                p.text.text = w.totalBulletsCount + " " + LocalizationManager.me.KeyToString(w.iconText);
                p.timeUp = timeUp;

                RectTransform pRect = p.img.rectTransform;
                pRect.anchoredPosition = new Vector2(pRect.anchoredPosition.x, y);
                // Panels stack by accumulated height: the first sits at y 0, and the next at the
                // first panel's height.
                y += pRect.rect.height;
            }
        }

        // Убрать сразу уходящих
        for (int i = 0; i < panels.Count; i++) {
            // A panel without this pass's stamp belongs to a weapon not listed now, so it is
            // destroyed. i-- keeps the index right after RemoveAt.
            if (panels[i].timeUp != timeUp) {
                panels[i].DestroyIt();
                panels.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Finds the panel for a weapon by reference; on a miss it clones the template under the same
    /// parent with the template's global transform and the weapon's icon.
    /// </summary>
    RightPanel Get(Weapone w) {
        for (int i = 0; i < panels.Count; i++) {
            if (panels[i].w == w) {
                return panels[i];
            }
        }

        RightPanel p = new RightPanel();
        p.img = Instantiate(rightPanel);
        p.img.transform.SetParent(rightPanel.transform.parent);
        nHelp.SetGlobalTr(p.img.transform, nHelp.GetGlobalTr(rightPanel.transform));
        p.img.gameObject.SetActive(true);
        p.img.sprite = w.iconSprite;
        p.text = p.img.GetComponentInChildren<Text>();
        p.w = w;
        panels.Add(p);
        return p;
    }

    List<RightPanel> panels = new List<RightPanel>();

    /// <summary>
    /// Per-weapon UI entry; timeUp is the nTime.Ms stamp of the last refresh that kept it.
    /// </summary>
    class RightPanel {
        internal Weapone w;
        internal Image img;
        internal Text text;

        internal int timeUp;

        public void DestroyIt() {
            Destroy(img.gameObject);
            img = null;
            text = null;
            w = null;
        }
    }
}
