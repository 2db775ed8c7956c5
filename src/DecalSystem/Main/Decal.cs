using System.Collections.Generic;
using UnityEngine;
using LiteNetLib.Utils;
using System;
using System.IO;

[ExecuteInEditMode()]
public class Decal : MonoBehaviour, MapProData, DistanceWorker.IEvents
{

    private bool isAddedToInstances;

    public DecalData data;

    public DecalMesh mesh;

    public float stepOffset { get { return data.splineStepOffset; } }

    public float maxAngle = 80;
    public float pushDistance = 0.009f;
    public static bool canUseDecals = true;
    public static bool debugModeInternal = false;
    public LayerMask affectedLayers = -2147450368;

    public class Arr {
        static Arr m_Instance;
        internal static Arr instance {
            get {
                if (m_Instance == null) {
                    m_Instance = new Arr();
                }
                return m_Instance;
            }
        }

        internal List<Decal> m_sDiffuse = new List<Decal>();


        internal void Add(Decal d) {
            for (int i = 0; i < m_sDiffuse.Count; i++) {
                var t = m_sDiffuse[i];
                if (d.order_layer == t.order_layer || t.order_layer > d.order_layer) {
                    m_sDiffuse.Insert(i,d);
                    return;
                }
            }
            m_sDiffuse.Add(d);
        }
        internal void Remove(Decal d) {
            m_sDiffuse.Remove(d);
        }


        internal void RemoveAllGo() {
            for (int i = 0; i < m_sDiffuse.Count; i++) {
                m_sDiffuse[i].RemoveRenderGO();
            }
        }


    }



    private bool inRenderer { get; set; }

    [System.NonSerialized]
    public DistanceWorker worker;

    internal static DistanceWorker.Dist6 def_dists = DistanceWorker.Dist6.Init(new float[]{ 0,0.7f,0.1f,0.1f,0.1f,0.1f });
    internal static List<Decal> instances = new List<Decal>(1000);


    public float Opacity = 1;


    public Material mat_ds;
    public Material mat_fd;
    public Material mat_ds_mip_stream;
    public int matDeferredPassIndex;

    internal Matrix4x4 matrixForRender = Matrix4x4.identity;
    bool needupMatrixForRender = true;

    [System.NonSerialized]  public bool nowVisible = true;
    [System.NonSerialized] bool nowEnabled = false;


    bool isRenderGoEnabled = true;
    [System.NonSerialized]  public float curDistOpacity = 1;


    internal Bounds bounds;

#region Spline

    public byte order_layer = 120;

    public Texture aTexture;

#region Body

    public bool isSpline;
    public Vector3[] splinePoints;
    public byte opacity_in;
    public byte opacity_out;

#endregion


#endregion

    internal bool isInPrefab = true;


    public byte[] SaveIt() {

        MemoryStream mem = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(mem);

        hBinaryWriter.Float(writer, maxAngle);
        hBinaryWriter.Float(writer, pushDistance);
        hBinaryWriter.Int(writer, affectedLayers.value);
        hBinaryWriter.Float01_byte(writer, Opacity);
        hBinaryWriter.Bool(writer, isSpline);
        hBinaryWriter.Byte(writer, order_layer);

        if (isSpline) {
            hBinaryWriter.Byte(writer, opacity_in);
            hBinaryWriter.Byte(writer, opacity_out);
            hBinaryWriter.Int(writer, splinePoints?.Length??0);
            if (splinePoints != null) {
                foreach (var v in splinePoints) {
                    hBinaryWriter.Vec3(writer, v);
                }
            }
        }

        mesh.SaveIt(writer, this);
        

        return mem.ToArray();
    }


    public void LoadIt(byte[] bytes) {
        MemoryStream mem = new MemoryStream(bytes);
        BinaryReader reader = new BinaryReader(mem);

        isSpline = false;

        maxAngle = hBinaryWriter.Float(reader);
        pushDistance = hBinaryWriter.Float(reader);
        affectedLayers = hBinaryWriter.Int(reader);
        Opacity = hBinaryWriter.Float01_byte(reader);
        isSpline = hBinaryWriter.Bool(reader);
        SetLayer(hBinaryWriter.Byte(reader)); opacity_out = opacity_in = 0;
        Created.LineToCache(ref splinePoints);

        if (isSpline) {
            opacity_in = hBinaryWriter.Byte(reader);
            opacity_out = hBinaryWriter.Byte(reader);
            var count = CheckSplinePointCount(hBinaryWriter.Int(reader), mem.Length - mem.Position);
            splinePoints = Created.TakeLine(count);
            if (splinePoints != null) {
                for (int i = 0; i < count; i++) {
                    splinePoints[i] = hBinaryWriter.Vec3(reader);
                }
            }
        }

        worker?.SetTr(transform, isSpline? splinePoints:null );
        mesh.LoadIt(reader, this);
        needupMatrixForRender = true;
        mEditorUtility.SetDirty(this);
    }


