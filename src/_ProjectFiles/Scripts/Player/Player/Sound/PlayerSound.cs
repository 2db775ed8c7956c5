/*
 * Plays a player's footstep, damage and death sounds and voice phrases through pooled particle and
 * sound objects. Each foot bone is tracked in the view transform's local space, and a step plays
 * when a foot swings forward past a small threshold and then stops moving forward. Step sounds use
 * the physics material from PlayerPhysics.contactInfo, so Init must run after the player's physics
 * is set. Damage and death sounds are chosen by gender and skipped on the server.
 */
using System;
using UnityEngine;

public class PlayerSound : MonoBehaviour
{
    PlayerControl player;
    PlayerPhysics playerPhysics;
    Foot[] foots = new Foot[2];

    internal void Init(PlayerControl setPlyaer)
    {
        player = setPlyaer;
        playerPhysics = player.physics;
        foots[0] = new Foot(this, HumanBodyBones.LeftFoot);
        foots[1] = new Foot(this, HumanBodyBones.RightFoot);
    }

    private void OnDestroy()
    {
        for (int i = 0; i < foots.Length; i++)
        {
            foots[i].Reset();
            foots[i] = null;
        }

        foots = null;
        player = null;
        playerPhysics = null;
    }

    /// <summary>
    /// Footsteps are checked only within 21 of the camera, while the player can move and off the
    /// server.
    /// </summary>
    internal void mUpdate()
    {
        if (player.distToCam < 21 && player.isCanMove() && !NetManager.isServer)
        {
            foots[0].Update();
            foots[1].Update();
        }
    }

    /// <summary>
    /// Uses the foot sound of the material last recorded in contact info, falling back to the
    /// default foot.
    /// </summary>
    void Step(Vector3 pos, float volume)
    {
        PhysicMaterialData.Foot foot = PhysicMaterialData.defFoot;
        var mat = playerPhysics.contactInfo.phMatData;
        if (mat)
        {
            foot = mat.foot;
        }
        foot.Play(pos, volume);
    }

    class Foot
    {
        PlayerSound playerSound;
        Transform footTr;
        Transform playerTr;
        float lastZ;
        bool canPlay, wasBack;

        internal Foot(PlayerSound setSound, HumanBodyBones bone)
        {
            playerSound = setSound;
            playerTr = playerSound.player.tr_view;
            footTr = playerSound.player.animator.GetBoneTransform(bone);
        }

        public void Reset()
        {
            playerSound = null;
            footTr = playerTr = null;
        }

        /// <summary>
        /// Arms when the foot's forward offset drops below 0.015. While armed and ahead of that
        /// mark, it records z as long as z keeps growing, and plays a step and disarms once it
        /// stops; volume is z^0.85, so z = 0.3 gives about 0.36.
        /// </summary>
        public void Update()
        {
            if (!footTr) return;

            float z = nHelp.localPositionByTransform(footTr, playerTr).z;
            float num = 0.015f;

            if (canPlay)
            {
                if (z > num)
                {
                    float d = z - lastZ;
                    if (d > 0)
                    {
                        lastZ = z;
                        return;
                    }
                    else if (d < num)
                    {
                        canPlay = false;
                        playerSound.Step(footTr.position, Mathf.Pow(z, 0.85f));
                        return;
                    }
                }
                else
                {
                    lastZ = z;
                    return;
                }
            }
            else if (z < num)
            {
                canPlay = true;
            }
        }
    }

    /// <summary>
    /// A change in death state, or initial life, plays the death sound. Life under 85 while alive
    /// plays a damage sound, and a drop of over 10 adds a phrase, so 100 to 80 plays both.
    /// </summary>
    internal void LiveChanget(float wasLive, bool now_dead, bool was_dead, bool isInitLive)
    {
        if (NetManager.isServer) return;

        if (now_dead != was_dead | isInitLive)
        {
            if (!player.isMale)
                CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.WomanDeadSound);

            if (player.isMale)
                CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.HumanDeadSound);
        }

        if (!isInitLive && player.live < 85 && !player.isDead)
        {
            if (!player.isMale)
                CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.WomanDamageSound);

            if (player.isMale)
                CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.HumanDamageSound);
        }

        if (!isInitLive && wasLive - player.live > 10 && !player.isDead)
        {
            if (!player.isMale)
                CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.WordForWoman[2]);

            if (player.isMale)
                CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.WordForHuman[0]);
        }
    }

    internal void PlayerExitFromCarPlaySomePhrusesIfNeed()
    {
        // Continues only when mRandom.Range01() returns 0.7 or more.
        if (mRandom.Range01() < 0.7) return;

        // A dead occupant of the seat plays a fixed phrase; otherwise a random phrase is played
        // attached to the player's view transform.
        if (player.enterTo.sit_data && player.enterTo.sit_data.who_sit_here)
        {
            if (player.enterTo.sit_data.who_sit_here.isDead)
            {
                if (!player.isMale)
                    CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.WordForWoman[6]);

                if (player.isMale)
                    CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.WordForHuman[6]);
            }
            else
            {
                if (player.isMale)
                {
                    var rrr = PlayerGlobalData.me.player_sound.WordForHuman;
                    var gg = rrr[UnityEngine.Random.Range(0, rrr.Length)];
                    CachParticles.me.PlayAll(player.tr_view, gg.gameObject);
                }

                if (!player.isMale)
                {
                    var rrr = PlayerGlobalData.me.player_sound.WordForWoman;
                    var gg = rrr[UnityEngine.Random.Range(0, rrr.Length)];
                    CachParticles.me.PlayAll(player.tr_view, gg.gameObject);
                }
            }
        }
    }
}
