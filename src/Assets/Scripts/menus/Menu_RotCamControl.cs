/// <summary>
/// Menu_RotCamIgnore registers enabled rects where a press must not rotate the camera.
/// Menu_RotCamUI orbits a detached camera around target_pos, driven by a mouse drag or one tracked
/// touch. It clamps pitch and builds the pose through a root (yaw, position) → pitch → offset node
/// chain, then pulls the camera in front of obstacles with a raycast.
/// </summary>
public class Menu_RotCamIgnore : UnityEngine.MonoBehaviour
{
    UnityEngine.RectTransform rect;
    private void OnEnable()
    {
        if (!rect)
            rect = GetComponent<UnityEngine.RectTransform>();
        // Not checked for duplicates; the OnEnable/OnDisable pairing keeps the list balanced.
        instances.Add(this);
    }

    private void OnDisable()
    {
        instances.Remove(this);
    }

    private void OnDestroy()
    {
        OnDisable();
    }

    static System.Collections.Generic.List<Menu_RotCamIgnore> instances = new System.Collections.Generic.List<Menu_RotCamIgnore>();

    internal static bool isIntersect(UnityEngine.Vector2 mouseOrTouchPos)
    {
        for (int i = 0; i < instances.Count; i++)
            if (nHelp.isMouseIntersect(instances[i].rect, mouseOrTouchPos))
                return true;
        return false;
    }
}
/// <summary>
/// Camera controller for garage-style menus. Each Update decides whether a mouse press belongs to
/// this panel, tracks a touch, integrates yaw and pitch, and then positions the camera.
/// </summary>
public class Menu_RotCamUI : UnityEngine.MonoBehaviour
{
    public UnityEngine.RectTransform mainRect;
    nNode rootCam;
    nNode pitchCam;
    nNode nodeCam;

    public float curCamPitch = 0;
    public float curCamYaw = 0;

    bool isMousePressOnUI;
    bool isTouchPressOverGUI;
    internal AABB body_aabb;
    public UnityEngine.Vector3 target_pos;
    public UnityEngine.Vector3 cam_pos = new UnityEngine.Vector3(0, 1f, 1f);
    public float cam_look_at_y = 0.25f;
    public float camFovy = 60f;
    public UnityEngine.Vector3 aabb_scale = UnityEngine.Vector3.one;
    public CamCurrent cam;
    int touchs_fingerId = -1;
    UnityEngine.Vector2 touchs_lastPos;
    UnityEngine.Vector2 touchs_velocity;

    private void Awake()
    {
        // Detached and hidden so UI transforms do not move it; OnDestroy only destroys it while it
        // is still unparented.
        cam.unityCam.transform.SetParent(null);
        cam.unityCam.gameObject.hideFlags = UnityEngine.HideFlags.HideAndDontSave;
        nHelp.ResetLocal(cam.unityCam.transform);
        GetComponent<UnityEngine.UI.Image>().enabled = false;
        rootCam = new nNode();
        pitchCam = new nNode();
        nodeCam = new nNode();
        pitchCam.SetParentNode(rootCam);
        nodeCam.SetParentNode(pitchCam);
        // One Update in Awake positions the camera before the first frame.
        Update();
    }
    public static System.Collections.Generic.List<Menu_RotCamUI> arrayMe_s 
        = new System.Collections.Generic.List<Menu_RotCamUI>();

    internal static void ResetAllPresses_Editor(string reasone)
    {
        if (!UnityEngine.Application.isEditor)
            return;
        foreach (var a in arrayMe_s)
            if (a.isMousePressOnUI)
            {
                a.isMousePressOnUI = false;
                UnityEngine.Debug.Log("Menu_RotCamUI.ResetAllPresses_Editor + " + reasone);
            }
    }

    /// <summary>
    /// Raises the field of view on screens narrower than 16:9. For example, 1024x768 gives
    /// 0.75/0.5625 = 1.333, so camFovy 60 becomes 80. Wider screens stay at a factor of 1.
    /// </summary>
    internal static float GetCamFovyAcpect()
    {
        var inputAspectRatio = 9f / 16;
        var xScreenScale = (float)UnityEngine.Screen.height / (float)UnityEngine.Screen.width;
        var farAspectRatio = xScreenScale / inputAspectRatio;
        var useRatio = UnityEngine.Mathf.Max(1, farAspectRatio);
        return useRatio;
    }
    void OnEnable()
    {
        arrayMe_s.Add(this);
    }
    void OnDestroy()
    {
        if (!cam.unityCam.transform.parent)
            UnityEngine.Object.Destroy(cam.unityCam.gameObject);
    }
    void OnDisable()
    {
        arrayMe_s.Remove(this);
    }

