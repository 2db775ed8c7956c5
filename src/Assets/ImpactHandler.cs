/*
 * Base component that receives impacts: the sender fills a Data struct and Impact passes it by
 * reference to call_back, which may change it. Subclasses can override Impact; otherwise call_back
 * must be assigned.
 */
using UnityEngine;

public class ImpactHandler : MonoBehaviour
{
    internal enum Type
    {
        Impact,
        Shot,
        Mine,
        HandHit,
    }

    public struct Data
    {
        internal Vector3 pos;
        internal Vector3 dir;
        internal float impVal;
        internal float explosionRad;
        internal Control from;
        internal Type type;
        internal bool needBodyImpulce;
        internal WhoKill who;
        internal InputControl whoDidItInput;
        internal bool isNeedDefParticles;
        internal bool isHitRagdollInside;
        internal PlayerRagDoll_Item hitRagDollItem;
        public float humanDamage;
    }

    public delegate void ImactCallBack(ref Data p);

    public ImactCallBack call_back;

    internal virtual void Impact(ref Data data)
    {
        call_back(ref data);
    }
}
