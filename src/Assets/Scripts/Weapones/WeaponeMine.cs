/*
 * Pools car mines in a static list. Create revives an inactive mine built from the same prefab
 * name or instantiates a new one, then drops it onto the ground below the activator. A mine
 * ignores its dropper until the dropper's rigidbody leaves the trigger. The next control to enter
 * hides the mine, which frees it for reuse, and sets off an explosion credited to the dropper.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeaponMine:MonoBehaviour
{
    internal static List<WeaponMine> mines = new List<WeaponMine>();

    public AudioSource enterSound;
    public ParticleSystem bumParticle;

    Control creator;
    Control owner;
    string prefabName;
    private void Awake()
    {
        if (Application.isPlaying)
            mines.Add(this);
    }

    void Activate(Control who_activate)
    {
        RaycastHit raycastHit = default(RaycastHit);
        // Casts down at most 10 units from the activator's body, skipping its own body; with no
        // ground below, the mine is not placed and keeps its previous state.
        if (!hPhysics.RaycastNoTriggers(new Ray(who_activate.body_pos, Vector3.down), ref raycastHit, 10f, who_activate.body))
            return;
        // creator shields the dropper from its own mine and is cleared on exit or detonation;
        // owner stays for kill credit.
        creator = who_activate;
        owner = who_activate;
        transform.position = raycastHit.point;
        // Builds the rotation from the world x axis and the hit normal.
        transform.rotation = nQuat.FromAxes(new Vector3(1f, 0f, 0f), raycastHit.normal, Vector3.Cross(new Vector3(1f, 0f, 0f), raycastHit.normal));
        if (enterSound != null)
            enterSound.Play();
        gameObject.SetActive(true);
    }


    bool CanReUse(string by_name)
    {
        return !gameObject.activeSelf && by_name == prefabName;
    }

    private void OnTriggerEnter(Collider coll)
    {
        if (creator)
            return;

        if (coll.attachedRigidbody == null)
            return;

        Control control = hPhysics.tryFindControl(coll, -1f);
        if (control == null || control == creator)
            return;

        // Hiding the mine makes CanReUse true again for its prefab name.
        gameObject.SetActive(false);
        creator = null;
        enabled = false;

        if(!isPrint)
        {
            isPrint = true;
            Debug.LogWarning("imp Mine GetGlobals(scene).rokets.CreateSmoke(c, ppos);");
        }

        if (bumParticle != null && !NetManager.isServer)
            CachParticles.me.PlayAll(transform.position + new Vector3(0f, 1f, 0f), transform.rotation, bumParticle.gameObject);

        // Radius 15 around the mine, credited to owner as a CarMine kill.
        hPhysics.Explosion(transform.position, 15f, WhoKill.Init(owner, Weapone.Type.CarMine), 0.95f);
    }

    private void OnTriggerExit(Collider coll)
    {
        if(creator && coll.attachedRigidbody == creator.body)
        {
            creator = null;
        }
    }

    internal static WeaponMine Create(Control activator, string by_mine_obj)
    {
        for (int i = 0; i < mines.Count; i++)
        {
            WeaponMine m = mines[i];

            if (m.CanReUse(by_mine_obj))
            {
                m.Activate(activator);
                return m;
            }
        }

        // Takes the first mine prefab whose name matches; prefabName is stored so the pool can
        // match it later.
        var mine = Instantiate(Nuligine.me.weapones.mines.FirstOrDefault(m => m.name == by_mine_obj)).GetComponent<WeaponMine>();
        mine.transform.SetParent(Created.me.WeaponeItems);
        mine.prefabName = by_mine_obj;

        mine.Activate(activator);

        return mine;
    }

    static bool isPrint = false;
}
