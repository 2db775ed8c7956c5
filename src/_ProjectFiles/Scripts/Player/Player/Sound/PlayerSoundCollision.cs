/*
 * Pools collision AudioSources in a static list and picks one for each player impact. Shot and
 * hand-hit impacts only spawn particles. Other impacts need enough impulse, a camera within 50 and
 * 80 game-time units since the player's last collision sound. The chosen source is an idle one
 * whose impact range covers the impulse and that played least recently.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerSoundCollision : MonoBehaviour
{
    static List<PlayerSoundCollision> arr = new List<PlayerSoundCollision>();
    public AudioSource sound;
    public float impactMin;
    public float impactMax;

    float lastPlay;
    float mulVolume;

    void Awake()
    {
        arr.Add(this);
        // The inspector volume is kept as the multiplier for impact-scaled volume.
        mulVolume = sound.volume;
    }

    void OnDestroy()
    {
        arr.Remove(this);
    }

    public static void NewImpact(float imp, ref ImpactHandler.Data data, PlayerControl player)
    {
        if (NetManager.isServer || player.distToCam > 150) return;

        if (data.type == ImpactHandler.Type.Shot)
        {
            ShotParticles(ref data);
            return;
        }

        if (data.type == ImpactHandler.Type.HandHit)
        {
            HandHitParticles(ref data);
            return;
        }
        if (imp < 30 || nTime.Game - player.lastCollisionSound < 80) return;
        if (player.distToCam > 50) return;

        player.lastCollisionSound = nTime.Game;

        PlayerSoundCollision rr = null;

        for (int i = 0; i < arr.Count; i++)
        {
            PlayerSoundCollision p = arr[i];
            if (p.sound.isPlaying) continue;
            if (p.impactMin > imp) continue;
            if (p.impactMax < imp) continue;

            if (rr == null || p.lastPlay < rr.lastPlay) rr = p;
        }

        if (rr)
        {
            Vector3 pos = data.pos;
            // Contact points less than 0.5 above body_pos are raised by 0.5.
            if (data.pos.y - player.body_pos.y < 0.5f) pos = data.pos + new Vector3(0, 0.5f, 0);
            rr.transform.position = pos;
            rr.lastPlay = player.lastCollisionSound;
            // Impulse 200 gives 0.5 of the base volume; 400 or more gives full volume.
            rr.sound.volume = Mathf.Clamp01(imp / 400f) * rr.mulVolume;
            rr.sound.Play();

            // Above 100 an impact particle plays: effs[0] up to 180, effs[2] above 180 and effs[1]
            // above 230.
            if (imp > 100)
            {
                var effs = PlayerGlobalData.me.impactParticles;
                ParticleSystem impPasrt = effs[0];
                if (imp > 230)
                {
                    impPasrt = effs[1];
                }
                else if (imp > 180)
                {
                    impPasrt = effs[2];
                }
                CachParticles.me.PlayAll(pos, Quaternion.identity, impPasrt.gameObject);
            }
        }
    }

    static void HandHitParticles(ref ImpactHandler.Data data)
    {
        // Index 1 when the first roll exceeds 0.9, else 2 when a second roll does, else 0, clamped
        // to the last entry.
        int mod = mRandom.Range01() > 0.9 ? 1 : 0;
        if (mod == 0 && mRandom.Range01() > 0.9) mod = 2;

        var ps = PlayerGlobalData.me.HandHitParticles;
        if (mod >= ps.Length) mod = ps.Length - 1;
        GameObject obj = ps[mod].gameObject;

        CachParticles.me.PlayAll(data.pos, Quaternion.FromToRotation(Vector3.up, data.dir), obj);
    }

    static void ShotParticles(ref ImpactHandler.Data data)
    {
        // Plays the first entry whose MinDist is not greater than the camera distance, so entry
        // order decides; if every MinDist exceeds it, nothing plays.
        float dist = hCamera.GetMinDist(ref data.pos);

        var ps = PlayerGlobalData.me.ShotsParticles;
        for (int i = 0; i < ps.Length; i++)
        {
            var p = ps[i];
            if (!(dist < p.MinDist))
            {
                CachParticles.me.PlayAll(data.pos, Quaternion.FromToRotation(Vector3.up, data.dir), p.Particle);
                return;
            }
        }
    }
}