    public void LoadIt(NetDataReader reader) {
        isSpline = false;

        maxAngle = reader.Float();
        pushDistance = reader.Float();
        affectedLayers = reader.ReadInt32();
        Opacity = reader.Float01_byte();
        isSpline = reader.Bool();
        SetLayer( reader.ReadByte()); opacity_out = opacity_in = 0;
        Created.LineToCache(ref splinePoints);


        if (isSpline) {
            opacity_in = reader.ReadByte();
            opacity_out = reader.ReadByte();
            var count = CheckSplinePointCount(reader.ReadInt32(), reader.AvailableBytes);
            splinePoints = Created.TakeLine(count);
            if (splinePoints != null) {
                for (int i = 0; i < count; i++) {
                    splinePoints[i] = reader.Vec3();
                }
            }
        }
        worker?.SetTr(transform, splinePoints);
        mesh.LoadIt(reader, this);
        needupMatrixForRender = true;
        mEditorUtility.SetDirty(this);
    }


    public static Vector3[] GetViewLinesFromData(NetDataReader reader) {
        reader.Float();
        reader.Float();
        reader.ReadInt32();
        reader.Float01_byte();
        var isSpline = reader.Bool();
        if (!isSpline) {
            return null;
        }
        reader.ReadByte();
        reader.ReadByte();
        reader.ReadByte();
        var count = CheckSplinePointCount(reader.ReadInt32(), reader.AvailableBytes);
        var splinePoints = Created.TakeLine(count);
        for (int i = 0; i < count; i++) {
            splinePoints[i] = reader.Vec3();
        }
        return splinePoints;
    }

    private static int CheckSplinePointCount(int count, long availableBytes) {
        if (count < 0 || count > availableBytes) {
            throw new InvalidDataException("Spline point count out of range: " + count);
        }
        return count;
    }







    private void Awake() {
        if (isInPrefab && data && Application.isPlaying && data.quality) {
            curQualityGenerated = data.quality.GenerateVal();
            UpdateObjectsDencity();
        }
        CreateWorker();
    }


    int curQualityGenerated = -900;
    bool is_view_settings_dencity = true;

    internal void UpdateObjectsDencity() {
        if (curQualityGenerated == -900) {
            is_view_settings_dencity = true;
        } else {
            if (is_view_settings_dencity != data.quality.CanUseIt(curQualityGenerated)) {
                is_view_settings_dencity = !is_view_settings_dencity;
            }
        }
        CreateWorker();
        UpNeedInRender();
        
    }



    public void CreateWorker() {
        if (worker != null || !Application.isPlaying || !is_view_settings_dencity) return;
        worker = DistanceWorker.GetOrCreate();
        worker.Init(def_dists, this, null, this);
    }

    void UpNeedInRender() {
        var need = nowVisible && nowEnabled && is_view_settings_dencity;
        if (need == inRenderer) return;
        if (need && !inRenderer) {
            inRenderer = true;
            Arr.instance.Add(this);
            Statistics.decal_count++;
            return;
        }
        if (!need && inRenderer) {
            inRenderer = false;
            Arr.instance.Remove(this);
            mesh.SetMesh(null);
            Statistics.decal_count--;
            RemoveRenderGO();
        }
    }

    public void OnDisable() {
        if (isAddedToInstances) {
            isAddedToInstances = false;
            nHelp.RemoveFast(instances, this);
        }
        nowEnabled = false;
        worker?.SetDistanceWokrerEnable(false);
        UpNeedInRender();
    }
    public void OnEnable() {
        if (!isAddedToInstances) {
            isAddedToInstances = true;
            instances.Add(this);
        }
        CreateWorker();
        nowEnabled = true;
        if (worker != null) {
            worker.SetTr(this.transform, isSpline ? splinePoints : null);
            worker.SetDistanceWokrerEnable(true);
        }
        needupMatrixForRender = true;
        UpNeedInRender(); 
    }

    private bool alwaysEnableAndVisible = false;
    internal void EnableAlwaysActiveAndVisible() {
        alwaysEnableAndVisible = true;
        EventVisible(true);
        EventOpacityChanget(1);
    }


    public void OnDestroy() {
        OnDisable();
        mesh.CleanUp();

        Created.LineToCache(ref splinePoints); 
        worker?.Reset();
        worker = null;
    }


