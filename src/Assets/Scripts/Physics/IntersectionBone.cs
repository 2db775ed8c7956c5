/*
 * Tests a shot ray against spheres placed at offsets on one character bone. On a hit it fills the
 * shot result with this bone, the distance and the player's body and collider. Impacts are passed
 * on to the owning PlayerControl.
 */
using System;
using Math = System.Math;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

public class IntersectionBone : ImpactHandler
{
    private Boolean wasEnabled;
        
    public Single    radius = 1f;
    public Vector3[] offsets = new Vector3[1];

    public PlayerControl playerControl;
    public Transform tr;
    public HumanBodyBones bone;

    internal override void Impact(ref Data data)
    {
        playerControl.ImpactCallBack(ref data);
    }

    /// <summary>
    /// Returns at the first offset sphere the ray reaches no farther than shot.hitDist, which need
    /// not be the nearest of them. With origin (0,0,0), direction (0,0,1), centre (0,0,5) and
    /// radius 1, b = -5, c = 24, disc = 1 and the distance is 5 - 1 = 4; an origin inside a sphere
    /// is clamped to 0.
    /// </summary>
    public Boolean ProcessShot(ref Ray ray, ref hPhysics.RayShotResult shot)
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
            var res = -b - (Single)Math.Sqrt(disc);
            if (res < 0f) res = 0f;
            if (res > shot.hitDist) continue;

            shot.isHitPlayer   = true;
            shot.hitBone       = bone;
            shot.hitDist       = res;
            shot.rigidbody     = playerControl.body;
            shot.collider      = playerControl.body.GetComponent<Collider>();
            shot.hitNormal     = dir * -1f;
            shot.haveResult    = true;
            return true;
        }
        return false;
    }
}
