/*
 * Finds the PhysicMaterialData prefab for a PhysicMaterial by its name and keeps the result per
 * name, so each name is loaded from Resources only once. Wheel and Foot hold the per-ground
 * settings that wheels and feet read through ContactInfo.phMatData. Foot.Play takes a pooled copy
 * of a random step from CachParticles and plays it. The shot methods place particles and decals
 * facing the hit normal. A decal is reused from the caller's Cache when it has one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a physic material means to the game: the grip, tyre marks, particles and sound of wheels on it, the foot steps,
/// the particles and decals of shots. One per PhysicMaterial, a prefab in Resources "PhysicMaterialData/(material name)";
/// "PhysicMaterialData/Default" gives the steps on ground that has none.
/// </summary>
public class PhysicMaterialData : MonoBehaviour
{
    [System.Serializable]
    public class Wheel
    {
        public AnimationCurve Friction = AnimationCurve.Linear(0, 1, 1, 1);
        public GameObject particlesAndSound;
        public Color partilesStartColor = Color.white;
        public float soundBaseVolume = 1;
        public float soundMaxDistance = 50;
        public Material SledMat;
        public bool SledAllTimePaint;
        public float SledAddWidth;

        /// <summary>
        /// Both checks search the children on every read.
        /// </summary>
        internal bool isHaveSound => particlesAndSound && particlesAndSound.GetComponentInChildren<AudioSource>();
        internal bool isHavePartilces => particlesAndSound && particlesAndSound.GetComponentInChildren<ParticleSystem>();
    }

    [System.Serializable]
    public class Foot
    {
        public GameObject[] steps = new GameObject[0];
        public float volume = 1;

        internal void Play(Vector3 pos, float setVolume)
        {
            if (steps == null || steps.Length == 0)
                return;
            // The int Random.Range leaves out its max, so any step from 0 to Length-1 can be
            // picked.
            var step = steps[Random.Range(0, steps.Length)];
            if (!step)
                return;
            var item = CachParticles.me.Get(step);
            // The volume is the pooled item's base volume times this ground's volume times the
            // caller's, e.g. 0.8 * 1 * 0.5 = 0.4.
            if (item.sound)
                item.sound.volume = item.baseVolume * volume * setVolume;
            item.PlayAll(pos, Quaternion.identity);
        }
    }

    public Wheel wheel = new Wheel();
    public Foot foot = new Foot();
    public bool DirtSoundPlay;
    public GameObject shotParticles;
    public GameObject[] impactDecals = new GameObject[0];

    static Dictionary<string, PhysicMaterialData> byName = new Dictionary<string, PhysicMaterialData>();
    static Foot _defFoot;

    internal static Foot defFoot
    {
        get
        {
            if (_defFoot == null)
            {
                var def = Resources.Load<PhysicMaterialData>("PhysicMaterialData/Default");
                // Without a Default prefab, an empty Foot is kept, so Play returns at once and the
                // load is not tried again.
                _defFoot = def ? def.foot : new Foot();
            }
            return _defFoot;
        }
    }

    internal static PhysicMaterialData Get(PhysicMaterial mat)
    {
        if (!mat)
            return null;
        // An instanced material is named "X (Instance)"; stripping that suffix lets it share X's
        // prefab and cache entry.
        string name = mat.name.Replace(" (Instance)", "");
        PhysicMaterialData data;
        if (!byName.TryGetValue(name, out data))
        {
            data = Resources.Load<PhysicMaterialData>("PhysicMaterialData/" + name);
            // A null result is stored too, so a name without a prefab is not looked up again.
            byName.Add(name, data);
        }
        return data;
    }

    internal void ShotParticles(Vector3 pos, hPhysics.RayShotResult hit)
    {
        if (shotParticles)
            CachParticles.me.PlayAll(pos, Quaternion.FromToRotation(Vector3.up, hit.hitNormal), shotParticles);
    }

    /// <summary>A decal of a hit at pos on a surface of the normal, tinted; taken from free (the caller's unused ones) or made.</summary>
    internal Transform CreateImpactDecal(ref Vector3 pos, ref Vector3 normal, Color color, int decalIdx, Cache<Transform> free)
    {
        Transform tr = free.GetOne();
        if (!tr)
        {
            // decalIdx is clamped, e.g. 5 with 3 decals gives the last one; with no decals an
            // empty object is made.
            GameObject from = impactDecals.Length > 0 ? impactDecals[Mathf.Clamp(decalIdx, 0, impactDecals.Length - 1)] : null;
            tr = (from ? Instantiate(from) : new GameObject("ImpactDecal")).transform;
        }
        tr.gameObject.SetActive(true);
        // The 0.005 m lift keeps the decal just off the surface, and LookRotation(-normal) points
        // its forward into it.
        tr.SetPositionAndRotation(pos + normal * 0.005f, Quaternion.LookRotation(-normal));
        // The property block tints each renderer without creating per-renderer material copies.
        var block = new MaterialPropertyBlock();
        block.SetColor("_Color", color);
        foreach (var r in tr.GetComponentsInChildren<Renderer>())
            r.SetPropertyBlock(block);
        return tr;
    }
}
