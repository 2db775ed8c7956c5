/*
 * Pools instantiated copies of particle effect prefabs, keyed by source prefab, and replays them
 * at a given position and rotation. Each Item collects the copy's particle systems, UV animators,
 * first AudioSource with its AudioInfo, and LightCurve once, when it is built, so PlayAll can
 * restart all of them without further lookups. Get hands back an existing copy only when CanReUse
 * says it has finished; otherwise it instantiates another, so the pool grows to the number of
 * effects playing at once. The public play methods do nothing on the server.
 */
using System.Collections.Generic;
using UnityEngine;

public class CachParticles : MonoBehaviour {
    private static CachParticles _instance;
    static internal CachParticles me {
        get {
            if (_instance == null) {
                var go = new GameObject("CachParticles");
                _instance = go.AddComponent<CachParticles>();
                go.transform.SetParent(Nuligine.me.transform);
            }
            return CachParticles._instance;
        }
    }
    /// <summary> 
    /// Cach partiles and simulate new appear if used :| 
    /// </summary>
    public class Item {
        internal ParticleSystem[] systesm;
        internal UVTextureAnimator[] uv_animators;
        internal GameObject fromObject;
        internal GameObject obj;
        internal AudioSource sound;
        /// <summary>
        /// Volume of the sound as found at construction, kept alongside the sound.
        /// </summary>
        internal float baseVolume;
        internal AudioInfo audioInfo;
        internal LightCurve lightCurve;
        internal Transform transform;
        /// <summary>
        /// Frame number before which the item counts as busy. PlayAll sets it five frames ahead so
        /// that a just-started effect, whose systems may not report IsAlive yet, is not handed out
        /// again; for example, playing in frame 100 gives 105, so CanReUse stays false for frames
        /// 100 to 104.
        /// </summary>
        uint playInFrameID;

        /// <summary>
        /// While true, CanReUse refuses the item regardless of its playback state.
        /// </summary>
        internal bool isBusy;

        /// <summary>
        /// Destroys the copy and clears every reference, including the array slots, so the item
        /// cannot be played again.
        /// </summary>
        public void RemoveIt() {
            if (obj) GameObject.Destroy(obj.gameObject);

            fromObject = null;
            obj = null;
            sound = null;
            audioInfo = null;
            lightCurve = null;
            transform = null;
            if (systesm != null)
                for (int i = 0; i < systesm.Length; i++)
                    systesm[i] = null;
            if (uv_animators != null)
                for (int i = 0; i < uv_animators.Length; i++)
                    uv_animators[i] = null;
            systesm = null;
            uv_animators = null;
        }

        /// <summary>
        /// Instantiates the source and collects all components once; audioInfo and baseVolume are
        /// set only when a child AudioSource exists.
        /// </summary>
        internal Item(GameObject from) {

            fromObject = from;
            obj = GameObject.Instantiate(fromObject);
            transform = obj.transform;
            transform.SetParent(CachParticles.me.transform);
            systesm = obj.GetComponentsInChildren<ParticleSystem>();
            uv_animators = obj.GetComponentsInChildren<UVTextureAnimator>();
            sound = obj.GetComponentInChildren<AudioSource>();
            lightCurve = obj.GetComponentInChildren<LightCurve>();
            if (sound) {
                audioInfo = sound.GetComponent<AudioInfo>();
                baseVolume = sound.volume;
            }
        }

        /// <summary>
        /// An item is reusable only when it is not busy, at least five frames have passed since its
        /// last PlayAll, no particle system is alive and no UV animator is still playing.
        /// </summary>
        public bool CanReUse() {
            if (isBusy) return false;
            if (nTime.curFrameID < playInFrameID) return false;
            if (systesm != null)
                for (int i = 0; i < systesm.Length; i++) {
                    if (systesm[i].IsAlive()) {
                        return false;
                    }
                }
            if (uv_animators != null)
                for (int i = 0; i < uv_animators.Length; i++) {
                    if (uv_animators[i].isPlayed()) {
                        return false;
                    }
                }
            return true;
        }

        /// <summary>
        /// Looping is switched off on every system before Play, so a reused effect ends and can be
        /// freed again. Play(false) starts each system on its own because all child systems are
        /// already in systesm, and AudioInfo is applied before the sound starts.
        /// </summary>
        internal void PlayAll(Vector3 pos, Quaternion rot) {

            obj.transform.SetPositionAndRotation(pos, rot);
            obj.SetActive(true);
            for (int i = 0; i < systesm.Length; i++) {
                var pt = systesm[i];
                pt.loop = false;
                pt.Play(false);
            }

            if (sound != null) {
                if (audioInfo)
                    audioInfo.Apply(sound);
                sound.Play();
            }

            for (int i = 0; i < uv_animators.Length; i++) {
                uv_animators[i].RePlay();
            }

            if (lightCurve)
                lightCurve.Play();

            playInFrameID = nTime.curFrameID + 5;
        }
    }
    private List<Item> items = new List<Item>();

    /// <summary>
    /// Source-keyed linear search; a new Item is added when no existing copy can be reused.
    /// </summary>
    internal Item Get(GameObject of) {
        for (int i = 0; i < items.Count; i++) {
            var e = items[i];
            if (e.fromObject == of) {
                if (e.CanReUse()) {
                    return e;
                }
            }
        }

        var e1 = new Item(of);
        items.Add(e1);
        return e1;
    }

    internal void PlayAll(Transform transform1, GameObject go) {
        if (NetManager.isServer) return;
        var obj = Get(go);
        obj.PlayAll(transform1.position, transform1.rotation);
    }
    /// <summary>
    /// Returns null on the server, so callers must check the result.
    /// </summary>
    internal Item GetAndPlayAll(Transform transform1, GameObject go) {
        if (NetManager.isServer) return null;
        var obj = Get(go);
        obj.PlayAll(transform1.position, transform1.rotation);
        return obj;
    }
    internal void PlayAll(Vector3 pos, Quaternion rot, GameObject go) {
        if (NetManager.isServer) return;
        var e1 = Get(go);
        e1.PlayAll(pos, rot);
    }


    /// <summary>
    /// Removes only items that CanReUse accepts; effects still playing or busy stay in the pool.
    /// The i-- after RemoveAt revisits the element that shifted into slot i.
    /// </summary>
    internal static void RemveAllCache() {
        var arr = me.items;
        for (int i = 0; i < arr.Count; i++) {
            var e = arr[i];
            if (e.CanReUse()) {
                e.RemoveIt();
                arr.RemoveAt(i);
                i--;
            }
        }
    }
}
