/*
 * Scene-wide holder of designer-assigned player assets: jump capsule curves, hit and shot
 * particles, sound prefabs, weapon prefabs, ragdoll setups and a minimap marker for dead players.
 * Awake publishes the instance through the static me, so the last awakened instance wins and reads
 * before any Awake see null.
 */
using System;
using UnityEngine;

public class PlayerGlobalData : MonoBehaviour
{
    public PlayerGlobalData.JumpData jumpData;
    internal static PlayerGlobalData me;
    public ParticleSystem[] impactParticles;
    public ParticleSystem[] HandHitParticles;
    public PlayerGlobalData.PlayerSoundData player_sound;
    public PlayerGlobalData.ShotParticle[] ShotsParticles;
    public AnimationCurve speedCurve;
    public PlayerGlobalData.Weapones weapones;
    public RagDoll ragDoll;
    public RagDoll ragdoll_pubg_skelect;
    [SerializeField]
    private GameObject PlayerDead_MiniMapIcon;

    private void Awake()
    {
        PlayerGlobalData.me = this;
    }

    /// <summary>
    /// Spawns a copy of the marker prefab at the given position; does nothing when no instance has
    /// awoken.
    /// </summary>
    internal static void ShowPlayerDead_MiniMapIcon(Vector3 pos)
    {
        if (!PlayerGlobalData.me)
            return;
        UnityEngine.Object.Instantiate<GameObject>(PlayerGlobalData.me.PlayerDead_MiniMapIcon).transform.position = pos;
    }

    [Serializable]
    public class Weapones
    {
        public GameObject Gun;
        public GameObject Uzi;
        public GameObject Ak47;
        public GameObject M4A1;
        public GameObject Famas;
        public GameObject MP5;
        public GameObject Usp;
        public GameObject Bison;
        public GameObject Deagle;
        public GameObject Detonator;
        public GameObject Bomb;
        public GameObject Chainsaw;
    }

    /// <summary>
    /// Five capsule-size curves, one per named case.
    /// </summary>
    [Serializable]
    public class JumpData
    {
        public AnimationCurve capsuleSize_Hide;
        public AnimationCurve capsuleSize_Over;
        public AnimationCurve capsuleSize_Low;
        public AnimationCurve capsuleSize_VeryLow;
        public AnimationCurve capsuleSize_None;
    }

    [Serializable]
    public class PlayerSoundData
    {
        public GameObject[] armShots;
        public GameObject armShootAir;
        public GameObject armShootAirWoman;
        public GameObject HumanJumpSound;
        public GameObject HumanDamageSound;
        public GameObject WomanJumpSound;
        public GameObject WomanDamageSound;
        public GameObject HumanDeadSound;
        public GameObject WomanDeadSound;
        public GameObject[] WordForHuman;
        public GameObject[] WordForWoman;
        public GameObject GetOutofHere;
        public GameObject GoodByeWoman;
        public GameObject ReLoadSound;
        public GameObject DressSound;
        public GameObject GilzSound;
    }

    /// <summary>
    /// Pairs a shot particle prefab with a MinDist value.
    /// </summary>
    [Serializable]
    public struct ShotParticle
    {
        public GameObject Particle;
        public float MinDist;
    }
}
