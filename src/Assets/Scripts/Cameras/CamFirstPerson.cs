/*
 * Poses the current camera from the local player's head for first-person view. Apply takes the
 * controlled body: it notes whether the player is inside a vehicle, smooths angular velocity and
 * velocity change, and keeps a slowly following rotation for VR. LateUpdateManual then builds the
 * rotation from body rotation, pitch and yaw through the rootNode/pitchNode pair, adding vehicle
 * sway, jolt and a blend after switches, while turn feeds look input into pitch and yaw. Disabling
 * shows the head again and restores the near clip plane saved on enable.
 */
using UnityEngine;

public class CamFirstPerson : MonoBehaviour
{
    Cam cam;
    PlayerHead head => player.head;
    PlayerControl player;
    float timeSwith;

    internal float pitch;
    float yaw;
    internal Quaternion cam_rot, swithQuat;

    Vector3 lastAngular, velocity, lastVel, curOffset;
    bool isInside;

    bool wasRagdolled;

    public float fovY = 70;

    Quaternion useFpQ;
    Vector3 useHp;

    nNode rootNode;
    nNode pitchNode;

    float wasNear = 1;

    Camera unityCam;

    Control lastApplyToControl;

    private void Awake()
    {
        rootNode = new nNode();
        pitchNode = new nNode();
        // pitchNode is a child of rootNode, so its world rotation is the body rotation followed by
        // pitch.
        pitchNode.SetParentNode(rootNode);
        cam = GetComponent<Cam>();
        unityCam = cam.unityCam;
        enabled = false;
    }

    private void OnDisable()
    {
        head.SetVisibleHead(true);
        nHelp.ResetLocal(Cam.me.unityCam.transform);

        Cam.me.unityCam.nearClipPlane = wasNear;
        CheckObjects();
    }

    private void OnEnable()
    {
        player = PlayerControl.curPlyaer;
        CheckObjects();

        unityCam.transform.localPosition = new Vector3(0, 0.1f, 0);
        wasNear = Cam.me.unityCam.nearClipPlane;
        Cam.me.unityCam.nearClipPlane = 0.07f;
    }

    void CheckObjects()
    {
        for(int i = 0; i < Control.controls.Count; i++)
        {
            CarControl c = Control.controls[i] as CarControl;
            if(c)
            {
                for(int a = 0; a < c.windows.Length; a++)
                {
                    c.windows[a].CheckCameraInside();
                }
            }
        }

        WeatherManager.CheckFlareEnabled();
    }

    public void Apply(Vector3 bPos, Quaternion bRot, Control control, bool isForseRotate)
    {
        if(lastApplyToControl != control)
        {
            // Any control other than the player itself counts as being inside a vehicle; this
            // branch runs only when the control changes.
            isInside = !(control is PlayerControl);
            if (isInside)
            {
                Swith();
                SetYaw(0);
                UpUnityCamPos(pitch);
            }
            else
            {
                UpUnityCamPos(0);
                SetYaw(0);
            }
            lastApplyToControl = control;
        }
        lastAngular = Vector3.Slerp(lastAngular, lastApplyToControl.body_angularW, 0.1f);
        UpVelozityZ();

        Quaternion q = control.body_rot;
        // On foot the VR rotation follows the body exactly; in a vehicle it closes 5% of the gap
        // per call.
        if (control is PlayerControl)
            useFpQ = q;
        else
            useFpQ = Quaternion.Slerp(useFpQ, q, 0.05f);
    }

    internal void Swith()
    {
        timeSwith = nTime.Game;
        swithQuat = cam_rot;
    }

