/*
 * Moves the player to this object and holds it there until the surrounding world has loaded, then
 * tears itself down. Each Update finds the first user's current control, waits for a full fade
 * when autoFade is on, and makes a temporary load camera. It then places the control, or its
 * parent control, on this transform and finishes once GroundLoader and MapProLoader report ready.
 */
using UnityEngine;
using System;
public class PlayerTeleport : MonoBehaviour
{

    //cache


    CamCurrent cam;
    nNode.mTr spawnTr;

    Control control;

    bool autoFade;
    bool isFinished;
    internal bool WasFinish { get { return isFinished; } }
    bool isClearParent;

    /// <summary>
    /// Only creates the object; Init must follow to pass the options.
    /// </summary>
    internal static PlayerTeleport CreatGo(string name)
    {
        GameObject cache = new GameObject(name);
        PlayerTeleport teleport= cache .AddComponent<PlayerTeleport>();
        return teleport;
    }
     
    private void OnDestroy()
    {
        RemoveData();
    }
    /// <summary>
    /// Runs on finish and on destroy, so the fade and camera are removed even if the teleport is
    /// cut short.
    /// </summary>
    void RemoveData()
    {
        if (autoFade) Destroy(GetComponent<Fade>());
         
        if (cam)
        {
          
            Destroy(cam.gameObject);
        }
        cam = null;
    }
    
    internal void Init(bool setNeedAutoFade, bool isClearParentControl, Control setControl = null)
    {
        isClearParent = isClearParentControl;
        control = setControl;
        autoFade = setNeedAutoFade;
        if (autoFade) nHelp.GetOrAddComponent<Fade>(gameObject);
        // Calling Update directly makes the first attempt in this frame.
        Update();
    }
      
    private void Update()
    {
        if (isFinished) return;

        UpCurPlayer();
        if (!control) return;
      
        if (autoFade && FadeUI.fadeState != FadeUI.FadeState.Faded)  return;
         
        if (!cam)  try
        {
                // The camera sits 2 units up and 2 along world z from the target, looking back at
                // it.
                cam = CamCurrent.CreateCamForLoad(null, transform.position + new Vector3(0,2f,2f), Quaternion.identity, 0);
                    cam.unityCam.transform.LookAt(transform.position);
                if (autoFade && Application.isEditor && MapProLoader.me && MapProLoader.me.gameObject.activeInHierarchy)
                {
                    
                    MapProLoader.skipUpdatesAfterCamMove_InstanciateBug = 50;
                }
         }
        catch (Exception e)
        {
             
            Debug.LogError("Expection " + e, gameObject);
            return; //skip Errors
        }


        // Reapplied every frame until loading completes.
        if (control.parent_control) control.parent_control.SetPosAndRot(transform.position, transform.rotation);
        else control.SetPosAndRot(transform.position, transform.rotation);
            
        
        bool isNeedNext = true;
        if (GroundLoader.me)
        {
            
        GroundLoader.me.CamWasMovedFar();
            isNeedNext = GroundLoader.isAllLoaded;
        }

        // With MapProLoader present, completion also needs its skip counter below zero and
        // canControlsLoad to be true.
        if (MapProLoader.me & isNeedNext ) isNeedNext = (MapProLoader.skipUpdatesAfterCamMove_InstanciateBug < 0) && MapProLoader.canControlsLoad();

        if (isNeedNext)
        {
            
            enabled = false;
            isFinished = true;
            RemoveData();
           
        }
        
    }

    private void UpCurPlayer()
    {
        if (!control && InputControl.GetFirstUser()) control = InputControl.GetFirstUser().current;

        // With isClearParent set, the control is detached from its parent on every pass.
        if (isClearParent && control && control.parent_control)
        {
            control.SetParentControl(null);
           
        }
    }

    private class Fade : FadeUI.RequaredFade
    {
        internal PlayerTeleport teleport;
    }
}
