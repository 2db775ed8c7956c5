/*
 * Replaces the view with a separate free-flying camera driven by keyboard, mouse and gamepad.
 * cam_yaw holds position and heading, and its child cam_pitch holds pitch. Each Update smooths
 * input into these nodes and copies the result to the Unity camera. Create builds the object
 * inactive so Init makes the camera before Start reads it. Right mouse switches between flying,
 * with player input blocked, and looking at the player's vehicle, with input restored.
 */
using UnityEngine;

public class FlyCamera : MonoBehaviour
{
    public static FlyCamera me;
    /// <summary>
    /// Move multipliers: normal 0.05, Ctrl or pad X 0.2, Shift or pad A 0.8.
    /// </summary>
    float cam_fly_speed_normal = 0.05f;
    float cam_fly_speed_hi = 0.2f;
    float cam_fly_speed_very_hi = 0.8f;
    Vector3 last_move;
    public float fov_y = 60;
    Vector3 rot_cam;
    float lastUpT;
    nNode cam_yaw = new nNode();
    nNode cam_pitch = new nNode();
    InputControl input;
    bool lookAtCar;
    CamCurrent cam;
    void Init()
    {
        var t = CamCurrent.curView.unityCam;
        cam = CamCurrent.CreateCamForLoad(null, t.transform.position, t.transform.rotation, 0);
        cam.unityCam.fieldOfView = fov_y = t.fieldOfView;
        cam.layerIndex = 1;
    }
    void Start()
    {
        // A second instance removes itself so only one fly camera exists.
        if (me)
        {
            Destroy(gameObject);
            return;
        }
        me = this;
        fov_y = 60;
        input = InputControl.GetFirstUser();
        if (input)
            input.buts.isInputBlocked = !lookAtCar;
        cam_pitch.SetParentNode(cam_yaw);
        cam_yaw.SetPos(cam.transform.position);
        // Splits the copied rotation into yaw and pitch. The forward vector flattened onto XZ
        // gives the yaw basis, and the angle between it and the real forward becomes the pitch,
        // negated when the camera looks upward.
        Vector3 plane = nHelp.Mul(cam.transform.rotation * Vector3.forward, new Vector3(1, 0, 1)).normalized;
        Quaternion rot = nHelp.FromAxes(Vector3.Cross(Vector3.up, plane), Vector3.up, plane);
        cam_yaw.SetRot(rot);
        var v0 = (rot * Vector3.forward).normalized;
        var v1 = (cam.transform.rotation * Vector3.forward).normalized;
        var angle = Mathf.Acos(hVec3.Dot(ref v0, ref v1)) * Mathf.Rad2Deg;
        if (v0.y <= v1.y)
            angle = -angle;
        cam_pitch.SetPitch(angle, nNode.TransformSpace.TS_LOCAL);
        lastUpT = nTime.Ms;

        PlayerControl.curPlyaer?.head.UpVisibleItems();
    }
    private void OnDestroy()
    {
        var tr = cam.transform;
        // The fly pose is handed to the main camera only when there is no first user.
        if (!InputControl.firstUser)
        {
            Cam.me.last_set_tr.tr.pos = tr.position;
            Cam.me.last_set_tr.tr.rot = tr.rotation;
            
        }

        Destroy(cam.gameObject);
        if (Nuligine.me) // (as GameUI, Nuligine may go first when all is torn down)
            Nuligine.me.isPaused = false;
        if(me == this)
            me = null;
        if (input)
            input.buts.isInputBlocked = false;

        PlayerControl.curPlyaer?.head.UpVisibleItems();
    }
    void Update()
    {
        UpRotate();
        ApplyToRealCam();
        ChangePauseMode();
        if(Input.GetKeyDown(KeyCode.Mouse1) && InputControl.GetFirstUser())
        {
            lookAtCar = !lookAtCar;
            input.buts.isInputBlocked = !lookAtCar;
        }
        // In debug builds, Space drops the first user's vehicle onto the ground under the camera.
        // A ray casts down up to 100 units, the body is placed 1 unit above the hit with forces
        // cleared, and the fly camera closes.
        if (Input.GetKeyDown(KeyCode.Space) && InputControl.GetFirstUser() && Debug.isDebugBuild && !lookAtCar)
        {
            if (Physics.Raycast(new Ray(hCamera.firstCamPos, Vector3.down), out var hitInfo, 100))
            {
                var line = InputControl.GetFirstUser().currentOrParent;
                line.body.position = hitInfo.point + new Vector3(0, 1, 0);
                nHelp.ResetForces(line.body);
                line.UpBodyInfo();
                Destroy(gameObject);
            }
        }
    }

