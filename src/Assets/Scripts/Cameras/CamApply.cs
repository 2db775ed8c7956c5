/*
 * Each LateUpdate copies the camera state to the real camera, then moves nickname labels on online
 * clients.
 */
using UnityEngine;

public class CamApply : MonoBehaviour
{
    void LateUpdate()
    {
        Cam.me.ApplyToRealCam();

        if (NetManager.isOnlineClient)
            NetInputControlUI.UpdateNikNamePositions();
    }
}