    public void Start() {
        OnEnable();
        if (!Application.isPlaying) {
            mesh.CreateMeshFromPaked();
        }
        worker?.UpTr(); 
        needupMatrixForRender = true;
        if (!Application.isPlaying) {
            nowVisible = true;
            UpNeedInRender();
        }
    }




    static Vector3[] vts = new Vector3[8];
    public Bounds GetBounds() {

        Vector3 min, max;
        if (isSpline) {
            Vector3 sp = transform.position;
            max = min = sp;
            Vector3 p = sp;
            Quaternion rot = transform.rotation;
            if (splinePoints != null)
                for (int i = 0; i < splinePoints.Length; i++) {
                    var v = p + rot * splinePoints[i];
                    min = Vector3.Min(min, v);
                    max = Vector3.Max(max, v);
                }
            var b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        } else {
            var sca = transform.lossyScale; 
            min = -sca / 2; max = sca / 2;

            vts[0] = new Vector3(min.x, min.y, min.z);
            vts[1] = new Vector3(max.x, min.y, min.z);
            vts[2] = new Vector3(min.x, max.y, min.z);
            vts[3] = new Vector3(max.x, max.y, min.z);
            vts[4] = new Vector3(min.x, min.y, max.z);
            vts[5] = new Vector3(max.x, min.y, max.z);
            vts[6] = new Vector3(min.x, max.y, max.z);
            vts[7] = new Vector3(max.x, max.y, max.z);
            for (int i = 0; i < 8; i++) vts[i] = transform.TransformDirection(vts[i]);
            min = max = vts[0];
            for (var i = 0; i < vts.Length; i++) {
                var v = vts[i];
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            return new Bounds(transform.position, max - min);
        }
    }



    public Matrix4x4 GetMatrixWtoL() {
        var q = transform.localRotation;
        var sa = transform.localScale;
        transform.localScale = new Vector3(sa.x, sa.z, sa.y);

        transform.localRotation = transform.localRotation * Quaternion.Euler(90, 0, 0);
        var matrix = transform.worldToLocalMatrix;
        transform.localRotation = q;
        transform.localScale = sa;
        return matrix;
    }

    public Matrix4x4 GetMatrixLtoW() {
        var q = transform.localRotation;
        var sa = transform.localScale;
        transform.localScale = new Vector3(sa.x, sa.z, sa.y);

        transform.localRotation = transform.localRotation * Quaternion.Euler(90, 0, 0);
        var matrix = transform.localToWorldMatrix;
        transform.localRotation = (q);
        transform.localScale = (sa);
        return matrix;
    }
    public Matrix4x4 GetMatrixToRender() {
        if (isSpline) {
            matrixForRender = transform.localToWorldMatrix;
            if(reder_go) reder_go.transform.SetGlobalTr(transform.GetGlobalTr());
        } else {
            var t = transform;
            var q = t.localPosition;
            var oroq = t.localRotation;
            var sa = t.localScale;
            t.localScale = new Vector3(sa.x, sa.z, sa.y);

            t.localRotation *= Quaternion.Euler(90, 0, 0);
            if (mesh.isFlat)
                t.position += t.rotation * new Vector3(0, 0, mesh.flatDist);

            if (reder_go) reder_go.transform.SetGlobalTr(transform.GetGlobalTr());

            matrixForRender = t.localToWorldMatrix;
            t.localRotation = (oroq);
            t.localScale = (sa);
            t.localPosition = (q);
        }
        bounds = GetBounds();
        return matrixForRender;
    }







    internal GameObject reder_go;

    public Mesh GetCanRender_DS(ref Plane[] frustrumPlanes) {

        if (needupMatrixForRender) {
            needupMatrixForRender = false;
            GetMatrixToRender();
        }

        if (curDistOpacity * Opacity < 0.05f || (!GeometryUtility.TestPlanesAABB(frustrumPlanes, bounds) && !alwaysEnableAndVisible)) {
            if (isRenderGoEnabled) SetRenderGoEnable(false);
            return null;
        }

        if (!mat_ds) {
            if (!data) return null;
            CreateMat(true);
            UpMaterialAlpha();
        }
        if (matDeferredPassIndex == -1) return null;
        var m = mesh.GetMeshForRender();

        if (Info_TextureStreaming.isUsedStream && m && !reder_go && Application.isPlaying) {
            DecalRendererSystem.cur.need_create_go.Add(this);
        }
        if (!isRenderGoEnabled) {
            SetRenderGoEnable(true);
        }
        return m;
    }



    void RemoveRenderGO() {
        if (reder_go) {
            if (Application.isEditor) UnityEngine.Object.DestroyImmediate(reder_go); 
            else UnityEngine.Object.Destroy(reder_go);
        }
        reder_go = null;
    }
    void CreateMat(bool needDS) {
        
        if (needDS) {
            mat_ds = new Material(data.GetMaterial_DS());
            matDeferredPassIndex = -1;
            for (var i = 0; i < mat_ds.passCount; i++) {
                if (mat_ds.GetPassName(i) == "DEFERRED") {
                    matDeferredPassIndex = i;
                    break;
                }
            }
            return;
        }

        if (Settings.isActualDefferedRendering) {
            mat_ds_mip_stream = new Material(data.GetMaterial_DS_MipStream());
            if (reder_go) {
                reder_go.GetComponent<MeshRenderer>().sharedMaterial = mat_ds_mip_stream;
            }
        } else {
            mat_fd = new Material(data.GetMaterial_FD());
            if (reder_go)
                reder_go.GetComponent<MeshRenderer>().sharedMaterial = mat_fd;
        }
    }

    internal void RenderForward(ref Plane[] frustrumPlanes) {
        if (!Application.isPlaying) return;
        if (needupMatrixForRender) {
            needupMatrixForRender = false;
            GetMatrixToRender();
        }
        if (curDistOpacity * Opacity < 0.05f || (!GeometryUtility.TestPlanesAABB(frustrumPlanes, bounds) && !alwaysEnableAndVisible)) {
            if (isRenderGoEnabled) SetRenderGoEnable(false);
            return;
        }
        if (!reder_go) {
            DecalRendererSystem.cur.need_create_go.Add(this);
        } else {
            if (!mat_fd) {
                if (!data) return;
                CreateMat(false);
                UpMaterialAlpha();
            }
        }

        mesh.GetMeshForRender();
        if (!isRenderGoEnabled) {
            SetRenderGoEnable(true);
        }
    }

    void SetRenderGoEnable(bool setEnable) {
        isRenderGoEnabled = setEnable;
        if (reder_go) reder_go.SetActive(isRenderGoEnabled);
    }


    internal void CreateGameObjectNotInRender() {

        if (reder_go) return;

        reder_go = new GameObject("Decal " + name);
        reder_go.transform.SetParent(Created.me.decals);
        var mf = reder_go.AddComponent<MeshFilter>();
        var mr = reder_go.AddComponent<MeshRenderer>();
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
#if UNITY_5_5_OR_NEWER
        mr.motionVectorGenerationMode = UnityEngine.MotionVectorGenerationMode.Camera;
#endif
        mf.sharedMesh =  mesh.GetMeshForRender();

        if (Settings.isActualDefferedRendering) {
            mr.receiveShadows = false;
            mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            if (!mat_ds_mip_stream) {
                if (!data) return;
                CreateMat(false);
            } else {
                mr.sharedMaterial = mat_ds_mip_stream;
            }
        } else {
            mr.sharedMaterial = mat_fd;
            if (!mat_fd) {
                if (!data) return;
                CreateMat(false);
                UpMaterialAlpha();
            }
        }
        GetMatrixToRender();
        SetRenderGoEnable(isRenderGoEnabled);
    }

    #region MaterialControl

    public void UpMaterialAlpha() {
        if (mat_ds) mat_ds.SetFloat("_opacity", curDistOpacity * Opacity);
        if (mat_fd) mat_fd.SetFloat("_opacity", curDistOpacity * Opacity);
    }

    public void InitSizeByTexture() {
        var sz = data.baseSize;
        var acp = (float)sz.x / (sz.y + 0.0001f);
        if (isSpline) {
            float sca = Math.Max(sz.x * 0.01f, sz.x * 0.01f / acp);
            transform.localScale = new Vector3(sca, sca * 0.25f, sca);
        } else {
            var sca = sz.x * 0.01f;
            transform.localScale = new Vector3(sca, sca * 0.25f, sca / acp);
        }
    }

    public void SetSpline(bool b) {
        isSpline = b;
    }

    #endregion


    public float GetAddDistView() {
        float res = 0;
        if (splinePoints != null) {
            foreach (var p in splinePoints) {
                res = Math.Max(res,p.magnitude);
            }
        }
        return res;
    }




    public void SetLayer(byte setLayer) {
        if (order_layer == setLayer) return;
        order_layer = setLayer;
        if (inRenderer) {
            Arr.instance.Remove(this);
            Arr.instance.Add(this);
        }
    }

    public void EventVisible(bool setVisible) {
        nowVisible = setVisible|| alwaysEnableAndVisible;
        UpNeedInRender();
    }

    public void EventOpacityChanget(float opacity) {
        curDistOpacity = alwaysEnableAndVisible?1: opacity;
        UpMaterialAlpha();
    }

    public void EventVisibleImposter(bool setVisible) {
    }

    public void EventMaxDistByCurDencity(float maxDistByCurDesity) {
    }
}
