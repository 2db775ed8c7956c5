/*
 * Traces bullets as instant ray casts and applies what they hit: impact handlers, rigidbody
 * impulses, human damage, hit particles and AI reactions to nearby shots. Add fills a shared work
 * item and traces it at once. FixedUpdate updates queued items, moves finished ones to a reuse
 * list and disables the component once none remain. All items share one static ImpactHandler.Data,
 * which ShotTo fills and Update reads back after the handler has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Shots : MonoBehaviour
{
    public static Shots me;
    public GameObject testParticles;

    private class Item
    {
        internal Vector3 createPos;
        internal Vector3 pos;
        internal Vector3 dir;
        internal Single speed;
        internal Single createSpeed;
        internal Single loseSpeed;
        internal Single mass;
        internal WhoKill who;
        /// <summary>
        /// Static, so any field that ShotTo does not set keeps its value from the previous shot.
        /// </summary>
        private static ImpactHandler.Data data;

        private Ray ray;
        private RaycastHit hit;
        private PlayerRagDoll_Item ragDollItem;
        public Single humanDamage;
        internal Boolean Update()
        {
            ray = new Ray(pos, dir);
            ragDollItem = null;
            Single dist = 500f;

            hPhysics.RayShotResult hit;
            // Casts up to 500 units from the current position along dir, passing the shooter's
            // control to the physics query.
            hit = hPhysics.RaycastShot(ray, dist, who.control);
            if (hit.haveResult)
            {
                if (hit.needCreateGlassDecal)
                    hit.needCreateGlassDecal.CreateGlassDecal(ref hit);

                if (!hit.phMat)
                    hit.phMat = PhMatByTriangleIndex.Get(hit.collider, hit.triangleIndex);

                ragDollItem = hit.ragDollItem;

                ShotTo(hit);
                if (data.isHitRagdollInside)
                    if (data.hitRagDollItem.player != who.control)
                    {
                        // When the first hit lies closer than the ragdoll hit, the ragdoll impact
                        // is cut to 30%.
                        if (hit.dist < hit.ragDollDist)
                            data.impVal *= 0.3f;

                        data.hitRagDollItem.Impact(ref data);
                    }

                data.who.Reset();
                return true;
            }
            return true;
        }

        private void ShotTo(hPhysics.RayShotResult hit)
        {
            var dist = (pos - hit.point).magnitude;
            // Pulls pos back to 0.3 units short of the hit point along the ray, so effects spawn
            // in front of the surface; a hit 10 units away leaves pos at 9.7.
            dist -= 0.3f;
            pos = ray.GetPoint(dist);

            // Both flags are set before the handler runs, so the handler can clear them to
            // suppress the body impulse or the default particles.
            data.needBodyImpulce = true;
            data.isNeedDefParticles = true;
            var fromCreate = (createPos - hit.point).magnitude;
            // The impulse falls off with distance from the muzzle: speed 800, mass 0.01 and 100
            // units travelled give 8 / 2 * 0.8 = 3.2.
            var impVal = createSpeed * mass / (1f + fromCreate * 0.01f) * 0.8f;            
            var impHand = hit.collider.GetComponent<ImpactHandler>();
            if (impHand)
            {
                data.pos = pos;
                data.dir = dir;
                data.type = ImpactHandler.Type.Shot;
                data.who  = who;
                data.impVal = impVal;
                data.humanDamage = CaclHumanDamage(ref hit);
                data.isHitRagdollInside = false;
                data.hitRagDollItem = ragDollItem;
                impHand.Impact(ref data);
            }

            if (hit.rigidbody && data.needBodyImpulce && !hit.rigidbody.isKinematic)
                BodyImp(hit.rigidbody, impVal, hit.point);

            if(!NetManager.isServer){
                if (hit.phMat)
                {
                    // This local holds the material data; the else branch reads the static
                    // ImpactHandler.Data.
                    var data = PhysicMaterialData.Get(hit.phMat);
                    if (data)
                        data.ShotParticles(pos, hit);
                }
                else if (data.isNeedDefParticles)
                    CachParticles.me.PlayAll(pos, Quaternion.identity, me.testParticles);

                CheckNearTrafficShot(hit);
            }
        }

        private void CheckNearTrafficShot(hPhysics.RayShotResult hit)
        {
            if (!NetManager.isSingleMode)
                return;

            if (!hit.whoShoot || !hit.whoShoot.input || !hit.whoShoot.input.isUser())
                return;

            var list = ControlArray.byType(ControlArray.Type.Human).used_items;
            foreach (var it in list)
            {
                var traffic = it.control as PlayerControl;
                var who     = hit.whoShoot;
                if (!traffic || !who || !traffic.input || !traffic.input.ai)
                    continue;

                Single hitDis = (traffic.body_pos - hit.point).magnitude;
                Single whoDis = (traffic.body_pos - who.body_pos).magnitude;
                // AI humans react to the shot when they are within 5 units of the impact and
                // within 30 units of a user shooter.
                if (hitDis < 5f && whoDis < 30f)
                    traffic.input.ai.NearShooting(hit.whoShoot);
            }
        }

        private Single CaclHumanDamage(ref hPhysics.RayShotResult hit)
        {
            // pos already sits 0.3 units before the hit point, so the distance is measured from
            // there, divided by 100 and capped at 10. The product is clamped to 2..60: a base of
            // 30 on a head with an armor factor of 1 gives 45 times a random factor of about
            // 0.8..1.
            var dist = Math.Min((hit.point - pos).magnitude / 100f, 10f);

            var distMul   = 1f - dist * 0.1f;
            var randMul   = mRandom.Range(0.8f - Math.Min(dist * 0.1f, 0.2f), 1f);
            var impulceMul = GetImpulceMulByHumanBodyType(ref hit);
            var armorMul  = GetArmorMul(ref hit, humanDamage);
            return Mathf.Clamp(humanDamage * distMul * randMul * impulceMul * armorMul, 2f, 60f);
        }

        private Single GetImpulceMulByHumanBodyType(ref hPhysics.RayShotResult hit)
        {
            if (!hit.isHitPlayer)
                return 1f;

            // Head hits take 1.5x, upper limbs 0.7x and lower limbs 0.5x; any other bone, or a hit
            // that is not on a player, takes 1x.
            if (hit.hitBone == HumanBodyBones.Head)
                return 1.5f;
            else if (hit.hitBone == HumanBodyBones.LeftUpperArm || hit.hitBone == HumanBodyBones.RightUpperArm)
                return 0.7f;
            else if (hit.hitBone == HumanBodyBones.LeftLowerArm || hit.hitBone == HumanBodyBones.RightLowerArm)
                return 0.5f;
            else if (hit.hitBone == HumanBodyBones.LeftUpperLeg || hit.hitBone == HumanBodyBones.RightUpperLeg)
                return 0.7f;
            else if (hit.hitBone == HumanBodyBones.LeftLowerLeg || hit.hitBone == HumanBodyBones.RightLowerLeg)
                return 0.5f;

            return 1f;
        }

        private Single GetArmorMul(ref hPhysics.RayShotResult hit, Single damage)
        {
            // The server skips armor and uses 1.
            if (!hit.isHitPlayer || NetManager.isServer)
                return 1f;
            return hit.hitPlayer.armor.GetBulletHitMul(hit.hitBone, damage);
        }

        private void BodyImp(Rigidbody rb, Single impulce, Vector3 hit_pos)
        {
            var mass = rb.mass;
            // The impulse is cut to 10%, and bodies lighter than 100 take only part of it: mass 50
            // gives 0.2 + 0.4 = 0.6 of it, while 100 or more keeps all of it.
            impulce *= 0.1f;
            if (mass < 100f)
                impulce *= 0.2f + (mass / 100f * 0.8f);
            rb.AddForceAtPosition(dir * impulce * 50f, pos);
        }
    }

    private List<Item> items = new List<Item>();
    private List<Item> cachedItems = new List<Item>();
    private Item workItem = new Item();
    public Int32 count;

    private void Awake()
    {
        me = this;
    }

    internal void Add(Vector3 pos, Vector3 dir, Single speed, Single mass, WhoKill who, Weapone.Type weaponeType = Weapone.Type.Unknow, float alphaDamage = 1f)
    {
        // Reuses the single workItem and traces it at once, so the shot resolves within this call.
        var it = workItem;
        it.pos = it.createPos = pos;
        it.dir = dir;
        it.speed = it.createSpeed = speed;
        it.loseSpeed = speed * 0.1f;
        it.mass = mass;
        it.who = who;
        it.humanDamage = WeaponeData.GetHumanDamage(weaponeType) * alphaDamage;
        it.Update();
    }

    private Item GetItem()
    {
        // Takes a pooled item when one is available, otherwise allocates a new one, and registers
        // it as active.
        var it = cachedItems.NotEmpty() ? cachedItems.PopBack() : new Item();
        items.Add(it);
        return it;
    }

    private void FixedUpdate()
    {
        count = items.Count;
        for (Int32 i = 0; i < count; i++)
        {
            var it = items[i];
            if (it.Update())
            {
                // i and count step back after RemoveAt so the item shifted into this slot is not
                // skipped.
                items.RemoveAt(i);
                cachedItems.Add(it);
                it.who.Reset();
                i--;
                count--;
            }
        }

        count = items.Count;
        if (count == 0)
            this.enabled = false;
    }
}
