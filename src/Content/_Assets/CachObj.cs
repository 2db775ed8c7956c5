/*
 * Keeps a pool of instantiated copies of prefabs, keyed by the prefab each copy came from, so
 * objects can be handed out again instead of instantiated each time. Get looks for an entry of the
 * same source whose canUse is true and reactivates it; otherwise it instantiates a new copy
 * parented to the pool. ReturnToCach and ReturnToCach_WaitPartiles mark an entry unused and move
 * it back under the pool object. That object is created lazily on first access to me and parented
 * under Nuligine.me, and RemveAllCache destroys only entries that are free at the moment of the
 * call.
 */
using System.Collections.Generic;
using UnityEngine;

public class CachObj : MonoBehaviour {
    private static CachObj _instance;

    /// <summary>
    /// Creates the pool GameObject on first use; if it has been destroyed, the Unity null check
    /// makes the next access build a new one.
    /// </summary>
    static internal CachObj me {
        get {
            if (_instance == null) {
                var go = new GameObject("CachObj");
                _instance = go.AddComponent<CachObj>();
                go.transform.SetParent(Nuligine.me.transform);
            }
            return CachObj._instance;
        }
    }

    internal List<Item> items = new List<Item>();

    /// <summary>
    /// Linear search over all entries; an entry is reused only if it came from the same source
    /// object and canUse is true. With auto_enable the entry is reactivated through
    /// SetActive(false), which marks it used and turns emission back on but does not resimulate
    /// particles. A newly instantiated copy is added already marked as used, in whatever active
    /// state Instantiate gave it.
    /// </summary>
    internal Item Get(GameObject of, bool auto_enable = true) {
        for (int i = 0; i < items.Count; i++) {
            var e = items[i];
            if (e.fromObject == of) {
                if (e.canUse) {
                    if (auto_enable)
                        e.SetActive(false);
                    return e;
                }
            }
        }

        var e1 = new Item();
        e1.obj = Instantiate(of);
        e1.obj.transform.SetParent(me.transform);
        e1.fromObject = of;
        items.Add(e1);
        return e1;
    }

    /// <summary>
    /// Same lookup as Get with auto_enable on, then places the copy at pos with rotation rot.
    /// </summary>
    internal Item Get(Vector3 pos, Quaternion rot, GameObject go) {
        var it = Get(go);
        it.obj.transform.position = pos;
        it.obj.transform.rotation = rot;
        return it;
    }

    /// <summary>
    /// Registers an object that was not taken from the pool. If obj is already tracked, an error is
    /// logged and the existing entry is returned unchanged; otherwise a new entry is added and at
    /// once deactivated and reparented under the pool.
    /// </summary>
    internal Item ReturnToCach(GameObject obj, GameObject fromGameObject) {
        for (int i = 0; i < items.Count; i++) {
            if (items[i].obj == obj) {
                Debug.LogError("Already exists in CachObj " + obj.name);
                return items[i];
            }
        }

        var e1 = new Item();
        e1.obj = obj;
        e1.fromObject = fromGameObject;
        items.Add(e1);
        e1.ReturnToCach();
        return e1;
    }

    internal void AllByTypeReturnToCach<T>() where T : MonoBehaviour {
        // The count is read once, so entries added while looping are not visited; entries whose
        // object has no T component stay in use.
        var count = items.Count;
        for (int i = 0; i < count; i++) {
            var item = items[i];
            if (item.isUsed && item.obj.GetComponent<T>()) {
                item.ReturnToCach();
            }
        }
    }

    public class Item {
        internal GameObject fromObject;
        internal GameObject obj;
        /// <summary>
        /// New entries start as in use; only the ReturnToCach methods clear this.
        /// </summary>
        internal bool isUsed = true;
        /// <summary>
        /// Filled lazily by ReturnToCach_WaitPartiles; while it is non-null, canUse also waits for
        /// every listed system to finish.
        /// </summary>
        ParticleSystem[] partiles;

        public void RemoveIt() {
            if (partiles != null) {
                for (int i = 0; i < partiles.Length; i++)
                    partiles[i] = null;
                partiles = null;
            }
            if (obj) GameObject.Destroy(obj.gameObject);
            obj = null;
            fromObject = null;
        }

        /// <summary>
        /// Deactivates the whole object at once, so any running particles stop with it.
        /// </summary>
        internal void ReturnToCach() {
            isUsed = false;
            obj.gameObject.SetActive(false);
            if (obj.transform.parent != CachObj.me.transform)
                obj.transform.SetParent(CachObj.me.transform);
        }

        /// <summary>
        /// Unlike ReturnToCach, the root object stays active: emission is switched off, each
        /// particle system's GameObject is deactivated, and the particle list is cached for canUse
        /// and SetActive.
        /// </summary>
        internal void ReturnToCach_WaitPartiles() {
            isUsed = false;
            if (partiles == null)
                partiles = obj.GetComponentsInChildren<ParticleSystem>();
            foreach (var p in partiles) {
                var emi = p.emission;
                emi.enabled = false;
                p.gameObject.SetActive(false);
            }
            if (obj.transform.parent != CachObj.me.transform)
                obj.transform.SetParent(CachObj.me.transform);
        }

        internal bool canUse {
            get {
                if (isUsed) return false;
                if (partiles != null)
                    foreach (var p in partiles)
                        if (p.IsAlive())
                            return false;
                return true;
            }
        }

        /// <summary>
        /// Marks the entry used and reactivates the object; when a particle list was cached,
        /// emission is turned back on and, if needSimParticles is set, each system is reset with
        /// Simulate(0) and restarted.
        /// </summary>
        internal void SetActive(bool needSimParticles) {
            isUsed = true;
            obj.gameObject.SetActive(true);
            if (partiles != null) {
                foreach (var p in partiles) {
                    var emi = p.emission;
                    emi.enabled = true;
                    p.gameObject.SetActive(true);
                    if (needSimParticles) {
                        p.Simulate(0);
                        p.Play();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroys and drops free entries and keeps those still in use. The i-- after RemoveAt keeps
    /// the index on the element that shifted into slot i; for example, removing index 2 of 5 moves
    /// the old index 3 down to 2, and it is checked next.
    /// </summary>
    public static void RemveAllCache() {
        var arr = me.items;
        for (int i = 0; i < arr.Count; i++) {
            var e = arr[i];
            if (e.canUse) {
                e.RemoveIt();
                arr.RemoveAt(i);
                i--;
            }
        }
    }
}
