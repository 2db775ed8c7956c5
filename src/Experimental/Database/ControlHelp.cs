/*
 * Extension helpers that query physics around a control's body box. They list the other controls
 * overlapping it, and check recursively whether every moving body touching it is asleep. A third
 * helper derives the box from the body's bounds. The overlap queries write into the shared
 * hPhysics.collidersCach buffer.
 */
using UnityEngine;
using System.Collections.Generic;
public static class ControlHelp
{
    /// <summary>
    /// One list is shared by every call and cleared on the next one, so a caller that keeps the
    /// result must copy it.
    /// </summary>
    static List<Control> findCache;

    public static List<Control> FindCloseControls(this Control thisControl, float addScale = 1)
    {
        if (findCache == null)
        {
            findCache = new List<Control>();
        }
        Vector3 pos = thisControl.body_pos;
        var rot = thisControl.body_rot;
        Vector3 center = pos + thisControl.body_shape_center_offset;
        // Half-extents are the body scale plus addScale on each axis, halved; scale (2,1,4) with
        // addScale 1 gives (1.5,1,2.5).
        Vector3 half_shape_size = (thisControl.body_shape_scale + new Vector3(addScale, addScale, addScale)) * 0.5f;

        var findedC = Physics.OverlapBoxNonAlloc(center, half_shape_size, hPhysics.collidersCach, rot,
            1 << hPhysics.layerDef | 1 << hPhysics.carLayer | 1 << hPhysics.carRespaumLayer | 1 << hPhysics.layerCarDead);

        findCache.Clear();
        for (int i = 0; i < findedC; i++)
        {
            var collider = hPhysics.collidersCach[i];
            // Clears the slot so the shared buffer keeps no stale collider references.
            hPhysics.collidersCach[i] = null;
            var link = collider.GetComponent<ControlLink>();
            if (link && link.control != thisControl)
            {
                findCache.AddIfNotExits(link.control);
            }
        }
        return findCache;
    }

    /// <summary>
    /// Returns false at the first overlapping awake, non-kinematic, non-trigger rigidbody, unless
    /// it is a CarControl whose TryBodyMoveToSleep succeeds with the same alreadyChecked list.
    /// Adding this body to that list first stops cars that check each other from looping.
    /// </summary>
    public static bool isNearAllSleep(this Control thisControl, float addScale, List<Rigidbody> alreadyChecked)
    {
        Vector3 pos = thisControl.body_pos;
        var rot = thisControl.body_rot;
        Vector3 center = pos + thisControl.body_shape_center_offset;
        Vector3 half_shape_size = (thisControl.body_shape_scale + new Vector3(addScale, addScale, addScale)) * 0.5f;

        alreadyChecked.Add(thisControl.body);

        var findedC = Physics.OverlapBoxNonAlloc(center, half_shape_size, hPhysics.collidersCach, rot,
            hPhysics.layersMainObjects | 1 << hPhysics.layerIgnoreRayCast);

        for (int i = 0; i < findedC; i++)
        {
            var collider = hPhysics.collidersCach[i];
            var rBody = collider.GetComponent<Rigidbody>();
            if (!rBody) continue;
            if (collider.isTrigger) continue;
            if (rBody == thisControl.body) continue;

            if (rBody.isKinematic) continue;

            bool alreadyCheked = false;
            foreach (var check in alreadyChecked)
            {
                if (check == rBody) { alreadyCheked = true; break; }
            }
            if (alreadyCheked) continue;

            if (rBody.IsSleeping()) continue;

            var link = rBody.GetComponent<ControlLink>();
            if (link != null && link.control is CarControl)
            {
                if (!link.control.TryBodyMoveToSleep(alreadyChecked))
                    return false;
            }
            else
                return false;
        }

        return true;
    }

    /// <summary>
    /// The AABB centre becomes the box offset and twice its half size the scale used by the queries
    /// above.
    /// </summary>
    public static void InitShapeSizeAndOffset(Control thisControl)
    {
        var aabbCar = Cam.getAABBFromCar(thisControl.body);
        thisControl.body_shape_center_offset = aabbCar.GetCenter();
        thisControl.body_shape_scale = aabbCar.GetHalfSize() * 2;
    }
}