    private void Update()
    {
        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Mouse0))
        {
            // A press starts only on mouse down inside mainRect and outside ignored rects, sliders
            // and colour pickers, and not while a vinyl is being aligned. It lasts only while the
            // button is held.
            isMousePressOnUI = nHelp.isMouseIntersect(mainRect, UnityEngine.Input.mousePosition)
                && !Menu_RotCamIgnore.isIntersect(UnityEngine.Input.mousePosition)
                && !MenuSliderPanel.IsUnderMouse(UnityEngine.Input.mousePosition)
                && !MenuColorPicker.IsUnderMouse(UnityEngine.Input.mousePosition)
                && !CarGarageUI.isNowAlignVinil();
        }
        isMousePressOnUI = isMousePressOnUI && UnityEngine.Input.GetKey(UnityEngine.KeyCode.Mouse0);

        UpCamRotFingerId();
        RotateByMouse();
        UpdateCamRotation();
    }

    /// <summary>
    /// The ray starts dist ahead of the camera along r and casts back toward p. With no hit the
    /// result is p itself. On a hit against the ignoreDirectionalLight layer the camera stops 0.5
    /// in front of it.
    /// </summary>
    UnityEngine.Vector3 RayCast(UnityEngine.Vector3 p, UnityEngine.Quaternion r)
    {
        var dist = nodeCam.GetPos().magnitude;
        var offs = r * new UnityEngine.Vector3(0, 0, dist);
        var ray = new UnityEngine.Ray(p + offs, offs.normalized * -1);
        if (UnityEngine.Physics.Raycast(ray, out var hit, dist + 0.5f, 1 << hPhysics.ignoreDirectionalLight))
        {
            dist = (hit.point - ray.origin).magnitude - 0.5f;
        }
        return ray.GetPoint(dist);
    }

    void RotateByMouse()
    {
        // Touch velocity is always added. Mouse axes are added only during a valid press with no
        // finger tracked.
        var posX = touchs_velocity.x;
        if (isMousePressOnUI && touchs_fingerId == -1)
            posX += InputBut.GetAxisStatic(true);

        var posY = touchs_velocity.y;
        if (isMousePressOnUI && touchs_fingerId == -1)
            posY += InputBut.GetAxisStatic(false);

        // Rotation scales by 10 times mouse sensitivity, and pitch is clamped to the range -40 to
        // 24 degrees.
        curCamPitch += posY * 10 * SettingsValues.User.MouseSenc.curAlpha;
        curCamYaw += posX * 10 * SettingsValues.User.MouseSenc.curAlpha;
        if (curCamPitch > 24)
        {
            curCamPitch = 24;
        }
        if (curCamPitch < -40)
        {
            curCamPitch = -40;
        }
    }

    void UpdateCamRotation()
    {
        // The root is first reset to the origin with only yaw, so the look-at rotation below is
        // computed around the origin. Target position and this frame's pitch are applied
        // afterwards and reach the camera through the node chain.
        rootCam.SetPos(UnityEngine.Vector3.zero);
        rootCam.SetRot(UnityEngine.Quaternion.identity);
        rootCam.SetYaw(curCamYaw, nNode.TransformSpace.TS_LOCAL);

        // The offset grows with the body's bounds. For example, cam_pos (0,1,1) with AABB max y
        // 1.4 and z 2.2 at unit scale gives (0, 2.4, 3.2).
        nodeCam.SetPos(cam_pos + UnityEngine.Vector3.Scale(
            new UnityEngine.Vector3(0, body_aabb.mMaximum.y, body_aabb.mMaximum.z),
            aabb_scale));
        // Aims at the AABB centre height plus cam_look_at_y above the root.
        nodeCam.SetRotW(UnityEngine.Quaternion.LookRotation(-(nodeCam.GetPosW()
            - new UnityEngine.Vector3(0, body_aabb.GetCenter().y + cam_look_at_y, 0)).normalized));

        rootCam.SetPos(target_pos);    //apply position
        pitchCam.SetRot(UnityEngine.Quaternion.identity);
        pitchCam.SetPitch(curCamPitch, nNode.TransformSpace.TS_LOCAL);
        var camRot = nodeCam.GetRotW();

        cam.unityCam.transform.SetPositionAndRotation(RayCast(nodeCam.GetPosW(), camRot), camRot);
        hCamera.SetFovY_CheckVR(cam.unityCam, camFovy * GetCamFovyAcpect());
    }

    /// <summary>
    /// Only one finger is tracked. While it stays pressed, its movement becomes velocity in inches
    /// scaled by 0.3. On release, tracking and velocity reset, and the same call looks for a new
    /// touch that began over mainRect outside the ignored widgets.
    /// </summary>
    internal void UpCamRotFingerId()
    {
        // handle smart touchs: https://forum.unity.com/threads/events-for-unity-touch.764229/page-2#post-5046689
        if (touchs_fingerId != -1)
        {
            var t = hInput.TouchByFingerId(touchs_fingerId);
            if (nHelp.isPressed(t))
            {
                Touchs.GetVelicityInches(t.position - touchs_lastPos, ref touchs_velocity);
                touchs_velocity *= 0.3f;
                touchs_lastPos = t.position;
                return;
            }
            touchs_fingerId = -1;
            touchs_velocity = UnityEngine.Vector2.zero;
        }
        //search begin touch
        {
            var touchCount = UnityEngine.Input.touchCount;
            for (int i = 0; i < touchCount; i++)
            {
                var t = UnityEngine.Input.GetTouch(i);
                if (t.phase == UnityEngine.TouchPhase.Began && nHelp.isMouseIntersect(mainRect, t.position)
                    && !Menu_RotCamIgnore.isIntersect(t.position)
        && !MenuSliderPanel.IsUnderMouse(t.position)
        && !MenuColorPicker.IsUnderMouse(t.position) && !CarGarageUI.isNowAlignVinil())
                {
                    touchs_fingerId = t.fingerId;
                    touchs_lastPos = t.position;
                    touchs_velocity = UnityEngine.Vector2.zero;
                    break;
                }
            }
        }
    }
}
