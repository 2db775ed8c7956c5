/*
 * Collects decal draws each frame. Under deferred rendering it records them into a per-camera
 * command buffer that runs before lighting and writes into the G-buffer; under forward rendering
 * each decal renders itself. A placeholder mesh with large bounds is attached so that
 * OnWillRenderObject fires for cameras that see those bounds, and buffers are rebuilt there.
 * Update spawns queued decal objects and toggles the forward decal container, and OnDisable
 * detaches every recorded buffer. The static cur and the shared plane mesh let decal code reach
 * this instance and the quad.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class DecalRendererSystem : MonoBehaviour
{
    public static DecalRendererSystem cur;
    static Mesh plane;

    public Shader diffuse_fd;
    [SerializeField]
    private Shader diffuse_ds = null;
    [SerializeField]
    private Shader diffuse_ds_es30 = null;
    public Shader ds_TextureStream;

    /// <summary>
    /// OpenGLES3 and OpenGLCore devices get diffuse_ds_es30, and every other graphics API gets
    /// diffuse_ds.
    /// </summary>
    public Shader GetDS()
    {
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLES3
            || SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLCore)
        {
            return diffuse_ds_es30;
        }
        else
        {
            return diffuse_ds;
        }
    }

    /// <summary>
    /// Holds one buffer per camera that has rendered this object in deferred mode; the stored
    /// buffer is cleared and refilled each frame instead of being added again.
    /// </summary>
    Dictionary<Camera, CommandBuffer> m_Cameras = new Dictionary<Camera, CommandBuffer>();
    private int SpecRoughnessID;
    RenderTargetIdentifier[] mrt = { BuiltinRenderTextureType.GBuffer0, BuiltinRenderTextureType.GBuffer2 };
    /// <summary>
    /// These are the four G-buffer targets bound while decals draw in deferred mode.
    /// </summary>
    RenderTargetIdentifier[] mrt_Diff_Emmision = {
            BuiltinRenderTextureType.GBuffer0,
            BuiltinRenderTextureType.GBuffer1,
            BuiltinRenderTextureType.GBuffer2,
            BuiltinRenderTextureType.GBuffer3 };
    /// <summary>
    /// Starts true, so the first render in forward mode registers a path change exactly once.
    /// </summary>
    bool nowDeferred = true;

    //Дополнительные места появления декалей. Типа по событиям игровым.
    public List<Decal> need_create_go = new List<Decal>();
    private DecalRendererSystem() : base()
    {
        // cur is set here and again in OnEnable, so it refers to the instance most recently
        // constructed or enabled.
        cur = this;
    }

    private void OnEnable()
    {
        cur = this;
        SpecRoughnessID = Shader.PropertyToID("_SpecRoughnessCopy");
        Init();
    }

    /// <summary>
    /// The flag is static, so only the first Update of any instance after domain load reruns Init;
    /// Awake and OnEnable call Init regardless.
    /// </summary>
    static bool needInit = true;
    // Use this for initialization
    void Awake()
    {
        Init();
    }

    // Update is called once per frame
    void Update()
    {
        if (needInit)
        {
            needInit = false;
            Init();
        }
        // Destroyed entries are skipped, and the list is emptied after a single pass, so each
        // queued decal is handled once.
        for (int i = 0; i < need_create_go.Count; i++)
        {
            var item = need_create_go[i];
            if (item) item.CreateGameObjectNotInRender();
        }
        need_create_go.Clear();

        //Сделать рабочим в режиме Forward
        if (Created.me)
        {
            // Forward mode always keeps the decals container active; deferred mode keeps it active
            // only while Info_TextureStreaming.isUsedStream is true.
            bool active;
            if (!nowDeferred) active = true;
            else active = Info_TextureStreaming.isUsedStream;
            Created.me.decals.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// An existing sharedMesh is kept. A new mesh is one triangle with all three vertices at the
    /// same far point, so it has no area and draws nothing, while its bounds decide when the
    /// renderer counts as visible.
    /// </summary>
    public void Init()
    {
        MeshFilter mf = GetComponent<MeshFilter>();
        if (!mf)
            mf = gameObject.AddComponent<MeshFilter>();
        if (!mf.sharedMesh)
        {
            mf.sharedMesh = new Mesh();
            float d = 9999999f;
            mf.sharedMesh.vertices = new Vector3[] { new Vector3(-d, -d, -d), new Vector3(-d, -d, -d), new Vector3(-d, -d, -d) };
            mf.sharedMesh.triangles = new int[] { 0, 1, 2 };
            // Bounds are set after triangles because assigning triangles recalculates bounds; the
            // box is centered at the origin with size 5000 by 500 by 5000.
            mf.sharedMesh.bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(5000, 500, 5000));
        }
        if (!GetComponent<MeshRenderer>())
            gameObject.AddComponent<MeshRenderer>();
    }

    /// <summary>
    /// Cameras that have been destroyed are skipped; clearing the map makes OnWillRenderObject
    /// create and attach fresh buffers after re-enable.
    /// </summary>
    public void OnDisable()
    {
        for (int i = 0; i < m_Cameras.Count; i++)
        {
            var item = m_Cameras.ElementAt(i);
            if (item.Key)
                item.Key.RemoveCommandBuffer(CameraEvent.BeforeLighting, item.Value);
        }
        m_Cameras.Clear();
    }

    /// <summary>
    /// Runs per camera just before that camera renders this object. In edit mode with forward
    /// rendering nothing is drawn; in play mode with forward rendering decals render themselves
    /// directly.
    /// </summary>
    public void OnWillRenderObject()
    {
        Camera currentCam = Camera.current;

        if (!gameObject.activeInHierarchy || !enabled || !currentCam)
        {
            return;
        }

        bool needDefRend = Settings.isActualDefferedRendering;
        if (nowDeferred != needDefRend)
        {
            nowDeferred = needDefRend;
            ActualRenderPathChanget(currentCam);
        }

        if (!needDefRend && !Application.isPlaying)
            return;

        CommandBuffer DecalCommandBuffer = null;
        var arrs = Decal.Arr.instance;
        if (nowDeferred)
        {
            DecalCommandBuffer = GetBuffer(currentCam);

            //Считываем смартес в отдельный rt и биндим как загружаемый ресурс.
            DecalCommandBuffer.GetTemporaryRT(SpecRoughnessID, -1, -1);
            // GBuffer1 is one of the bound outputs below, so it is copied into _SpecRoughnessCopy
            // first for decal shaders to sample.
            DecalCommandBuffer.Blit(BuiltinRenderTextureType.GBuffer1, SpecRoughnessID);

            DecalCommandBuffer.SetRenderTarget(mrt_Diff_Emmision, BuiltinRenderTextureType.CameraTarget);
        }
        DrawArr(DecalCommandBuffer, arrs.m_sDiffuse);
        if (DecalCommandBuffer != null)
        {
            // The release is recorded after every draw, so the copy stays valid for all decals in
            // this buffer.
            DecalCommandBuffer.ReleaseTemporaryRT(SpecRoughnessID);
        }
    }

    /// <summary>
    /// Switching to deferred does nothing here, because GetBuffer attaches a buffer later.
    /// Switching to forward clears, detaches and forgets only the current camera's buffer; buffers
    /// of other cameras stay attached until OnDisable.
    /// </summary>
    private void ActualRenderPathChanget(Camera cam)
    {
        if (nowDeferred) return;
        if (m_Cameras.ContainsKey(cam))
        {
            CommandBuffer buf = m_Cameras[cam];
            if (buf != null)
            {
                buf.Clear();
                cam.RemoveCommandBuffer(CameraEvent.BeforeLighting, buf);
                m_Cameras.Remove(cam);
            }
        }
    }

    //Создаем или получаем command_buffer, только если нам нужно его применять
    private CommandBuffer GetBuffer(Camera cam)
    {
        // Reuses the camera's buffer after clearing last frame's commands, or creates, names,
        // stores and attaches a new one at BeforeLighting.
        CommandBuffer buffer = null;
        if (m_Cameras.ContainsKey(cam))
        {
            buffer = m_Cameras[cam];
            buffer.Clear();
        }
        else
        {
            buffer = new CommandBuffer();
            buffer.name = "My! DeferredRenderer";
            m_Cameras[cam] = buffer;
            cam.AddCommandBuffer(CameraEvent.BeforeLighting, buffer);
        }
        return buffer;
    }

    /// <summary>
    /// buf is null in forward mode and is used only in the deferred branch. Each decal receives the
    /// planes from hCamera.cameraPlanes and returns a mesh only when it should be drawn.
    /// </summary>
    private void DrawArr(CommandBuffer buf, List<Decal> arr)
    {
        int len = arr.Count;
        Plane[] worldPlanes = hCamera.cameraPlanes;

        for (int i = 0; i < len; i++)
        {
            Decal dec = arr[i];
            if (!dec) continue;
            if (nowDeferred)
            {
                Mesh mesh = dec.GetCanRender_DS(ref worldPlanes);
                if (mesh != null)
                    buf.DrawMesh(mesh, dec.matrixForRender, dec.mat_ds, 0, dec.matDeferredPassIndex);
            }
            else
            {
                dec.RenderForward(ref worldPlanes);
            }
        }
    }

    /// <summary>
    /// Builds the shared quad lazily and rebuilds it if it was destroyed. It is a unit square in
    /// the XY plane with corners at ±0.5, and each UV is the position plus 0.5: corner (-0.5,-0.5)
    /// maps to (0,0) and corner (0.5,0.5) maps to (1,1).
    /// </summary>
    public static Mesh GetPlaneMesh()
    {
        if (!plane) // load decal mesh
        {
            plane = new Mesh();
            plane.name = "Plane";
            float c = 0.5f;
            plane.vertices = new Vector3[]{new Vector3(-c,-c,0),
											new Vector3(+c,-c,0),
											new Vector3(+c,+c,0),
											new Vector3(-c,+c,0),
                                            };
            Vector2[] uvs = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                Vector3 v = plane.vertices[i];
                uvs[i] = new Vector2(v.x + 0.5f, v.y + 0.5f);
            }
            plane.uv = uvs;
            plane.triangles = new int[] { 0, 2, 1,
											0, 3, 2 };
            plane.RecalculateNormals();
            plane.RecalculateBounds();
        }
        return plane;
    }
}
