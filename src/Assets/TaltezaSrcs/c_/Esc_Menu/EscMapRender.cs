/*
 * Runs a pannable, zoomable map view inside the escape menu. Each frame, input from keyboard,
 * mouse, gamepad and touch moves two static values: the camera position and the orthographic size.
 * The position is then clamped and both values are written to the MiniMap_Render camera. Because
 * the values are static, the view carries over between openings, and only the first call to
 * InitPos centres it on the first user. During a drag, the press point and the current pointer are
 * projected onto the y=0 plane from the camera pose saved at press time. A press released without
 * moving far shows, moves or hides the global user point marker.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EscMapRender : MonoBehaviour {
    string Mouse_ScrollWheel = "Mouse ScrollWheel";
    MiniMap_Render render;
    /// <summary>
    /// Static orthographic size. The scroll step clamps it to 120–1100 and UpTouches, which runs
    /// last in each input pass, clamps it to 100–2000. Keyboard and gamepad zoom applied between
    /// the two clamps can therefore leave it anywhere in the wider range.
    /// </summary>
    static float zoom = 600;
    /// <summary>
    /// Static camera position. Input changes only x and z, so the camera height stays at 100.
    /// </summary>
    static Vector3 menuCamPos = new Vector3(0,100, 0);
    bool isMouseStart = false;
    /// <summary>
    /// Marks a press that can still count as a tap. SetStartPress sets it from whether the press
    /// began that frame. It is cleared once the pointer travels more than
    /// MenuSroll_Area.distInPixelsForStartScroll pixels or a pinch occurs.
    /// </summary>
    bool pressNotMoveFarAfterPress = false;
    Vector3 posWhenPress;
    Vector3 camPosWhenPress;
    Vector2 mousePosWhenPress;
    /// <summary>
    /// Camera pose at press time. During a drag, PressPosToWorld projects from this pose, so the
    /// camera's own movement does not shift the projected point.
    /// </summary>
    nNode.mTr camTrWhenPress;
    RectTransform rect;
    bool wasZoom;
    /// <summary>
    /// Reset to false on enable, so the first Update after opening reads no input and only applies
    /// position and zoom.
    /// </summary>
    bool isSkipOneFrameAfterOpen = false;


    public RectTransform ingorePastUserPoint;
    public bool isNeedUpdateRtAcpect = true;
    /// <summary>
    /// Static and cleared by InitPos. Later openings keep the last viewed spot unless something
    /// sets this back to true.
    /// </summary>
    static internal bool isNeedUpZoomAtPlayer = true;

    void Awake() {
        rect = GetComponent<RectTransform>();
    }

    // Use this for initialization
    void Start() {
        render = GetComponentInChildren<MiniMap_Render>();
        render.Init(false, isNeedUpdateRtAcpect);
        InitPos();
    }


    /// <summary>
    /// On the first enable, OnEnable runs before Start, so render is still null and this returns
    /// early. Start calls it again once render exists.
    /// </summary>
    void InitPos() {
        if (!render || !isNeedUpZoomAtPlayer) return;
        isNeedUpZoomAtPlayer = false;
        var lastUser = InputControl.GetFirstUser();
        if (lastUser && lastUser.current) {
            Vector3 pos = lastUser.currentOrParent.body_pos;
            menuCamPos = new Vector3(pos.x, menuCamPos.y, pos.z);
        }
        // Applies the new position and zoom to the camera immediately. Because
        // isSkipOneFrameAfterOpen is false at this point, no input is read.
        Update(); //for zoom in
    }

    void OnEnable() {
        InitPos();
        SetViewAllMap(true);
        isSkipOneFrameAfterOpen = false;
    }

    void OnDisable() {
        SetViewAllMap(false);
    }

    /// <summary>
    /// Sends the server command only when the flag actually changes, passing the players-list and
    /// server-info flags through unchanged.
    /// </summary>
    void SetViewAllMap(bool b) {
        var input = InputControl.GetFirstUser();
        if (!input || !input.netInput || input.netInput.isViewUI_AllMap == b) return;
        input.netInput.isViewUI_AllMap = b;
        input.netInput.Cmd_ChangeViewUI(b,input.netInput.isViewUI_PlayersLists,input.netInput.isViewUI_ServerInfo);
    }

    // Update is called once per frame
    void Update() {
        if (isSkipOneFrameAfterOpen) {
            CaptureKeyBoardMouse();
            CaptureJoyStick();
            UpTouches();
        }
        isSkipOneFrameAfterOpen = true;
        // World bounds for the view centre: x within ±3800, z within ±3700.
        menuCamPos.x = Mathf.Clamp(menuCamPos.x,-3800,3800);
        menuCamPos.z = Mathf.Clamp(menuCamPos.z,-3700,3700);
        render.useCamera.transform.position = menuCamPos;
        render.useCamera.orthographicSize = zoom;
    }

    void UpTouches() {
        // wasZoom goes true once two or more fingers are down and stays true until all are lifted.
        // This keeps the end of a pinch from being taken as a tap.
        if (!wasZoom && Input.touchCount > 1) wasZoom = true;
        if (wasZoom && Input.touchCount == 0) wasZoom = false;

        // The pinch delta is scaled by the current zoom. For example, zoom 500 with a pinch value
        // of 10 gives 500 + 10·500·0.004 = 520.
        zoom += hInput.PinchToZoom() * zoom * 0.004f;
        zoom = Mathf.Clamp(zoom, 100, 2000);
    }

    void CaptureJoyStick() {
        // Pan speed grows with zoom and is applied per frame: at zoom 600 each held key moves 24
        // units.
        float speed = zoom / 25;
        // Keyboard and gamepad are ignored while touch controls exist.
        if (!InputControl.GetFirstUser() || Touchs.instanceCount > 0) return;
        // Each held zoom key changes zoom by 3% per frame, so 600 becomes 582 when zooming in.
        zoom -= ((Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.E)) ? 1 : 0) * zoom * 0.03f;
        zoom += ((Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.Q)) ? 1 : 0) * zoom * 0.03f;

        menuCamPos.z += ((Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.Keypad8)) ? 1 : 0) * speed;
        menuCamPos.z -= ((Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.Keypad2)) ? 1 : 0) * speed;

        menuCamPos.x -= ((Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.Keypad4)) ? 1 : 0) * speed;
        menuCamPos.x += ((Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.Keypad6)) ? 1 : 0) * speed;

        zoom += JoyStick.GetValue(JoyStick.But.L_Trigger)*zoom*0.03f;
        zoom -= JoyStick.GetValue(JoyStick.But.R_Trigger) * zoom * 0.03f;

        menuCamPos.z += JoyStick.GetValue(JoyStick.But.L_Stick_Y_p)* speed;
        menuCamPos.z -= JoyStick.GetValue(JoyStick.But.L_Stick_Y_m) * speed;

        menuCamPos.x -= JoyStick.GetValue(JoyStick.But.L_Stick_X_m) * speed;
        menuCamPos.x += JoyStick.GetValue(JoyStick.But.L_Stick_X_p) * speed;
    }

    void CaptureKeyBoardMouse() {
        bool touchsExist = Touchs.instanceCount > 0;

        bool wasStart = isMouseStart;
        int t_c = Input.touchCount;
        // With touch controls and two or more touches, the gesture is a pinch: any drag is
        // cancelled and UpTouches handles zoom alone.
        if (touchsExist && t_c > 1) { isMouseStart = false; return; }

        // Scroll is proportional to zoom. An axis value of 0.1 at zoom 600 gives 540.
        zoom -= Input.GetAxis(Mouse_ScrollWheel) * zoom;
        zoom = Mathf.Clamp(zoom, 120, 1100);

        if (touchsExist) {
            // A single touch starts a drag. It is tap-eligible only if the touch began this frame,
            // so a finger left over from a pinch can drag but not tap.
            if (!isMouseStart && t_c == 1) SetStartPress(Input.GetTouch(0).position, Input.GetTouch(0).phase == TouchPhase.Began);
            isMouseStart = isMouseStart && t_c == 1;
        } else {
            if (Input.GetKeyDown(KeyCode.Mouse0)) SetStartPress(Input.mousePosition, true);
            isMouseStart = isMouseStart && Input.GetKey(KeyCode.Mouse0);
        }

        Vector3 dif = Vector3.zero;
        // The camera moves by the offset between the press point and the current pointer point.
        // Both are projected from the press-time pose, so the press point stays under the pointer.
        if (isMouseStart) { 
            Vector2 mousePos2 = touchsExist ? Input.GetTouch(0).position : nHelp.toXY(Input.mousePosition);
            dif = PressPosToWorld(mousePos2);
            Vector3 move = posWhenPress - dif;
            menuCamPos = camPosWhenPress + move;
            if (pressNotMoveFarAfterPress) {
                if(hVec2.FastLen(ref mousePosWhenPress, ref mousePos2) > MenuSroll_Area.distInPixelsForStartScroll || wasZoom) pressNotMoveFarAfterPress = false;
            }
        }

        // On release of a tap, the marker's distance from the tap is scaled as distance / zoom ·
        // 100 and compared with 8 for touch or 4 for mouse. For example, 30 units at zoom 600
        // gives 5, so with a mouse the marker moves there and is shown. A tap closer than the
        // limit hides a visible marker.
        if (wasStart && !isMouseStart && pressNotMoveFarAfterPress) {
            pressNotMoveFarAfterPress = false;
            if (Vector3.Distance(MiniMap_Icon.globalUserPoint.transform.position, posWhenPress) / zoom * 100 > (Touchs.instanceCount > 0 ? 8 : 4) || !MiniMap_Icon.globalUserPoint.enabled) {
                MiniMap_Icon.globalUserPoint.transform.position = posWhenPress;
                MiniMap_Icon.globalUserPoint.enabled = true;
            } else MiniMap_Icon.globalUserPoint.enabled = false;
        }
        
    }

    void SetStartPress(Vector2 mousePosition, bool isPressBegan) {
        // Presses inside ingorePastUserPoint start neither a drag nor a tap.
        if (ingorePastUserPoint && nHelp.isMouseIntersect(ingorePastUserPoint, mousePosition)) return;
        isMouseStart = true;
        pressNotMoveFarAfterPress = isPressBegan;
        camTrWhenPress = nHelp.GetGlobalTr(render.useCamera.transform);
        posWhenPress = PressPosToWorld(mousePosition);
        camPosWhenPress = menuCamPos;
        mousePosWhenPress = mousePosition;
    }

    /// <summary>
    /// The screen point becomes viewport coordinates of the render rect. During a drag the camera
    /// is briefly set to the press-time pose to cast the ray, then restored. The result is the
    /// ray's hit on the y=0 plane, or Vector3.zero if the ray misses.
    /// </summary>
    Vector3 PressPosToWorld(Vector2 presPos, bool isIgnoreMouseStart = false) {
        Vector2 texturePos = nHelp.MouseToLocal(render.rect, presPos,true);

        var lastTr = nHelp.GetGlobalTr(render.useCamera.transform);
        if (isMouseStart && !isIgnoreMouseStart) {
            nHelp.SetGlobalTr(render.useCamera.transform, camTrWhenPress);
        }

        Ray ray = render.useCamera.ViewportPointToRay(new Vector3(texturePos.x, texturePos.y, 0));
        nHelp.SetGlobalTr(render.useCamera.transform, lastTr);

        Plane playerPlane = new Plane(Vector3.up, Vector3.zero);
        float hitdist;
        if (playerPlane.Raycast(ray, out hitdist)) return ray.GetPoint(hitdist);
        return Vector3.zero;
    }

}
