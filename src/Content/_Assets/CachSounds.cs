/*
 * Pools instantiated copies of sound effect prefabs, keyed by source prefab, and replays their
 * sound, particles, UV animators and light curve at a given position. Item collects these
 * components when it instantiates the copy. Get reuses a copy of the same source once CanReUse
 * reports it has finished, and otherwise instantiates another. Unlike CachParticles, the play
 * methods here also run on the server, and PlayAll does not activate the copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class CachSounds : MonoBehaviour {

    private static CachSounds _instance;
    static internal CachSounds me {
        get {
            if (_instance == null) {
                var go = new GameObject("CachSounds");
                _instance = go.AddComponent<CachSounds>();
                go.transform.SetParent(Nuligine.me.transform);
            }
            return CachSounds._instance;
        }
    }

    public class Item {
        internal GameObject fromObject;
        internal GameObject obj;
        internal ParticleSystem[] systesm;
        internal UVTextureAnimator[] uv_animators;
        internal AudioSource sound;
        internal AudioInfo audioInfo;
        internal LightCurve lightCurve;
        uint playInFrameID;
        internal Color startColor;

        internal Item(GameObject from) {
            fromObject = from;
            obj = GameObject.Instantiate(fromObject);
            // transform reads obj.transform, so this must come after obj is assigned.
            transform.SetParent(CachSounds.me.transform);
            systesm = obj.GetComponentsInChildren<ParticleSystem>();
            // startColor is taken from the first particle system only and stays at its default
            // when there is none.
            if (systesm.Length > 0)
                startColor = systesm[0].startColor;
            uv_animators = obj.GetComponentsInChildren<UVTextureAnimator>();
            sound = obj.GetComponentInChildren<AudioSource>();
            lightCurve = obj.GetComponentInChildren<LightCurve>();
            if (sound) {
                audioInfo = sound.GetComponent<AudioInfo>();
            }
        }

        /// <summary>
        /// Free when no system holds particles, no UV animator is playing and the current frame is
        /// strictly past playInFrameID; for example, playing in frame 100 sets 105, so the item
        /// frees from frame 106, one frame later than in CachParticles.
        /// </summary>
        public bool CanReUse() {
            if (systesm != null) {
                for (int i = 0; i < systesm.Length; i++) {
                    if (systesm[i].particleCount > 0) {
                        return false;
                    }
                }
            }
            if (uv_animators != null)
                for (int i = 0; i < uv_animators.Length; i++) {
                    if (uv_animators[i].isPlayed()) {
                        return false;
                    }
                }
            return (nTime.curFrameID > playInFrameID) && true;
        }

        /// <summary>
        /// Loop is cleared on every system so each finishes on its own, and AudioInfo is applied
        /// before the sound plays; playInFrameID then blocks reuse for the next frames.
        /// </summary>
        internal void PlayAll(Vector3 pos, Quaternion rot) {
            obj.transform.position = pos;
            obj.transform.rotation = rot;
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

        internal Transform transform {
            get { return obj.transform; }
        }
    }
    private List<Item> items = new List<Item>();

    /// <summary>
    /// Private, so copies are obtained only through PlayAll; the linear search reuses the first
    /// finished copy of the same source.
    /// </summary>
    Item Get(GameObject of) {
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
        var obj = Get(go);

        obj.PlayAll(transform1.position, transform1.rotation);

    }
    internal void PlayAll(Vector3 pos, Quaternion rot, GameObject go) {

        var e1 = Get(go);
        e1.PlayAll(pos, rot);
    }

}
