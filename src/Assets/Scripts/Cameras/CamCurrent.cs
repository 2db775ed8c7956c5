/*
 * Keeps every enabled instance in the static listCams. After each add or remove it recomputes
 * curView and curSceneLoad as the highest-layer flagged entries, then refreshes hCamera's cached
 * frustum and position. An instance without its own Camera borrows the player's current camera and
 * snaps it to Cam's last set pose, while one with its own camera disables it. wasEnabled keeps
 * each instance registered at most once.
 */
using System.Collections.Generic;
using UnityEngine;

public class CamCurrent : MonoBehaviour
{
    public int layerIndex;
    public bool isView;
    public bool isSceneLoad;
    public Camera unityCam;

    internal static CamCurrent curView;
    internal static CamCurrent curSceneLoad;

    internal static List<CamCurrent> listCams = new List<CamCurrent>();

    bool nowDisableCam;
    bool wasEnabled;

    private void OnEnable()
    {
        if (wasEnabled)
            return;
        wasEnabled = true;

        // A borrowed camera is marked by nowDisableCam so the check below leaves it enabled.
        if(!unityCam)
        {
            nowDisableCam = true;
            unityCam = Cam.me.currentForPlayer.unityCam;

            unityCam.transform.position = Cam.me.last_set_tr.tr.pos;
            unityCam.transform.rotation = Cam.me.last_set_tr.tr.rot;
            unityCam.fieldOfView = Cam.me.last_set_tr.fov_y;
        }

        if (unityCam && !nowDisableCam)
            unityCam.enabled = false;

        listCams.Add(this);
        UpCurCam();
    }

    private void OnDisable()
    {
        if (!wasEnabled)
            return;
        wasEnabled = false;

        listCams.Remove(this);
        UpCurCam();
    }

    void UpCurCam()
    {
        curView = null;
        curSceneLoad = null;

        for (int i = 0; i < listCams.Count; i++)
        {
            CamCurrent cam = listCams[i];
            // >= lets a later list entry win ties, so two view cameras at layer 0 resolve to the
            // one enabled last.
            if (cam.isView)
                if (!curView || cam.layerIndex >= curView.layerIndex)
                    curView = cam;

            if (cam.isSceneLoad)
                if (!curSceneLoad || cam.layerIndex >= curSceneLoad.layerIndex)
                    curSceneLoad = cam;
        }

        hCamera.UpdateCamerasInfo();
    }
    
    private void OnRemove()
    {
        OnDisable();
    }

    public static CamCurrent CreateCamForLoad(Transform setParent, Vector3 setPos, Quaternion setRot, int setLyaerIndex = 0)
    {
        GameObject g = new GameObject("CameraLoad");
        g.transform.SetParent(setParent);
        // Kept inactive while being configured so OnEnable already sees isView, isSceneLoad and
        // unityCam set; the direct OnEnable call below then returns early through wasEnabled.
        g.SetActive(false);

        CamCurrent c = g.AddComponent<CamCurrent>();
        c.isView = c.isSceneLoad = true;
        c.unityCam = g.AddComponent<Camera>();
        c.unityCam.enabled = false;
        c.layerIndex = setLyaerIndex;

        g.transform.SetPositionAndRotation(setPos, setRot);
        g.SetActive(true);
        c.OnEnable();
        return c;
    }
}
