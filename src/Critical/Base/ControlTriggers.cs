/*
 * Tracks the other controls whose trigger volumes overlap this control's trigger and picks targets
 * among them. OnTriggerEnter and OnTriggerExit add and remove the other side's Control in inside.
 * The query methods drop destroyed or disabled entries while scanning, then choose the nearest
 * control ahead, the nearest user-driven control, or a fight target. Init has to run first, since
 * every query measures from control.body_pos.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControlTriggers : MonoBehaviour
{
    /// <summary>
    /// Added once per enter without a duplicate check.
    /// </summary>
    internal List<Control> inside = new List<Control>();
    public Control control;

    /// <summary>
    /// Also adds a ControlLink on this object pointing at the same control.
    /// </summary>
    public void Init(Control control1)
    {
        control = control1;
        nHelp.GetOrAddComponent<ControlLink>(gameObject).control = control;
    }

    /// <summary>
    /// Only colliders that carry a ControlTriggers with an assigned control are tracked.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        var ci = col.GetComponent<ControlTriggers>();
        if (!ci)
            return;
        if (!ci.control)
            return;

        inside.Add(ci.control);
    }

    void OnTriggerExit(Collider coll)
    {
        var ci = coll.GetComponent<ControlTriggers>();
        if (!ci)
            return;
        if (!ci.control)
            return;

        inside.RemoveFast(ci.control);
    }

    /// <summary>
    /// Accepts controls outside vehicles (no parent_control) inside a cone ahead that narrows with
    /// distance: the dot must exceed 0.9 + 0.008·dist, clamped to [0.9, 0.98]. At distance 5 the
    /// threshold is 0.94, and from 10 on it is 0.98. The nearest accepted control is returned;
    /// retDist stays 9999 when there is none.
    /// </summary>
    internal Control GetForwardNear(out float retDist)
    {
        Control ret = null;
        retDist = 9999;
        for (int i = 0; i < inside.Count; i++)
        {
            Control nr = inside[i];
            // Stepping i back makes the loop re-check slot i after the removal.
            if (!nr || !nr.enabled)
            {
                inside.RemoveFast(nr); i--;
                continue;
            }
            if (!nr.parent_control)
            {
                Vector3 dir = nr.body_pos - control.body_pos;
                Vector3 dirN = dir.normalized;
                float dot = Vector3.Dot(dirN, control.body_dir);
                float dist = dir.magnitude;

                float okLevel = Mathf.Clamp(0.9f + dist * 0.008f, 0.9f, 0.98f);
                if (dot > okLevel)
                {
                    if (dist < retDist)
                    {
                        ret = nr;
                        retDist = dist;
                    }
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Works like GetForwardNear with a wider cone: threshold 0.7 + 0.008·dist, clamped to [0.7,
    /// 0.9]. That is 0.78 at distance 10 and 0.9 from 25 on.
    /// </summary>
    internal Control GetForwardNearPlayer(out float retDist)
    {
        Control ret = null;
        retDist = 9999;
        for (int i = 0; i < inside.Count; i++)
        {
            Control nr = inside[i];
            if (!nr || !nr.enabled)
            {
                inside.RemoveFast(nr); i--;
                continue;
            }
            if (!nr.parent_control)
            {
                Vector3 dir = nr.body_pos - control.body_pos;
                Vector3 dirN = dir.normalized;
                float dot = Vector3.Dot(dirN, control.body_dir);
                float dist = dir.magnitude;

                float okLevel = Mathf.Clamp(0.7f + dist * 0.008f, 0.7f, 0.9f);
                if (dot > okLevel)
                {
                    if (dist < retDist)
                    {
                        ret = nr;
                        retDist = dist;
                    }
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Scores living PlayerControls outside vehicles by facing dot divided by 1 + 0.3·distance, so
    /// nearer targets win; dot 0.8 at distance 5 scores 0.8/2.5 = 0.32. Ragdolled targets score
    /// -0.9, so one is chosen only when nothing scores above that.
    /// </summary>
    internal Control GetTargetForFight()
    {
        Control ret = null;
        float curBest = -1;
        for (int i = 0; i < inside.Count; i++)
        {
            Control nr = inside[i];
            if (!nr || !nr.enabled)
            {
                inside.RemoveFast(nr); i--;
                continue;
            }
            PlayerControl nrAs = nr as PlayerControl;

            if (!nr.parent_control && nrAs && !nrAs.isDead)
            {
                Vector3 dir = nr.body_pos - control.body_pos;
                Vector3 dirN = dir.normalized;
                float dot = Vector3.Dot(dirN, control.body_dir);
                dot /= 1 + dir.magnitude * 0.3f;
                if (nrAs.ragdoll.isRagdolled) dot = -0.9f;
                if (dot > curBest)
                {
                    curBest = dot;
                    ret = nr;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Nearest user-driven control; with ignoreInCar, users inside a vehicle are skipped.
    /// </summary>
    public Control GetUserControl(bool ignoreInCar = false)
    {
        Control ret = null;
        float distBest = 99999;
        for (int i = 0; i < inside.Count; i++)
        {
            Control nr = inside[i];
            if (!nr || !nr.enabled)
            {
                inside.RemoveFast(nr); i--;
                continue;
            }
            if (nr.input && nr.input.isUser())
            {
                if (!ignoreInCar || !nr.parent_control)
                {
                    float dist = hVec3.FastLen(ref nr.body_pos, ref control.body_pos); ;
                    if (dist < distBest)
                    {
                        ret = nr;
                        distBest = dist;
                    }
                }
            }
        }
        return ret;
    }
}
