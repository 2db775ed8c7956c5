/*
 * Caches the scene-load camera chosen by CamCurrent: its frustum planes, position, forward,
 * vertical FOV and pixel height. UpdateCamerasInfo refreshes the cache, and the distance, facing
 * and bounds-visibility helpers read it. Extension methods set a camera's FOV and clip planes with
 * VR and menu overrides, and extract six frustum planes from its view-projection matrix.
 * InitStartPose seeds the cached position from the editor camera or a player-one spawn point.
 */
using System;
using UnityEngine;

public static class hCamera
{
    internal static Vector3 firstCamGlobalPos => firstCamPos;

    /// <summary>
    /// Filled by FrustumPlanes, indexed by FrustrumSide cast to int.
    /// </summary>
    internal static Plane[] cameraPlanes = new Plane[6];
    internal static Vector3 firstCamPos = Vector3.zero;
    internal static Vector3 firstCamDir = Vector3.zero;

    /// <summary>
    /// These defaults hold until the first UpdateCamerasInfo.
    /// </summary>
    internal static float fieldOfView = 60, pixelHeight = 1024;

    private static void UpdateEidotrCamera()
    {
    }

    /// <summary>0 front; 0.5 90; 1 back</summary>
    public static float GetDot01(ref Vector3 bodyPos)
    {
        // A point straight along firstCamDir gives (1 + 1) * 0.5 = 1, one beside the camera gives
        // 0.5, and one behind gives 0; a point at the camera itself normalizes to zero and gives
        // 0.5.
        return (Vector3.Dot((bodyPos - firstCamPos).normalized, firstCamDir) + 1f) * 0.5f;
    }

    public static float GetMinDist(ref Vector3 b)
    {
        float a = hCamera.firstCamPos.x - b.x;
        float b2 = hCamera.firstCamPos.y - b.y;
        float c = hCamera.firstCamPos.z - b.z;
        return (float)Math.Sqrt(a * a + b2 * b2 + c * c);
    }

    public static void UpdateCamerasInfo()
    {
        Camera curUpdated = null;

        if (CamCurrent.curSceneLoad)
        {
            curUpdated = CamCurrent.curSceneLoad.unityCam;
        }

        // Without a scene-load camera, the cached values stay as they were.
        if (!curUpdated)
            return;

        FrustumPlanes(curUpdated, ref cameraPlanes);
        firstCamPos = curUpdated.transform.position;
        firstCamDir = curUpdated.transform.forward;
        fieldOfView = curUpdated.fieldOfView;
        pixelHeight = curUpdated.pixelHeight;
    }

    public static void SetFirstCamPos(Vector3 setPos)
    {
        Debug.LogError("SetFirstCamPos not use now, replace with CamCurrent");
    }

    public static void SetFovY_CheckVR(this Camera cam, float fovY, bool isFirstPersion = false)
    {
        // VR forces a 60 degree FOV and first-person clip planes.
        if (hVR.isVrNoVirtualScreen)
        {
            cam.fieldOfView = 60;
            isFirstPersion = true;
        }
        else
            cam.fieldOfView = fovY;

        // First person uses near 0.08 and far 1500, otherwise 0.2 and 5000; with a MenuPodium
        // present and no BlurBehind disabler, the far plane is 100.
        cam.nearClipPlane = (isFirstPersion) ? 0.08f : 0.2f;
        
        if (MenuPodium.me && !BlurBehind.lastAddedDisabler_RenderSettings)
        {
            cam.farClipPlane = 100;
            return;
        }
        cam.farClipPlane = (isFirstPersion) ? 1500f : 5000f;
    }