    void UpVelozityZ()
    {
        // The change in body velocity since the last call is subtracted into velocity at 10%, and
        // the sum decays by 8% per call; e.g. from rest a change of z = -1 gives velocity.z = 0.1
        // * 0.92 = 0.092.
        Vector3 interpolatedVelocity = lastApplyToControl.body_linear - lastVel;
        lastVel = lastApplyToControl.body_linear;
        if (NetManager.isOnlineClient)
        {
            PlayerControl p = PlayerControl.curPlyaer;
            if (p && p.parent_control && !p.parent_control.net_control.netIdentity.hasAuthority)
                interpolatedVelocity = Vector3.zero;
        }
        velocity -= interpolatedVelocity * 0.1f;
        velocity *= 0.92f;

        curOffset.z = nuBase.FloatStep(Mathf.Pow(curOffset.z, 3), velocity.z, 0.02f, 0.007f);
        // curOffset.z stays within 0..1; LateUpdateManual adds 30 times it to pitch, so 0.092
        // tilts the view about 2.8 degrees.
        curOffset.z = Mathf.Clamp01(velocity.z);
    }

    internal void LateUpdateManual()
    {
        // Reacquires the player when it is missing or no longer driven by user input; with no
        // player, nothing is posed.
        if(!player || !player.isInputFromUser())
        {
            player = PlayerControl.curPlyaer;
            if (!player)
                return;
        }

        CheckRagDoll();

        CheckOutOfCam();

        CamCurrent currentCam = Cam.me.currentForPlayer;
        Transform final_cam = currentCam.transform;
        // VR: position is the head lifted 0.07 along the head's up axis, or 1.7 above the body
        // when on foot, and rotation comes from useFpQ.
        if (hVR.isVrNoVirtualScreen)
        {
            final_cam.rotation = useFpQ;
            Vector3 useH = head.headTr.position + head.GetRotationForCam() * new Vector3(0, 0.07f, 0);
            if (!player.parent_control)
                useH = player.body_pos + new Vector3(0, 1.7f, 0);
            final_cam.position = useH;
        }
        else
        {
            rootNode.SetRot(player.body.rotation);
            pitchNode.SetRot(Quaternion.Euler(pitch, 0, 0));
            if (isInside)
            {
                UpUnityCamPos(pitch);
            }

            final_cam.position = head.headTr.position;

            // In a vehicle, sway is the smoothed angular velocity scaled by -6; pitch adds the
            // acceleration offset and is clamped to ±70, and yaw is clamped to ±120.
            if (player.parent_control)
            {
                Vector3 cur_angular = -lastAngular * 6;
                cur_angular.x = clampPitch((curOffset.z * 30) + cur_angular.x);
                cur_angular.y = clampYaw(yaw + cur_angular.y);
                Quaternion qr = Quaternion.Euler(cur_angular);
                rootNode.SetRot(rootNode.GetRot() * qr);
                final_cam.rotation = pitchNode.GetRotW();
            }
            else
            {
                if (wasRagdolled)
                {
                    final_cam.rotation = head.GetRotationForCam();
                }
                else
                {
                    final_cam.rotation = pitchNode.GetRotW();
                }
            }
            

            if (timeSwith > Mathf.Epsilon)
            {
                ApplySwith(final_cam);
            }

            float amplitudeMult = 0.6f;
            final_cam.position += final_cam.rotation * new Vector3(cam.jolt_random.x * amplitudeMult, cam.jolt_random.y * amplitudeMult, 0);

            cam_rot = final_cam.rotation;
            head.SetHeadBoneRot(cam_rot);
            player.SetCamDir(cam_rot);
        }

        hCamera.SetFovY_CheckVR(currentCam.unityCam, fovY, true);

        head.SetVisibleHead(false);
    }

    void CheckOutOfCam()
    {
        // When the body is not visible in the camera, its view position is moved onto the body,
        // for both the vehicle and the player.
        if (player.parent_control)
        {
            if (!player.parent_control.is_view_visibled_in_cam)
            {
                player.parent_control.SetViewPosOnBody();
                player.SetViewPosOnBody();
            }
        }
        else if (!player.is_view_visibled_in_cam)
        {
            player.SetViewPosOnBody();
        }
    }

    void UpUnityCamPos(float pitch)
    {
        // The forward offset shrinks as the view tilts: pitch 0 gives 0.1, pitch 35 gives 0.05,
        // and |pitch| of 70 or more gives 0; outside a vehicle it is always 0.
        float alpha = isInside ? (1f - Mathf.Clamp01((float)System.Math.Abs(pitch / 70f))) : 0;
        unityCam.transform.localPosition = new Vector3(0, 0.1f, 0.1f * alpha);
    }

