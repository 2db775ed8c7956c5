/*
 * Splits a car body into a grid of 3 by 5 boxes across local X and Z, and records which vertices
 * of each registered part mesh fall in each box. A hit in Diformation queues the vertex groups of
 * the boxes near the hit point. Update then works through that queue over several frames under a
 * static vertex budget shared by all cars. For each vertex it moves a copy of the position and
 * lowers or raises vertex-color channels. MeshData uploads the result as an additional vertex
 * stream on the renderer, so the original mesh stays untouched. Only one hit is held at a time in
 * the val, local_pos, point_to_dir and type fields. TempVertexColorArr pools the scratch lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarDamageMeshs
{
    private List<DamageBox> boxes = new List<DamageBox>();
    private List<MeshData> meshDatas = new List<MeshData>();
    private List<BoxMeshVertexes> needUpdate = new List<BoxMeshVertexes>();
    private Vector3 box_size = new Vector3(0.7f, 0.7f, 0.7f);
    const int x_count = 1;
    const int z_count = 2;
    /// <summary>
    /// The array is [3,5] because indices -x_count..x_count and -z_count..z_count are offset to
    /// start at zero.
    /// </summary>
    private DamageBox[,] boxesF = new DamageBox[x_count + 2, z_count + 2 + 1];
    private float lastTimeDiformation;
    float val;
    Vector3 point_to_dir;
    Vector3 local_pos;
    CarDamageType type;
    internal CarDamage car_damage;
    bool wasInited;
    internal static int limit_up_vertexes;
    internal void Init(CarDamage set)
    {
        car_damage = set;
        needUpdate.Capacity = 15;
        // The body collider must be a MeshCollider. Its mesh bounds size the boxes.
        var bounds = (car_damage.car.body_collider as MeshCollider).sharedMesh.bounds;
        {
            box_size = bounds.size;
            // The X extent is split into 3 and the Z extent into 5. For bounds (1.8, 1.4, 4.5) a
            // box is 0.6 by 1.4 by 0.9.
            box_size.x = box_size.x / (x_count + 2);
            box_size.z = box_size.z / (z_count + 2 + 1);
            var startShift = box_size * 0.5f;
            for (int xi = -x_count; xi <= x_count; xi++)
                for (int zi = -z_count; zi <= z_count; zi++)
                {
                    // Boxes are centred on multiples of the box size around the local origin, not
                    // around the bounds centre. With 0.6 by 0.9 boxes, box (0,0) spans x -0.3..0.3
                    // and z -0.45..0.45.
                    var startpos = new Vector3(xi * box_size.x, 0, zi * box_size.z) - startShift;
                    // One extra unit is added on top of each box's height.
                    var aabb = new AABB(startpos, startpos + box_size + new Vector3(0, 1, 0));
                    var box = new DamageBox { aabb = aabb };
                    var xpos = xi + x_count;
                    var zpos = zi + z_count;
                    boxesF[xpos, zpos] = box;
                    boxes.Add(box);
                }
        }
        wasInited = true;
    }
    internal void DestroySelf()
    {
        car_damage = null;
        for (int i = 0; i < boxes.Count; i++)
            boxes[i].DestroySelf();
        boxes.Clear();
        boxes.TrimExcess();
        boxes = null;
        for (int i = 0; i < meshDatas.Count; i++)
            meshDatas[i].Destroy();
        meshDatas.Clear();
        meshDatas.TrimExcess();
        meshDatas = null;
        needUpdate.Clear();
        needUpdate.TrimExcess();
        needUpdate = null;
        for (int xi = -x_count; xi <= x_count; xi++)
            for (int zi = -z_count; zi <= z_count; zi++)
            {
                var xpos = xi + x_count;
                var zpos = zi + z_count;
                boxesF[xpos, zpos] = null;
            }
    }
    internal void CheckOnNeedUpdate()
    {
        // The owning component runs Update only while there is queued work.
        if (car_damage)
            car_damage.enabled = needUpdate.Count > 0;
    }
    public void Fix(bool isNowAppear)
    {
        for (int i = 0; i < meshDatas.Count; i++)
            meshDatas[i].Fix(isNowAppear);
    }
    internal void SetKilled()
    {
    }
    internal Vector3 Diformation(Vector3 set_local_pos, float setVal, Vector3 normal, CarDamageType setType)
    {
        // Returns the point that vertices are pushed away from, or zero when the hit is not
        // accepted.
        if (!CarDamageMesh.isCreateDamageMeshsForCar)
            return Vector3.zero;
        var time = nTime.GameThisFrame;
        var deltaT = time - lastTimeDiformation;
        // A hit is taken only if more than 1000 units of nTime.GameThisFrame have passed since the
        // last accepted hit, nothing is still queued, and the car is close and visible enough. Any
        // other hit is dropped.
        if (deltaT > 1000 && needUpdate.Count == 0 && CheckByViewAndQuality())
        {
            lastTimeDiformation = time;
            type = setType;
            // The strength is capped at 4000 and then scaled by 0.1, so 3000 becomes 300 and 9000
            // becomes 400.
            val = (setVal > 4000f ? 4000f : setVal) * 0.1f;
            local_pos = set_local_pos;
            // This point lies one unit from the hit, against the normal. Deform pushes each vertex
            // along the direction away from it.
            point_to_dir = local_pos - normal.normalized;
            var dist = 1f;
            var v3_1 = new Vector3(dist, dist, dist);
            // A 1-unit cube centred on the hit point (half extent 0.5). Every box that touches it
            // queues all of its vertex groups.
            var aabb = new AABB(new Bounds(local_pos, v3_1));
            for (int j = 0; j < boxes.Count; j++)
            {
                var box = boxes[j];
                if (box.aabb.intersects(aabb))
                {
                    box.time = time;
                    for (int i = 0; i < box.meshs.Count; i++)
                    {
                        needUpdate.Add(box.meshs[i]);
                    }
                    CheckOnNeedUpdate();
                }
            }
            return point_to_dir;
        }
        return Vector3.zero;
    }
    bool CheckByViewAndQuality()
    {
        var car = car_damage.car;
        // An off-screen car is still deformed when it is within 3 units of the camera.
        if (!car.is_view_visibled_in_cam && car.distToCam > 3)
            return false;
        // The distance limit grows with quality. At quality 3 it is 35.
        var dist = 20f + SettingsQuality.type_1_to_5 * 5;
        return car.distToCam < dist;
    }
    internal static void ResetDamageLimit()
    {
        // The budget is static and shared by all cars until it is reset. At quality 2 it is 1500
        // vertices.
        limit_up_vertexes = 500 + SettingsQuality.type_1_to_5i * 500;
    }
    internal void Update()
    {
        if (limit_up_vertexes == 0)
            return;
        var count = needUpdate.Count;
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                var u = needUpdate[i];
                // True means the group is finished and leaves the queue. False means the budget
                // ran out partway through, so the method returns and the group resumes from its
                // saved index on a later call.
                if (u.Deform(ref local_pos, ref val, ref point_to_dir, ref type))
                {
                    needUpdate.RemoveAt(i); i--; count--;
                }
                else
                    return;
            }
            // Uploads any mesh that still holds scratch data. MeshData.Up does nothing when no
            // scratch arrays are taken.
            count = meshDatas.Count;
            for (int i = 0; i < count; i++)
            {
                var m = meshDatas[i];
                m.Up();
            }
        }
        CheckOnNeedUpdate();
    }
    MeshData GetOrCreateMeshData(MeshRenderer mr, CarDamageMesh.CachedVertexes cachedVertexes)
    {
        // There is one MeshData per renderer and vertex-cache pair, so each part's stream is
        // shared by all the boxes it spans.
        for (int i = 0; i < meshDatas.Count; i++)
        {
            var m = meshDatas[i];
            if (m.mr == mr && m.cachedVertexes == cachedVertexes)
                return m;
        }
        var n = new MeshData(mr, cachedVertexes);
        meshDatas.Add(n);
        return n;
    }
    public void Add(MeshRenderer setMr, CarDamageMesh.CachedVertexes cachedVertexes, Transform meshTransform, Transform mainTransform)
    {
        if (nHelp.NotEmpty(boxes))
        {
            var meshData = GetOrCreateMeshData(setMr, cachedVertexes);
            var pos = meshTransform.localPosition;
            var rot = meshTransform.localRotation;
            var half = new Vector3(0.5f, 0.5f, 0.5f);
            var vb = cachedVertexes.vb;
            for (int i = 0; i < vb.Length; i++)
            {
                // Puts the vertex into the space of the part's parent, using the part's local
                // position and rotation.
                var p = pos + rot * vb[i];
                p.x /= box_size.x;
                p.z /= box_size.z;
                // Adding 0.5 rounds to the nearest box centre. Negative values are shifted down
                // one because the int cast truncates toward zero. For example, -0.7 becomes -0.2,
                // then -1.2, then index -1, while 0.7 becomes 1.2 and then index 1.
                p += half;
                if (p.x < 0) p.x--;
                if (p.z < 0) p.z--;
                int xi = (int)p.x;
                int zi = (int)p.z;
                // Vertices outside the grid are clamped into the edge boxes.
                xi = xi > x_count ? x_count : xi < -x_count ? -x_count : xi;
                zi = zi > z_count ? z_count : zi < -z_count ? -z_count : zi;
                try
                {
                    boxesF[xi + x_count, zi + z_count].Add(meshData, ref i, ref pos, ref rot);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e + " mesh_name " + cachedVertexes.link.name + " xi " + xi + " zi " + zi + " len " + boxesF.Length + " car_damage " + (car_damage ? "car damage Ok" : " null"));
                    // After a failure, the rest of this mesh's vertices are skipped.
                    break;
                }
            }
        }
    }
    internal void DrawDebug(Transform tr)
    {
        var p = tr.position;
        var q = tr.rotation;
        for (int i = 0; i < boxes.Count; i++)
            boxes[i].DrawDebug(p, q);
    }
    internal void RemoveNotUsedBoxes()
    {
        for (int i = 0; i < nHelp.Size(boxes); i++)
        {
            // Boxes with no vertices are taken out of the list that Diformation scans.
            if (nHelp.isEmpty(boxes[i].meshs))
            {
                boxes[i].DestroySelf();
                boxes.RemoveAt(i);
                i--;
            }
        }
    }
    class DamageBox
    {
        internal AABB aabb;
        internal float time;
        internal List<BoxMeshVertexes> meshs=new List<BoxMeshVertexes>();
        internal void DestroySelf()
        {
            for (int i = 0; i < meshs.Count; i++)
                meshs[i].DestroySelf();
            meshs.Clear();
            meshs.TrimExcess();
            lastMeshVertexes = null;
        }
        internal void DrawDebug(Vector3 p, Quaternion q)
        {
            // Colour fades from green just after a hit to red 1500 time units later.
            float v = (nTime.GameThisFrame - time) / 1500f;
            if (v > 1) v = 1;
            aabb.DrawDebug(p, q, new Color(v, 1 - v, 0, 1));
        }
        BoxMeshVertexes lastMeshVertexes;
        internal void Add(MeshData meshData, ref int vertexIndex, ref Vector3 pos, ref Quaternion rot)
        {
            // Runs of vertices from the same mesh reuse the last group and skip the search.
            if (lastMeshVertexes != null && lastMeshVertexes.meshData == meshData)
            {
                lastMeshVertexes.indexes.Add(vertexIndex);
                return;
            }
            var count = meshs.Count;
            for (int i = 0; i < count; i++)
            {
                var m = meshs[i];
                if (m.meshData == meshData)
                {
                    lastMeshVertexes = m;
                    m.indexes.Add(vertexIndex);
                    return;
                }
            }
            // Stores the part's local position and inverse rotation so a hit given in car-local
            // space can be mapped into the mesh's own space.
            lastMeshVertexes = new BoxMeshVertexes(meshData, pos, Quaternion.Inverse(rot));
            lastMeshVertexes.indexes.Add(vertexIndex);
            meshs.Add(lastMeshVertexes);
        }
    }
    internal class BoxMeshVertexes
    {
        internal List<int> indexes = new List<int>();
        Vector3 initPos;
        Quaternion rotInv = Quaternion.identity;
        internal MeshData meshData;
        internal BoxMeshVertexes(MeshData setMeshData, Vector3 setPos, Quaternion setRotInv)
        {
            meshData = setMeshData;
            rotInv = setRotInv;
            initPos = setPos;
        }
        public void DestroySelf()
        {
            indexes.Clear();
            indexes.TrimExcess();
            indexes = null;
            meshData = null;
        }
        private void AddValue(ref byte to, ref float val)
        {
            // Adds val scaled to 0..255 and clamps at 255. MinValue subtracts the same amount and
            // clamps at 0.
            int ic = to + (int)(val * 255);
            to = (byte)(ic > 255 ? 255 : ic);
        }
        private void MinValue(ref byte to, ref float val)
        {
            int ic = to - (int)(val * 255);
            to = (byte)(ic < 0 ? 0 : ic);
        }
        internal bool Deform(ref Vector3 pos, ref float value, ref Vector3 point_to_dir, ref CarDamageType type)
        {
            int count = indexes.Count;

            var hit = rotInv * (pos - initPos);
            var dir = rotInv * (point_to_dir - initPos);
            // Several groups of one mesh may be processed for the same hit. They all edit the same
            // scratch arrays until that mesh uploads.
            var arr = meshData.InitForSubmint();
            var arr_vertexes = arr.vertexes;
            var arr_colors = arr.colors;
            var cLimit = arr_vertexes.Count;
            // curIndex persists between calls, which lets a group resume after the budget runs
            // out.
            while (curIndex < count)
            {
                var i = indexes[curIndex];
                // Indices past the current vertex list are skipped.
                if (i < cLimit)
                {
                    var v = arr_vertexes[i];
                    var rgb = (Color32)arr_colors[i];
                    var _Color = rgb;
                    var len = hVec3.FastLen(ref hit, ref v);
                    if (type == CarDamageType.cdt_Bullet)
                    {
                        // Bullets only lower blue and never move vertices. At distance 0.25,
                        // 0.5×255 = 127 is subtracted.
                        if (len < 0.5f)
                        {
                            float power_dist = (0.5f - len) * 2;
                            MinValue(ref rgb.b, ref power_dist);
                        }
                    }
                    else
                    {
                        if (type == CarDamageType.cdt_Mine && len < 1.5f)
                        {
                            var power_dist = 1 - len / 1.5f;
                            MinValue(ref rgb.g, ref power_dist);
                            AddValue(ref rgb.b, ref power_dist);
                        }
                        // Within 1 unit the vertex moves. The push is (1-len)×value×0.01, reduced
                        // by 0.9×(1 - alpha/255) measured before this hit. Example: value 300 at
                        // len 0.5 gives 1.5. With fresh alpha 255 the vertex moves 0.15, and alpha
                        // drops to 0. The same hit again gives 1.5-0.9 = 0.6, a move of 0.06.
                        if (len < 1)
                        {
                            var power_dist = 1f - len;
                            if (type == CarDamageType.cdt_Roket)
                            {
                                MinValue(ref rgb.g, ref power_dist);
                                AddValue(ref rgb.b, ref power_dist);
                                AddValue(ref rgb.r, ref power_dist);
                            }
                            power_dist *= value * 0.01f;
                            if (type == CarDamageType.cdt_Collision)
                            {
                                MinValue(ref rgb.r, ref power_dist);
                            }
                            {
                                var v1 = (1 - rgb.a / 255f) * 0.9f;
                                MinValue(ref rgb.a, ref power_dist);
                                power_dist -= v1;
                            }
                            if (power_dist > 0.001f)
                            {
                                var newPos = (v - dir).normalized * (power_dist * 0.1f);
                                arr_vertexes[i] = v + newPos;
                            }
                        }
                    }
                    // A colour is written back only if one of its channels changed.
                    if (_Color.r != rgb.r || _Color.g != rgb.g || _Color.b != rgb.b || _Color.a != rgb.a)
                        arr_colors[i] = rgb;
                    // Every vertex processed spends one unit of the shared budget. At zero the
                    // method stops without advancing curIndex.
                    if ((--limit_up_vertexes) == 0)
                        return false;
                }
                curIndex++;
            }
            // The whole group is done, so the mesh is uploaded and the index is reset for the next
            // hit.
            meshData.Up();
            curIndex = 0;
            return true;
        }
        int curIndex;
    }
    internal class MeshData
    {
        internal CarDamageMesh.CachedVertexes cachedVertexes;
        internal MeshRenderer mr;
        internal Mesh meshDiform;
        TempVertexColorArr tempArr;
        internal MeshData(MeshRenderer setMr, CarDamageMesh.CachedVertexes setCachedVertexes)
        {
            mr = setMr;
            cachedVertexes = setCachedVertexes;
        }
        public void Destroy()
        {
            UnloadAll();
            cachedVertexes = null;
            mr = null;
        }
        void UnloadAll()
        {
            // Returns the scratch lists and removes the stream, so the renderer falls back to the
            // original mesh.
            tempArr?.MoveToCache();
            tempArr = null;
            if (mr)
                mr.additionalVertexStreams = null;
            if (meshDiform)
            {
                meshDiform.Clear(false);
                meshDiform.UploadMeshData(true);
                Object.Destroy(meshDiform);
            }
            meshDiform = null;
        }
        internal TempVertexColorArr InitForSubmint()
        {
            if (tempArr != null)
                return tempArr;
            // If the mesh was deformed before, the scratch lists start from that state. Otherwise
            // they start from the cached original vertices with white colours.
            tempArr = TempVertexColorArr.GetOrCreateArr();
            if (meshDiform)
            {
                meshDiform.GetVertices(tempArr.vertexes);
                meshDiform.GetColors(tempArr.colors);
            }
            else
                tempArr.InitForSize(cachedVertexes.vb);
            return tempArr;
        }
        internal void Up()
        {
            if (tempArr != null)
            {
                if (!meshDiform)
                {
                    // Created on the first upload and set as the renderer's additional vertex
                    // stream, which overrides the mesh's vertex positions and colours for this
                    // renderer only.
                    meshDiform = new Mesh();
                    if (Debug.isDebugBuild)
                        meshDiform.name = "CarDiff_VbStrem_" + cachedVertexes.link.name;
                    if (mr)
                        mr.additionalVertexStreams = meshDiform;
                }
                meshDiform.SetVertices(tempArr.vertexes);
                meshDiform.SetColors(tempArr.colors);
                tempArr.MoveToCache();
                // The lists are back in the pool, so this reference is cleared. Otherwise a later
                // hit could reuse lists that another mesh now owns.
                tempArr = null;
            }
        }
        public void Fix(bool isNowAppear)
        {
            UnloadAll();
        }
    }
    internal class TempVertexColorArr
    {
        static List<TempVertexColorArr> notUsedArrays = new List<TempVertexColorArr>();
        static int createdCount;
        void RemoveAndTrim()
        {
            vertexes?.Clear();
            vertexes?.TrimExcess();
            vertexes = null;

            colors?.Clear();
            colors?.TrimExcess();
            colors = null;
        }
        internal static TempVertexColorArr GetOrCreateArr()
        {
            // Reuses the most recently returned arrays. A new pair of lists, each with a capacity
            // of 2000, is created only when the pool is empty.
            if (notUsedArrays.NotEmpty())
            {
                var g = notUsedArrays.Last_NoAlloc();
                notUsedArrays.RemoveAt(notUsedArrays.Count - 1);
                return g;
            }
            var n = new TempVertexColorArr();
            createdCount++;
            Debug.Log("Create VbColor Temp Array for car difformations count(CarDamaget.TempVertexColorArr): " + createdCount);
            return n;
        }
        internal List<Vector3> vertexes = new List<Vector3>(2000);
        internal List<Color> colors = new List<Color>(2000);
        public void InitForSize(Vector3[] vb_arr)
        {
            vertexes.Clear();
            colors.Clear();
            for (int i = 0; i < vb_arr.Length; i++)
            {
                vertexes.Add(vb_arr[i]);
                // White sets every channel to 255, which is the starting point for the damage
                // subtractions.
                colors.Add(Color.white);
            }
        }
        public void MoveToCache()
        {
            notUsedArrays.Add(this);
        }
    }
    public enum CarDamageType
    {
        cdt_Roket, cdt_Mine, cdt_Bullet, cdt_Collision
    }
}