    void ChangePauseMode()
    {
        if(Input.GetKeyDown(KeyCode.P) || JoyStick.GetKeyDown(JoyStick.But.Y))
        {
            Nuligine.me.isPaused = !Nuligine.me.isPaused;
        }
    }
    private void LateUpdate()
    {
        // Exit keys destroy the object, and OnDestroy restores pause, input and the camera.
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace) || JoyStick.GetKeyDown(JoyStick.But.B) || JoyStick.GetKeyDown(JoyStick.But.Start))
            Destroy(gameObject);
    }

    Vector3 GetMove()
    {
        bool _10_shift = true;

        Vector3 m = Vector3.zero;
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            m.z = +1;
        else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            m.z = -1;
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            m.x = -1;
        else if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            m.x = +1;
        // Q and E move at half the speed of the other axes.
        if (Input.GetKey(KeyCode.Q) && _10_shift)
            m.y += -0.5f;
        else if (Input.GetKey(KeyCode.E))
            m.y += +0.5f;

        const float k = 1.0f;
        m.x += JoyStick.GetValue(JoyStick.But.L_Stick_X_p) * k - JoyStick.GetValue(JoyStick.But.L_Stick_X_m) * k;
        m.y += JoyStick.GetValue(JoyStick.But.L_Stick_Y_p) * k - JoyStick.GetValue(JoyStick.But.L_Stick_Y_m) * k;
        // Right trigger moves forward and left trigger moves back.
        m.z -= JoyStick.GetValue(JoyStick.But.L_Trigger) * k - JoyStick.GetValue(JoyStick.But.R_Trigger) * k;


        // Ctrl or pad X takes precedence over Shift or pad A.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || JoyStick.GetKey(JoyStick.But.X))
            m *= cam_fly_speed_hi;
        else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || JoyStick.GetKey(JoyStick.But.A))
            m *= cam_fly_speed_very_hi;
        else
            m *= cam_fly_speed_normal;

        return m;
    }

    internal void ApplyToRealCam()
    {
        cam.unityCam.transform.position = cam_yaw.GetPosW();
        // Looking at the vehicle overrides the pitch node, but position still comes from cam_yaw.
        if (lookAtCar && InputControl.GetFirstUser() && InputControl.GetFirstUser().currentOrParent)
            cam.unityCam.transform.LookAt(InputControl.GetFirstUser().currentOrParent.body_pos);
        else
            cam.unityCam.transform.rotation = cam_pitch.GetRotW();

        hCamera.SetFovY_CheckVR(cam.unityCam, fov_y);
    }

    private void UpRotate()
    {
        float hz = 1;
        float rotY = 0;
        float rotX = 0;
        float curT = nTime.Ms;
        // Frame time on the nTime.Ms clock divided by 16; a gap of 32 gives 2, doubling that
        // frame's turn and move.
        float deltaT = (curT - lastUpT) / 16.0f;
        lastUpT = curT;
        if (!Cam.ignoreTurn)
        {
            // Turn speed scales with the field of view: fov 60 gives k_rad = 60/150*3 = 1.2, so a
            // narrow zoom turns slower.
            float k_rad = fov_y / 150.0f * 3;
            float k = 1.5f * k_rad * SettingsValues.User.MouseSenc.curAlpha * deltaT;
            float k_dzoj = 0.8f * k_rad * deltaT;
            rotY += Input.GetAxis("Mouse X") * k + JoyStick.GetValue(JoyStick.But.R_Stick_X_p) * k_dzoj - JoyStick.GetValue(JoyStick.But.R_Stick_X_m) * k_dzoj;
            rotX += Input.GetAxis("Mouse Y") * k + JoyStick.GetValue(JoyStick.But.R_Stick_Y_p) * k_dzoj - JoyStick.GetValue(JoyStick.But.R_Stick_Y_m) * k_dzoj;
        }
        rot_cam.x = nuBase.FloatStep(rot_cam.x, rotY, hz, 0.2f);
        rot_cam.y = nuBase.FloatStep(rot_cam.y, -rotX, hz, 0.2f);

        Vector3 _m = lookAtCar ? Vector3.zero : GetMove();

        _m *= deltaT;

        float v = 0.1f * deltaT / 5;
        last_move.x = nuBase.FloatStep(last_move.x, _m.x, v, 0.1f);
        last_move.y = nuBase.FloatStep(last_move.y, _m.y, v, 0.1f);
        last_move.z = nuBase.FloatStep(last_move.z, _m.z, v, 0.1f);

        // Decaying the turn by 0.92 each frame makes rotation ease out after input stops.
        rot_cam *= 0.92f;
        cam_yaw.SetYaw(rot_cam.x, nNode.TransformSpace.TS_LOCAL);
        cam_pitch.SetPitch(rot_cam.y, nNode.TransformSpace.TS_LOCAL);
        var pitch = nHelp.GetPitch(cam_pitch.GetRot()) * Mathf.Rad2Deg;
        // Past 85 degrees up or -75 down, the pitch node is reset and set to the limit.
        if (pitch > 85)
        {
            cam_pitch.SetRot(Quaternion.identity);
            cam_pitch.SetPitch(85, nNode.TransformSpace.TS_LOCAL);
        }
        else if (pitch < -75)
        {
            cam_pitch.SetRot(Quaternion.identity);
            cam_pitch.SetPitch(-75, nNode.TransformSpace.TS_LOCAL);
        }

        float deltaV = 0.4f;
        fov_y += (Input.GetKey(KeyCode.LeftBracket) ? deltaV : 0) - (Input.GetKey(KeyCode.RightBracket) ? deltaV : 0);
        fov_y += JoyStick.GetValue(JoyStick.But.L_Button) * deltaV - JoyStick.GetValue(JoyStick.But.R_Button) * deltaV;
        // Bracket keys or bumpers change the field of view by 0.4 per frame, clamped to 0.5
        // through 160.
        fov_y = Mathf.Clamp(fov_y, 0.5f, 160);

        // Movement is in the camera's own frame, so forward follows both heading and pitch.
        cam_yaw.SetPosW(cam_yaw.GetPosW() + cam_pitch.GetRotW() * last_move);

    }

    public static void Create()
    {
        if (me)
            return;
        GameObject go = new GameObject("FlyCam");
        // Built inactive so Init creates cam before Start uses it.
        go.SetActive(false);
        go.AddComponent<FlyCamera>().Init();
        go.SetActive(true);
    }
    public static void EnableAndSetPosTo(Vector3 controlBodyPos)
    {
        if (me)
        {
            me.cam.isView = false;
            Destroy(me.gameObject);
            me = null;
        }
        Create();
        CamCurrent.curView.transform.position = controlBodyPos + new Vector3(0, 2, 3);
        CamCurrent.curView.transform.LookAt(controlBodyPos);
    }

}