    void CheckRagDoll()
    {
        // Entering ragdoll zeros yaw and starts a blend; leaving it restores yaw from the head's
        // current heading.
        if(player.ragdoll.isUsed())
        {
            if(!wasRagdolled)
            {
                wasRagdolled = true;
                yaw = 0;
                Swith();
            }
        }
        else
        {
            if(wasRagdolled)
            {
                wasRagdolled = false;
                SetYaw(YawFromRot());
            }
        }
    }

    void ApplySwith(Transform camTr)
    {
        // Blends over 600 game-time units: 300 units in, the rotation is halfway from swithQuat;
        // after that the blend ends.
        if (nTime.Game - timeSwith < 600)
        {
            camTr.rotation = Quaternion.Slerp(swithQuat, camTr.rotation, (nTime.Game - timeSwith) / 600);
        }
        else
            timeSwith = 0;
    }

    public void turn(float addSpeedYaw, float speedPitch, bool fromJoy)
    {
        if (!head || wasRagdolled || FlyCamera.me)
            return;

        addSpeedYaw *= (float)SettingsValues.User.MouseSenc.curAlpha;
        speedPitch *= (float)SettingsValues.User.MouseSenc.curAlpha;

        // After sensitivity, joystick input is scaled by 0.03 and mouse input by 0.15; e.g. a
        // mouse yaw of 10 at sensitivity 1 turns 1.5 degrees.
        float speedMult = (fromJoy) ? 0.03f : 0.15f;
        pitch = clampPitch(pitch + speedPitch * speedMult);
        yaw += addSpeedYaw * speedMult;

        // Inside a vehicle yaw is absolute relative to the vehicle and clamped; on foot only the
        // increment is applied to the player's current look direction, so yaw itself grows
        // unclamped.
        if (isInside)
        {
            yaw = clampYaw(yaw);
            player.SetCamDir(lastApplyToControl.body_rot * Quaternion.Euler(0, yaw, 0));
        }
        else
        {
            player.SetCamDir(
                player.cur_cam_dir * Quaternion.Euler(0, addSpeedYaw * speedMult, 0)
                );
        }
    }

    float clampYaw(float y)
    {
        return Mathf.Clamp(y, -120, 120);
    }

    float clampPitch(float p)
    {
        return Mathf.Clamp(p, -70, 70);
    }

    void FixYawMinMax()
    {
        cam_rot = Quaternion.Euler(0, yaw, 0);

        Vector2 norm2 = nHelp.xz(head.SpineTr.rotation * Vector3.forward).normalized;
        Vector2 look2 = nHelp.xz(cam_rot * Vector3.forward).normalized;

        // Signed horizontal angle between the spine's forward and the yaw direction; beyond ±120
        // the excess is taken off yaw, e.g. 130 degrees reduces yaw by 10.
        float angl = Mathf.Acos(nHelp.Dot(norm2, look2)) * Mathf.Rad2Deg;
        if (nHelp.Cross(norm2, look2) > 0)
            angl = -angl;

        float half = 120;
        if (angl < -half)
            yaw -= angl + half;
        if (angl > half)
            yaw -= angl - half;

        cam_rot = Quaternion.Euler(0, yaw, 0);
    }

    float YawFromRot()
    {
        if (!head)
            return 0;
        // Heading of the head's horizontal forward against world +Z, taken from Acos in the range
        // 0..180 and made negative when Cross is positive.
        Vector2 norm2 = new Vector2(0, 1);
        Vector2 look2 = nHelp.xz(head.headTr.rotation * Vector3.forward).normalized;

        float angl = Mathf.Acos(nHelp.Dot(norm2, look2)) * Mathf.Rad2Deg;

        if (nHelp.Cross(norm2, look2) > 0)
            angl = -angl;

        return angl;
    }

    void SetYaw(float set)
    {
        yaw = set;
        cam_rot = Quaternion.Euler(0, yaw, 0);
    }
}
