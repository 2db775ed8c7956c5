/*
 * Updates the Anim2Shader components under one Control together. Members add themselves to items
 * on enable. Anim2ShadersCam calls UpdateManual on each enabled group, which throttles the whole
 * group by camera distance and passes the in-car flag to every item.
 */
using System.Collections.Generic;
using UnityEngine;

public class Anim2Shaders : MonoBehaviour
{
    public static List<Anim2Shaders> instances = new List<Anim2Shaders>();
    private bool wasAdded;
    public Control control;


    private void OnEnable()
    {
        if (wasAdded)
        {
            return;
        }

        wasAdded = true;
        instances.Add(this);
    }

    private void OnDisable()
    {
        if (!wasAdded)
        {
            return;
        }

        wasAdded = false;
        instances.RemoveFast(this);
    }

    private void OnDestroy()
    {
        OnDisable();
        // Members check items for null when they are disabled after the group is destroyed.
        items.Clear();
        items = null;
    }


    internal List<Anim2Shader> items = new List<Anim2Shader>();
    private float SkipByInCarModeStartTime;
    private float lastTimeUp;

    internal void UpdateManual()
    {
        float dist2Cam = 0;

        // lastTimeUp 0 forces an update, on the first call and after ResetCacheUpTime.
        if ((lastTimeUp > 0) && isCanSkitThisFrameUpdate(ref dist2Cam))
        {
            return;
        }

        lastTimeUp = nTime.GameThisFrame;

        // 1 when the control has a parent_control; items use it to set their in-car offset.
        var isNowInCar = (control.parent_control) ? 1 : 0;

        for (var i = 0; i < items.Count; i++)
        {
            items[i].UpdateManual(false, isNowInCar);
        }
    }

    private bool isCanSkitThisFrameUpdate(ref float dist2Cam)
    {
        if (!control)
        {
            return false;
        }

        for (var i = 0; i < items.Count; i++)
        {
            // An item that has just become visible forces an update, so it never shows a stale
            // pose.
            if (items[i].isBecamVisible())
            {
                return false;
            }
        }

        dist2Cam = control.distToCam;
        // Same spacing as Anim2Shader: distance 45 gives 250, capped at 300.
        var dt = ((dist2Cam < 20) ? (0) : ((dist2Cam - 20) * 10));
        if (dt > 300)
        {
            dt = 300;
        }

        if (control.parent_control)
        {
            if (control is PlayerControl me)
            {
                if (me.InCar.carState == PlayerInCar.CarState.InCar)
                {
                    if (SkipByInCarModeStartTime < 1.0)
                    {
                        SkipByInCarModeStartTime = nTime.GameThisFrame;
                    }

                    if (nTime.GameThisFrame - SkipByInCarModeStartTime > 1.5 * 1000)
                    {
                        dt = 1 * 1000 + control.distToCam * 10;
                    }
                }
                else
                {
                    SkipByInCarModeStartTime = 0;
                }
            }
        }
        else
        {
            SkipByInCarModeStartTime = 0;
        }

        if (((nTime.GameThisFrame - lastTimeUp < dt) && (dt > 0)))
        {
            return true;
        }

        return false;
    }

    public void ResetCacheUpTime()
    {
        lastTimeUp = 0;
    }

    public bool applyRootMotion_DebugView;
}
