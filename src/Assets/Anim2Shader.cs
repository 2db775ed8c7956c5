/*
 * Skins a mesh in the shader: each update builds one matrix per bone, relative to this transform,
 * and passes them to the MeshRenderer through a MaterialPropertyBlock. On OpenGL ES 3 they go as
 * three Vector4 per bone, otherwise as a matrix array. Instances register on enable with a parent
 * Anim2Shaders group or in the static instances list. Anim2ShadersCam calls UpdateManual before
 * each camera renders, and far objects update less often. Near the camera, a sibling object with a
 * motion-blur material reuses the same property block.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class Anim2Shader : MonoBehaviour
{
    /// <summary>
    /// Set by InitStatic; Init, CalculateMatrixesForMaterial and UpdateManual all branch on it, so
    /// InitStatic must run before instances initialize.
    /// </summary>
    private static bool isOpenGLES30;
    public static List<Anim2Shader> instances = new List<Anim2Shader>();

    internal MeshRenderer meshRender;
    private MeshRenderer meshRendererMotionBlur;
    private bool isMotionBlurCreated;
    private bool isMotionBlurVisibled;

    [HideInInspector] public Transform[] bones;
    internal Matrix4x4[] bindPoses;

    private List<Matrix4x4> bones_mats;
    private List<Vector4> bones_vec;
    /// <summary>
    /// Shared by all instances: bind poses per Mesh, and bone buffers keyed by element count.
    /// Instances with equal bone counts share one list, whose contents match an instance only right
    /// after its CalculateMatrixesForMaterial.
    /// </summary>
    private static Dictionary<Mesh, Matrix4x4[]> cached_bindPoses = new Dictionary<Mesh, Matrix4x4[]>();
    private static Dictionary<int, List<Vector4>> cached_buffers4 = new Dictionary<int, List<Vector4>>();
    private static Dictionary<int, List<Matrix4x4>> cached_matrixes = new Dictionary<int, List<Matrix4x4>>();

    private bool wasAdded;
    private Anim2Shaders wasAddedToShaders;
    private float lastTimeUp;

    internal Control control;

    private int wasBonesPerVertex;

    private MaterialPropertyBlock block;
    private bool isUsedInCarOffset;

    static int test_maxBonesCount;

    /// <summary>
    /// Values below 1 count as unset; otherwise this holds the game time when in-car throttling
    /// began.
    /// </summary>
    private float SkipByInCarModeStartTime;
    private bool lastWasVisible;

    internal static void InitStatic()
    {
        isOpenGLES30 = SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLES3;
    }

    // Use this for initialization
    private void Start()
    {
        // Skips initialization when Init(data, bones) already created a buffer.
        if (bones_mats == null && bones_vec == null)
        {
            Init();
        }
    }

    internal void Init(SkinnedMeshData data, Transform[] setBones)
    {
        bones = setBones;
        Init();
    }

    /// <summary>
    /// Reads a mesh's bind poses once and reuses the cached array; a null mesh leaves bindPoses
    /// null, which Init treats as nothing to skin.
    /// </summary>
    internal void InitBindPoses(Mesh sharedMesh)
    {
        if (sharedMesh == null)
        {
            bindPoses = null;
            return;
        }

        if (cached_bindPoses.TryGetValue(sharedMesh, out bindPoses))
        {
            return;
        }

        bindPoses = sharedMesh.bindposes;
        cached_bindPoses.Add(sharedMesh, bindPoses);
    }

    private void Init(bool isCallFromInitBounus = false)
    {
        // In play mode the lookups run only until bind poses are found; outside play mode they
        // rerun on every call.
        if (bindPoses == null || !Application.isPlaying)
        {
            control = GetComponentInParent<Control>();
            meshRender = GetComponent<MeshRenderer>();

            var mf = GetComponent<MeshFilter>();
            bindPoses = null;
            if (!mf)
            {
                var skined = GetComponent<SkinnedMeshRenderer>();
                if (skined)
                {
                    InitBindPoses(skined.sharedMesh);
                }
            }
            else
            {
                InitBindPoses(mf.sharedMesh);
            }
        }

        if (bindPoses == null)
        {
            // Clearing meshRender makes UpdateManual return immediately.
            meshRender = null;
            return;
        }

        if (isOpenGLES30)
        {
            // Three Vector4 per bone: 20 bones need 60 entries.
            if (!cached_buffers4.TryGetValue(bones.Length * 3, out bones_vec))
            {
                bones_vec = new List<Vector4>(bones.Length * 3);
                for (var i = 0; i < bones.Length * 3; i++)
                {
                    bones_vec.Add(new Vector4());
                }

                cached_buffers4.Add(bones.Length * 3, bones_vec);
            }
        }
        else
        {
            if (!cached_matrixes.TryGetValue(bones.Length, out bones_mats))
            {
                bones_mats = new List<Matrix4x4>(bones.Length);
                for (var i = 0; i < bones.Length; i++)
                {
                    bones_mats.Add(Matrix4x4.identity);
                }

                cached_matrixes.Add(bones.Length, bones_mats);
            }
        }
    }

    private void OnEnable()
    {
        if (wasAdded)
        {
            return;
        }

        wasAdded = true;
        // Grouped objects are updated by their group; the rest are updated by Anim2ShadersCam with
        // distance checks.
        wasAddedToShaders = GetComponentInParent<Anim2Shaders>();
        if (wasAddedToShaders)
        {
            wasAddedToShaders.items.Add(this);
        }
        else
        {
            instances.Add(this);
        }
    }

    private void OnDisable()
    {
        if (!wasAdded)
        {
            return;
        }

        wasAdded = false;
        if (wasAddedToShaders)
        {
            if (wasAddedToShaders.items != null)
            {
                wasAddedToShaders.items.RemoveFast(this);
            }

            wasAddedToShaders = null;
        }
        else
        {
            instances.RemoveFast(this);
        }

        SetMotionBlurUsed(false);
    }

    private void OnDestroy()
    {
        // Unregisters and removes the blur object before references are released.
        OnDisable();
        bones_mats = null;
        bones_vec = null;
        bindPoses = null;
        block?.Clear();
        block = null;
        bones = null;
        meshRender = meshRendererMotionBlur = null;
        SetMotionBlurUsed(false);
    }

    private bool isCanSkitThisFrameUpdate(ref float dist2Cam)
    {
        if (!control)
        {
            return false;
        }

        dist2Cam = control.distToCam;
        // Updates are spaced by dt game-time units. There is no spacing below distance 20, then 10
        // per unit beyond it, capped at 300; 35 gives 150 and 60 gives 300.
        var dt = ((dist2Cam < 20) ? (0) : ((dist2Cam - 20) * 10));
        if (dt > 300)
        {
            dt = 300;
        }

        if (control.parent_control)
        {
            if (control is PlayerControl me)
            {
                if (me.InCar.carState == PlayerInCar.CarState.InCar)
                {
                    if (SkipByInCarModeStartTime < 1.0)
                    {
                        SkipByInCarModeStartTime = nTime.GameThisFrame;
                    }

                    // Once the player has sat in a car for more than 1.5 * 1000 units, spacing
                    // becomes 1000 plus 10 per unit of distance, e.g. 1050 at distance 5.
                    if (nTime.GameThisFrame - SkipByInCarModeStartTime > 1.5 * 1000)
                    {
                        dt = 1 * 1000 + control.distToCam * 10;
                    }
                }
                else
                {
                    SkipByInCarModeStartTime = 0;
                }
            }
        }
        else
        {
            SkipByInCarModeStartTime = 0;
        }

        // dt 0 never skips; otherwise the interval counts from the last update that ran, since
        // lastTimeUp is set only then.
        if (((nTime.GameThisFrame - lastTimeUp < dt) && (dt > 0)))
        {
            return true;
        }

        return false;
    }

    private void OnDrawGizmos()
    {
        if (!meshRender || bindPoses.Length == 0)
        {
            Init();
        }

        UpdateManual(false);
    }

    internal bool isBecamVisible()
    {
        // True only on the first check after the renderer becomes visible, because UpdateManual
        // sets lastWasVisible on every visible call.
        if (lastWasVisible)
        {
            return false;
        }

        return ((meshRender) && (meshRender.isVisible));
    }

    internal void UpdateManual(bool needCheckDist, int isNowInCar = -1)
    {
        if (!meshRender)
        {
            return;
        }

        var isNowVisible = (meshRender.isVisible);
        if (!isNowVisible)
        {
            lastWasVisible = false;
            if (isMotionBlurVisibled)
            {
                isMotionBlurVisibled = false;
                if (meshRendererMotionBlur)
                {
                    meshRendererMotionBlur.gameObject.SetActive(isMotionBlurVisibled);
                }
            }

            return;
        }

        lastWasVisible = true;
        // -1 leaves the position alone; 1 moves the mesh to (0, -0.7, 0.5) and 0 back to zero,
        // only when the mode changes.
        if (isNowInCar != -1 && (isUsedInCarOffset != (isNowInCar == 1)))
        {
            isUsedInCarOffset = !isUsedInCarOffset;
            transform.localPosition = new Vector3(0, ((isUsedInCarOffset) ? -0.7f : 0), ((isUsedInCarOffset) ? 0.5f : 0));
        }

        // Stays 0 when the distance check is not run, so ApplyMotionBlur then treats the object as
        // within range.
        float dist2Cam = 0;
        if (needCheckDist && isCanSkitThisFrameUpdate(ref dist2Cam))
        {
            return;
        }

        lastTimeUp = nTime.GameThisFrame;

        CalculateMatrixesForMaterial();
        GetBlock();

        if (isOpenGLES30)
        {
            block.SetVectorArray("bones_vec", bones_vec);
        }
        else
        {
            block.SetMatrixArray("bones", bones_mats);
        }

        meshRender.SetPropertyBlock(block);


        if (Application.isPlaying && SettingsValues.Render.MotionBlur.isEnabled)
        {
            ApplyMotionBlur(isOpenGLES30, dist2Cam);
        }
        else
        {
            if (isMotionBlurCreated)
            {
                SetMotionBlurUsed(false);
            }
        }
    }

    internal MaterialPropertyBlock GetBlock()
    {
        if (block == null)
        {
            block = new MaterialPropertyBlock();
            block.SetFloat("animExists", 1);
        }

        return block;
    }

    private void CalculateMatrixesForMaterial()
    {
        // bindPoses[i] must belong to bones[i]: each matrix maps a bind-pose vertex to the bone's
        // current pose in this object's local space.
        var rootInv = transform.worldToLocalMatrix;
        for (var i = 0; i < bones.Length; i++)
        {
            var bone = bones[i];
            if (!bone)
            {
                continue;
            }

            // Use the current pose of the bone
            if (isOpenGLES30)
            {
                var mat = rootInv * bone.localToWorldMatrix * bindPoses[i];
                var index = i * 3;

                // Each entry takes one column of the 3x3 part and puts one translation component
                // in w, dropping the bottom row.
                var tran0 = mat.GetColumn(3);
                var row0 = mat.GetColumn(0);
                row0.w = tran0.x;
                var row1 = mat.GetColumn(1);
                row1.w = tran0.y;
                var row2 = mat.GetColumn(2);
                row2.w = tran0.z;
                bones_vec[index + 0] = row0;
                bones_vec[index + 1] = row1;
                bones_vec[index + 2] = row2;
            }
            else
            {
                bones_mats[i] = rootInv * bone.localToWorldMatrix * bindPoses[i];
            }
        }
    }

    private void ApplyMotionBlur(bool isNeedSepareteBuffer, float dist2Cam)
    {
        // The blur copy is created only once the object comes within 15 of the camera, and is
        // shown or hidden by that distance afterwards.
        var isVisible = (dist2Cam < 15);
        if (!isMotionBlurCreated)
        {
            if (!isVisible)
            {
                return;
            }

            SetMotionBlurUsed(true);
        }

        if (!isMotionBlurCreated)
        {
            return;
        }

        if (isMotionBlurVisibled != isVisible)
        {
            isMotionBlurVisibled = isVisible;
            meshRendererMotionBlur.gameObject.SetActive(isMotionBlurVisibled);
        }

        if (isMotionBlurVisibled)
        {
            // Same block as the main renderer, so the blur copy uses the bone data just set.
            meshRendererMotionBlur.SetPropertyBlock(block);
        }
    }

    private void SetMotionBlurUsed(bool setUsed)
    {
        if (isMotionBlurCreated == setUsed)
        {
            return;
        }

        // Needs meshRender and a MeshFilter on this object; the copy becomes the next sibling
        // under the same parent and shares the mesh.
        if (setUsed && (!meshRendererMotionBlur))
        {
            if (!meshRender)
            {
                return;
            }

            isMotionBlurCreated = true;

            meshRender.motionVectorGenerationMode = MotionVectorGenerationMode.Camera;
            var child = new GameObject(name + "_motionBlur");
            child.transform.SetParent(transform.parent);
            child.transform.ResetLocal();
            child.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
            child.AddComponent<MeshFilter>().sharedMesh = GetComponent<MeshFilter>().sharedMesh;
            var meshRend = meshRendererMotionBlur = child.AddComponent<MeshRenderer>();
            meshRend.material = Nuligine.me.materials.motionBlurSkining;
            meshRend.shadowCastingMode = ShadowCastingMode.Off;
            meshRend.reflectionProbeUsage = ReflectionProbeUsage.Off;
            meshRend.receiveShadows = false;
            meshRend.gameObject.SetActive(isMotionBlurVisibled);
        }

        if (!setUsed && meshRendererMotionBlur)
        {
            isMotionBlurCreated = false;
            Destroy(meshRendererMotionBlur.gameObject);
            meshRendererMotionBlur = null;
        }
    }
}