    public static void InitStartPose()
    {
        if (!Nuligine.me || !Cam.me)
            return;

        firstCamPos = Nuligine.me.lastEditorCamPos;
        // In a real game, the first Only_Player1 spawn point overrides the editor camera position.
        if (Nuligine.RealGame)
        {
            for (int i = 0; i < SpawnPos.instances.Count; i++)
            {
                if (SpawnPos.instances[i].type == SpawnPos.Type.Only_Player1)
                {
                    firstCamPos = SpawnPos.instances[i].transform.position;
                    break;
                }
            }
        }
        Cam.me.SetPosRotFovY(hCamera.firstCamGlobalPos, Quaternion.identity, -1);
    }

    public static bool isVisible(Plane[] planes, ref Bounds bound)
    {
        Vector3 ext = bound.size * 0.5f;
        for (int i = 0; i < 6; i++)
        {
            Plane p = planes[i];
            Vector3 m_Normal = p.normal;
            // r is minus the box's half-extent projected onto the plane normal, and a center
            // further than that behind the plane means the whole box is outside. E.g. with normal
            // (1,0,0) and extent 2, a center distance of -3 < -2 is culled. The test is
            // conservative near frustum corners.
            float r = -((Math.Abs(m_Normal.x * ext.x)) + (Math.Abs(m_Normal.y * ext.y)) + (Math.Abs(m_Normal.z * ext.z)));
            if (Vector3.Dot(m_Normal, bound.center) + p.distance < r)
                return false;
        }
        return true;
    }

    public static void FrustumPlanes(this Camera cam, ref Plane[] arr)
    {
        // This is the combined view-projection matrix; each plane is its fourth row plus or minus
        // one of the first three rows.
        Matrix4x4 vmatrix = cam.projectionMatrix * cam.worldToCameraMatrix;
        Vector3 normal = new Vector3();
        float distance = 0;

        for (int i = 0; i < 6; i++)
        {
            switch ((FrustrumSide)i)
            {
                case FrustrumSide.Left:
                    {
                        normal.x = vmatrix.m30 + vmatrix.m00;
                        normal.y = vmatrix.m31 + vmatrix.m01;
                        normal.z = vmatrix.m32 + vmatrix.m02;
                        distance = vmatrix.m33 + vmatrix.m03;
                        break;
                    }
                case FrustrumSide.Right:
                    {
                        normal.x = vmatrix.m30 - vmatrix.m00;
                        normal.y = vmatrix.m31 - vmatrix.m01;
                        normal.z = vmatrix.m32 - vmatrix.m02;
                        distance = vmatrix.m33 - vmatrix.m03;
                        break;
                    }
                case FrustrumSide.Up:
                    {
                        normal.x = vmatrix.m30 - vmatrix.m10;
                        normal.y = vmatrix.m31 - vmatrix.m11;
                        normal.z = vmatrix.m32 - vmatrix.m12;
                        distance = vmatrix.m33 - vmatrix.m13;
                        break;
                    }
                case FrustrumSide.Down:
                    {
                        normal.x = vmatrix.m30 + vmatrix.m10;
                        normal.y = vmatrix.m31 + vmatrix.m11;
                        normal.z = vmatrix.m32 + vmatrix.m12;
                        distance = vmatrix.m33 + vmatrix.m13;
                        break;
                    }
                case FrustrumSide.Near:
                    {
                        normal.x = vmatrix.m30 + vmatrix.m20;
                        normal.y = vmatrix.m31 + vmatrix.m21;
                        normal.z = vmatrix.m32 + vmatrix.m22;
                        distance = vmatrix.m33 + vmatrix.m23;
                        break;
                    }
                case FrustrumSide.Far:
                    {
                        normal.x = vmatrix.m30 - vmatrix.m20;
                        normal.y = vmatrix.m31 - vmatrix.m21;
                        normal.z = vmatrix.m32 - vmatrix.m22;
                        distance = vmatrix.m33 - vmatrix.m23;
                        break;
                    }
            }

            // Plane's constructor normalizes the normal, so distance is divided by mag to keep the
            // plane equation in the same scale, as isVisible needs.
            float mag = nHelp.NormThis(normal);
            distance = distance / mag;
            arr[i] = new Plane(normal, distance);
        }
    }
}
