using System;
using Math = System.Math;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

public class PlayerShotsBones : MonoBehaviour
{
    /// <summary>
    /// One bone's spheres. Offsets are local to tr and share one radius.
    /// </summary>
    [Serializable] public struct Bone
    {
        public Single    radius;
        public Vector3[] offsets;
        public Transform tr;
        public HumanBodyBones bone;

        //=> Let's take the object’s position p, subtract the ray origin o and then take the dot product with ray normalized vector v(это и есть «уже матрица»): 
        //=m = p-o;t = m⋅v
        //Next, to calculate the ray-sphere intersection we can use the following formula(r is the sphere’s radius): 
        //=(p-o)⋅(p-o)-r2 = (m+tv)⋅(m+tv)-r2 = m⋅m+2(m⋅v)t+tv⋅tv-r2 = t2+2(m⋅v)t+m⋅m-r2
        //Here we arrived to a quadratic equation after using the distributive property of the dot product.This equation has the form ax2+bx+c = 0 where:
        //a = 1(remember |v| = 1)
        //b = 2(m⋅v)
        //c = m⋅m-r2
        //We can find the number of solutions by looking at the determinant:D = b2-4ac. If D < 0 there is no solution.If D ≥ 0 we can find the solutions by:
        //=(-b±sqrt(D))/(2a)
        public Boolean ProcessShot(ref Ray ray, ref hPhysics.RayShotResult shot)
        {
            var origin = ray.origin;
            var dir    = ray.direction;
            var radius = this.radius;
            for (Int32 i = 0; i < offsets.Length; i++)
            {
                var pos  = tr.TransformPoint(offsets[i]);
                var m    = origin - pos;
                // The code uses m = o - p, the reverse sign of the note above, so b is half the
                // formula's b and the roots are -b ± sqrt(b*b - c). Example: o=(0,0,-5), p=0, r=1,
                // v=(0,0,1) gives b=-5, c=24, disc=1 and t=4.
                var b    = hVec3.Dot(ref m, ref dir);
                var c    = hVec3.Dot(ref m, ref m) - radius * radius;
                // Outside the sphere (c > 0) and facing away (b > 0) means no hit, whatever disc
                // would be.
                if (c > 0f && b > 0f) continue;
                var disc = b * b - c;
                if (disc < 0f) continue;
                var res = -b - (Single)Math.Sqrt(disc);
                // An origin inside the sphere yields a negative root, which is clamped to a hit at
                // distance 0.
                if (res < 0f) res = 0f;
                // shot.hitDist acts as the current nearest distance. A farther sphere never
                // replaces it.
                if (res > shot.hitDist) continue;

                shot.hitBone  = bone;
                shot.hitDist  = res;
                return true;
            }
            return false;
        }
    }

    public Bone[] bones;
    public PlayerControl playerControl;

    /// <summary>
    /// Every bone is tested, not just up to the first hit. Each bone accepts only a closer
    /// distance, so shot ends holding the nearest bone. The result is true if any bone improved the
    /// hit.
    /// </summary>
    public Boolean ProcessShot(ref Ray ray, ref hPhysics.RayShotResult shot)
    {
        var hit = false;
        for (Int32 i = 0; i < bones.Length; i++)
            if (bones[i].ProcessShot(ref ray, ref shot)) {
                shot.hitPlayer     = playerControl;
                shot.rigidbody     = playerControl.body;
                shot.collider      = playerControl.body.GetComponent<Collider>();
                shot.isHitPlayer   = true;
                shot.hitNormal     = ray.direction * -1f;
                shot.haveResult    = true;
                hit                = true;
            }
        return hit;
    }
}
