/*
 * Keeps a static registry of enabled sphere hit volumes, tests rays against spheres at offsets
 * from a transform, and forwards impacts to a Control. OnEnable and OnDisable add the component to
 * list and remove it, and wasEnabled guards both so each instance is listed at most once.
 */
using System;
using System.Collections.Generic;
using Math = System.Math;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

public class IntersectionSphere : ImpactHandler
{
    private Boolean wasEnabled;
        
    public String info;
    public Single    radius = 1f;
    public Vector3[] offsets = new Vector3[1];
    public Control hitControl;

    private Transform tr;
    public HumanBodyBones bone;
    public Control control;

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.4f, 0.6f, 0.2f, 0.4f);

        if (!tr)
            tr = transform;

        // For any bone other than Hips, tr becomes that bone's transform from the parent
        // PlayerControl's animator, and isIntersect later uses this same tr.
        if (bone != HumanBodyBones.Hips){
            var ch = GetComponentInParent<PlayerControl>();
            tr = ch.animator.GetBoneTransform(bone);
        }
        for (Int32 i = 0; i < offsets.Length; i++)
            Gizmos.DrawSphere(tr.TransformPoint(offsets[i]), radius);
    }

    internal static List<IntersectionSphere> list = new List<IntersectionSphere>();
    private void OnEnable()
    {
        if (wasEnabled)
            return;

        tr = transform;
        wasEnabled = true; list.Add(this);
    }

    private void OnDisable()
    {
        if (!wasEnabled)
            return;

        wasEnabled = false; list.Remove(this);
    }

    private void OnDestroy()
    {
        // Takes the component out of list on destruction; if OnDisable already ran, the wasEnabled
        // guard turns this into a no-op.
        OnDisable();
    }

    internal override void Impact(ref Data data)
    {
        control.ImpactCallBack(ref data);
    }

    /// <summary>
    /// True as soon as any offset sphere lies on the ray, with no distance limit, using the same
    /// ray-sphere test as the shot code.
    /// </summary>
    internal Boolean isIntersect(ref Ray ray)
    {
        var origin = ray.origin;
        var dir    = ray.direction;
        var radius = this.radius;
        for (Int32 i = 0; i < offsets.Length; i++)
        {
            var pos  = tr.TransformPoint(offsets[i]);
            var m    = origin - pos;
            var b    = hVec3.Dot(ref m, ref dir);
            var c    = hVec3.Dot(ref m, ref m) - radius * radius;
            if (c > 0f && b > 0f) continue;
            var disc = b * b - c;
            if (disc < 0f) continue;

            var par = (Single)Math.Sqrt(disc);
            var res = -b - par;
            return true;
        }
        return false;
    }
}
