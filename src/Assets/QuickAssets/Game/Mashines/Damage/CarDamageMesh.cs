/*
 * Sits on each damageable body-part renderer of a car. When enabled it joins the parent CarDamage
 * part list and sets up a MaterialPropertyBlock. It drives the shader float "_Killed" for dead and
 * repaired states, and it registers its mesh vertices into the parent's damage grid once.
 * CachedVertexes is a static registry shared by every car. It is keyed by LinkResource, or by mesh
 * guid plus name, so parts that use the same mesh resolve to one entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarDamageMesh : MonoBehaviour
{
    private MeshRenderer mr;
    Material[] sharedMaterials;
    static int killed_id = -1;
    bool wasAdded;
    /// <summary>
    /// -1 marks "not looked up yet". The property id is resolved once and then reused by every
    /// instance.
    /// </summary>
    static int matID_killed { get
        {
            if (killed_id == -1)
            {
                killed_id = Shader.PropertyToID("_Killed");
            }
            return killed_id;
        }
    }
    MaterialPropertyBlock block;
    /// <summary>
    /// When false, parts register no vertices and CarDamageMeshs.Diformation returns zero at once.
    /// </summary>
    internal static bool isCreateDamageMeshsForCar = true;
    public class CachedVertexes
    {
        static List<CachedVertexes> instances = new List<CachedVertexes>();
        internal string meshName;
        internal string mesh_guid;
        internal LinkResource link;
        public Vector3[] vb
        {
            get
            {
                // Unity's bool conversion also treats a destroyed LinkResource as missing, so vb
                // returns null then.
                if (!link) return null;
                return link.vb;
            }
        }
        public bool isIt(LinkResource byLink, string by_guid, string by_meshName)
        {
            if (link == byLink) return true;
            // A guid and name match rebinds the entry to the new resource. An entry whose link
            // ClearVBForMesh set to null is reattached this way instead of being duplicated.
            if (mesh_guid == by_guid && meshName == by_meshName)
            {
                link = byLink;
                return true;
            }
            return false;
        }
        public static CachedVertexes GetOrCreateByMesh(LinkResource byLink, string guid, string meshName)
        {
            // Linear search over every entry ever created. Entries are added here and never
            // removed, only unlinked.
            for (int i = 0; i < instances.Count; i++)
            {
                var n = instances[i];
                if (n.isIt(byLink, guid, meshName)) return n;
            }
            var r = new CachedVertexes { meshName = meshName, mesh_guid = guid, link = byLink };
            instances.Add(r);
            return r;
        }
        internal static void ClearVBForMesh(LinkResource byLink)
        {
            for (int i = 0; i < instances.Count; i++)
            {
                var n = instances[i];
                if (n.link == byLink)
                    n.link = null;
            }
        }
    }
    private void OnEnable()
    {
        // Wheels and the server never take part in visual damage.
        if (GetComponent<CarWheel>() || NetManager.isServer)
            return;
        var parent = GetComponentInParent<CarDamage>();
        if (parent == null || parent.damage_meshs == null)
            return;
        // OnEnable can run many times, so the part is added to the parent list only if it is not
        // there yet.
        parent.arr.AddIfNotExits(this);
        // A null mr means first enable, so materials and the property block are set up only once.
        if (!mr)
        {
            mr = GetComponent<MeshRenderer>();
            InitSharedMaterials(mr);
            BlockUpdated();
        }
        // A part enabled on a dead car, or one with no car, starts in the killed state.
        if (!parent || !parent.car || !parent.car.isAlive)
            SetKilled();
        if (isCreateDamageMeshsForCar)
        {
            MeshLoadFromResources mlr = GetComponent<MeshLoadFromResources>();
            // Menu cars and meshes without cached vertex data are left out of the grid.
            if (mlr && mlr.linkResource && !parent.car.isUsedInMenu && mlr.linkResource.vb != null && mlr.linkResource.vb.Length > 0)
            {
                var cachedVertexes = CachedVertexes.GetOrCreateByMesh(mlr.linkResource, mlr.mesh_guid, mlr.mesh_name);
                // Keeps this part's vertex indices from being added to the grid boxes twice when
                // OnEnable runs again.
                if (!wasAdded)
                {
                    wasAdded = true;
                    parent.damage_meshs.Add(mr, cachedVertexes, transform, parent.transform);
                }
            }
        }
    }
    private void OnDestroy()
    {
        if (block != null)
        {
            block.Clear();
            block = null;
        }
    }
    void InitSharedMaterials(MeshRenderer mr)
    {
        if (sharedMaterials != null) return;
        var cm = GetComponentInParent<CarMaterial>();
        // Uses the shared materials from a CarMaterial in the parents when one exists, and
        // otherwise the renderer's own.
        if (cm)
            sharedMaterials = cm.CheckSharedMats(mr);
        else
#pragma warning disable CS0618 // Тип или член устарел
            sharedMaterials = mr.sharedMaterials;
#pragma warning restore CS0618 // Тип или член устарел
    }
    internal void SetKilled()
    {
        var block = GetBlock();
        // Writes only when the flag is not set yet, which avoids needless property-block uploads.
        if (block != null && block.GetFloat(matID_killed) < 0.1f)
        {
            block.SetFloat(matID_killed, 1);
            mr.SetPropertyBlock(block);
            BlockUpdated();
        }
    }
    internal void Fix(bool isNowAppear)
    {
        // Does nothing if no block was ever created or the part is not killed.
        if (block != null && block.GetFloat(matID_killed) > 0.1f)
        {
            block.SetFloat(matID_killed, 0);
            mr.SetPropertyBlock(block);
        }
    }
    internal MaterialPropertyBlock GetBlock()
    {
        if (block == null)
        {
            // The new block is seeded from the renderer's current property block, so values
            // already set there are kept when _Killed changes.
            block = new MaterialPropertyBlock();
            if (mr)
                mr.GetPropertyBlock(block);
        }
        return block;
    }
    internal void BlockUpdated()
    {
        if (block != null && mr)
            mr.SetPropertyBlock(block);
    }
}
