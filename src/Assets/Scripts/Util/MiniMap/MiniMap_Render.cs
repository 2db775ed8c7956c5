/// <summary>
/// Draws a top-down map into a render texture and places UI icons over it. The draw commands go
/// into a command buffer attached to the main game camera. The helper camera stays disabled and
/// only supplies view and projection matrices and a viewport projection for icons. Init sets the
/// mode and sizes the texture. Each mLateUpdate throttles by quality, moves the camera to follow
/// the current Control, places the player and MiniMap_Icon images, then refills the buffer with
/// ground LOD, the selected track and each registered MiniMap_RenderObject. MiniMap_RenderObject
/// keeps a static list of meshes with a FORWARD pass and hides their own MeshRenderer while
/// registered.
/// </summary>
public class MiniMap_Render : MenuButton
{
    public UnityEngine.UI.RawImage rawImage;
    public UnityEngine.Camera useCamera;
    public UnityEngine.RenderTexture renderTexure;
    public UnityEngine.UI.Image PlayerImg;
    public UnityEngine.UI.Image imgNoShadow;
    UnityEngine.UI.Image copyImageFrom;
    UnityEngine.UI.Image playerRealImg;

    /// <summary>
    /// The Control being followed. When it changes, posChangeControl keeps the start point and
    /// timeChangeControl the game time of the switch. UpdatePlayerPos uses them for a one-second
    /// blend, which only happens in minimap mode because menu mode stores 0.
    /// </summary>
    Control curControl;
    float timeChangeControl;
    /// <summary>
    /// baseSize is this rect's size from Awake and is widened by the aspect factor. rootSize is the
    /// raw image's current size, used both to size the texture and to turn viewport points into
    /// anchored positions.
    /// </summary>
    UnityEngine.Vector2 baseSize;
    UnityEngine.Vector2 rootSize;
    UnityEngine.Vector3 posChangeControl = UnityEngine.Vector3.zero;
    internal UnityEngine.RectTransform rect;

    bool isMiniMap;

    UnityEngine.Vector3 usePlayerPos;
    int lastRacersCount = 0;
    /// <summary>
    /// The four edges of the unit viewport square, filled in Awake; SetImgPos uses them to pin
    /// off-map icons to the border.
    /// </summary>
    LineVector2[] lines = new LineVector2[4];

    /// <summary>
    /// Flattened xz forward of the minimap camera; icon rotations are measured against it, and it
    /// stays up in menu mode.
    /// </summary>
    UnityEngine.Vector2 camForward2 = UnityEngine.Vector2.up;
    bool isNeedUpdateRtAcpect;

    /// <summary>
    /// Game time in ms of the last allowed minimap render, read and written by isCanRender.
    /// </summary>
    float last_time_render = 0;
    float sizeAspect;

    UnityEngine.Rendering.CommandBuffer buff;

    float lastTimeCheckResolution;
    void Awake()
    {
        rect = GetComponent<UnityEngine.RectTransform>();
        buff = new UnityEngine.Rendering.CommandBuffer();
        buff.name = "MiniMap";

        useCamera.enabled = false;
        useCamera.backgroundColor = new UnityEngine.Color(0, 0, 0, 0);

        rawImage.enabled = false;

        // Captured before UpdateRtSize can widen the rect, so later aspect changes always scale
        // from the original width.
        baseSize = rect.sizeDelta;
        rootSize = rawImage.rectTransform.sizeDelta;
        lines[0].Set(new UnityEngine.Vector2(0, 0), new UnityEngine.Vector2(1, 0));
        lines[1].Set(new UnityEngine.Vector2(0, 1), new UnityEngine.Vector2(1, 1));
        lines[2].Set(new UnityEngine.Vector2(0, 0), new UnityEngine.Vector2(0, 1));
        lines[3].Set(new UnityEngine.Vector2(1, 0), new UnityEngine.Vector2(1, 1));

        // The scene's player image becomes a hidden template: a clone takes over as the player
        // marker, and UpIcons clones the same template for every icon. Child 0 of each clone holds
        // the sprite and its parent acts as the shadow.
        copyImageFrom = PlayerImg;
        PlayerImg = Instantiate(copyImageFrom, copyImageFrom.transform.parent);
        nHelp.SetGlobalTr(PlayerImg.transform, copyImageFrom.transform);
        copyImageFrom.gameObject.SetActive(false);
        playerRealImg = PlayerImg.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>();

        UpMiniMapColor();

        imgNoShadow.gameObject.SetActive(false);
    }
    void OnDestroy()
    {
        // The target is detached before the texture is released so the camera no longer points at
        // it.
        useCamera.targetTexture = null;
        if (renderTexure) renderTexure.Release();
        UnityEngine.Object.Destroy(useCamera.gameObject);
    }

    bool isAdded;
    private void OnDisable()
    {
        useCamera.gameObject.SetActive(false);
        // isAdded pairs this removal with the single AddCommandBuffer in ManualRender, so the
        // buffer is attached at most once.
        if (isAdded)
        {
            isAdded = false;
            Cam.me.unityCam.RemoveCommandBuffer(UnityEngine.Rendering.CameraEvent.BeforeSkybox, buff);
        }
    }

    internal void Init(bool setMiniMap, bool setNeedUpdateRtAcpect)
    {
        // In server mode the object is deactivated before anything else is set up, so rawImage
        // stays disabled.
        if (NetManagerTools.isCommandLineArgHaveServerStr())
        {
            gameObject.SetActive(false);
            return;
        }
        if (setMiniMap)
        {
            if (Platform.isSteam() || Platform.isEditor())
            {
                rawImage.color *= new UnityEngine.Color(1, 1, 1, 0.8f); //in menu - dont need to set alpha
            }
        }
        // The name is shared by the command buffer and the helper camera and depends on the mode.
        buff.name = useCamera.name = setMiniMap ? "MiniMap Camera" : "Mini Map in menu";
        useCamera.transform.SetParent(transform);
        useCamera.transform.localScale = UnityEngine.Vector3.one;

        useCamera.enabled = false;

        this.isMiniMap = setMiniMap;
        isNeedUpdateRtAcpect = setNeedUpdateRtAcpect;

        rawImage.enabled = true;

        if (isMiniMap)
            UpMiniMapColor();
        // A forced resize so the texture exists before the first render regardless of the
        // one-second throttle.
        UpdateRtSize(true);
    }
    /// <summary>
    /// Runs at most once per 1000 ms of nTime.Ms_thisFrame unless forced. The texture is rebuilt
    /// only when the computed pixel size changes and is positive.
    /// </summary>
    void UpdateRtSize(bool forceUpdate = false)
    {
        if (!forceUpdate && (nTime.Ms_thisFrame - lastTimeCheckResolution) < 1000f)
            return;
        lastTimeCheckResolution = nTime.Ms_thisFrame;
        float alphaClampMin = 1f;
        float alphaClampMax = 1.5f;
        if (isNeedUpdateRtAcpect)
        {
            // Widens the map on screens wider than 16:9. For example, 2560x1080 gives viewAspect
            // 2.37 and aspectFix 1.333. The camera aspect becomes 1.778 + 0.333 = 2.111 and the
            // rect width becomes baseSize.x times 1.333. A 4:3 screen gives 0.75, which is clamped
            // up to 1.
            float screenAspect = 16f / 9f;
            float viewAspect = UnityEngine.Screen.width;
            viewAspect /= UnityEngine.Screen.height;
            float aspectFix = viewAspect / screenAspect;
            float alpha = UnityEngine.Mathf.Clamp(aspectFix, alphaClampMin, alphaClampMax);
            if (float.IsInfinity(alpha) || float.IsNaN(alpha) || (!UnityEngine.Application.isEditor && Platform.isSteam()))   //mac os give us wrong ratio 1125 x 2436
                alpha = 1f;
            // The rect is only resized when the factor actually changes, so repeated checks at the
            // same resolution cost nothing.
            if (System.Math.Abs(sizeAspect - alpha) > UnityEngine.Mathf.Epsilon)
            {
                sizeAspect = alpha;
                useCamera.aspect = screenAspect + (alpha - 1f);
                rect.sizeDelta = new UnityEngine.Vector2(baseSize.x * alpha, baseSize.y);
                rootSize = rawImage.rectTransform.sizeDelta;
            }
        }

        rootSize = rawImage.rectTransform.sizeDelta;

        float resolutionAlpha = 0.8f;
        if (isMiniMap)
        {
            // Texture scale in minimap mode follows the resolution settings. For example, curH
            // 1080 with valAlpha 1 gives 1080/800 = 1.35, clamped to the range 0.5 to 2. Menu mode
            // uses a fixed 0.8.
            resolutionAlpha = SettingsResolution.curH * SettingsResolution.valAlpha;
            resolutionAlpha /= (2 * 2) * 200;
            resolutionAlpha = UnityEngine.Mathf.Clamp(resolutionAlpha, alphaClampMin * 0.5f, 2f);
        }


        // Pixel size is the raw image size times the scale, e.g. 300x300 at 1.35 gives 405x405.
        int newWidth = (int)(rootSize.x * resolutionAlpha);
        int newHeight = (int)(rootSize.y * resolutionAlpha);
        if (renderTexure && renderTexure.width == newWidth && renderTexure.height == newHeight)
            return;
        if (newWidth <= 0 || newHeight <= 0)
            return;

        if (renderTexure)
        {
            // The raw image is unhooked before the old texture is destroyed.
            rawImage.texture = null;
            renderTexure.Release();
            UnityEngine.Object.Destroy(renderTexure);
        }

        // The camera aspect is reset to the raw image ratio whenever the texture is rebuilt.
        useCamera.aspect = rootSize.x / rootSize.y;

        // The texture is created with a depth of 0, so ManualRender clears colour only.
        renderTexure = new UnityEngine.RenderTexture(newWidth, newHeight, 0);
        renderTexure.name = "MiniMap_Rt_ms_" + nTime.Ms;
        rawImage.texture = renderTexure;

        UnityEngine.Debug.Log("MiniMap_Rt_size: " + newWidth + " x " + newHeight + "  CamAspect: " + useCamera.aspect + " scale_dpi " + resolutionAlpha);
    }
    protected override void LateUpdate()
    {
        base.LateUpdate();

        // In minimap mode this hook does nothing, so the owner must call mLateUpdate with its own
        // input and control.
        if (isMiniMap)
            return;
        InputControl input = InputControl.GetFirstUser();
        mLateUpdate(input, input ? input.currentOrParent : null);
    }
    internal void mLateUpdate(InputControl input, Control control)
    {
        // Cleared on every call. On throttled frames the buffer stays empty and the texture keeps
        // its previous contents.
        buff.Clear();

        if (!isCanRender())
            return;

        UpdateRtSize();


        if (curControl != control)
        {
            // On a switch, the blend starts from the old control's position, or from the new one's
            // if nothing was followed before.
            posChangeControl = curControl ? curControl.body_pos : control.body_pos;
            curControl = control;
            timeChangeControl = isMiniMap ? nTime.GameThisFrame : 0;
        }
        // The camera is placed before the icons are projected. It uses usePlayerPos from the
        // previous call, because UpdatePlayerPos runs after it.
        if (isMiniMap)
            ApplyMiniMapCam();
        else ApplyMenuCam();

        UpIcons();
        UpdatePlayerPos();
        ManualRender();
    }
    /// <summary>
    /// Menu mode always renders. Minimap mode renders only once the interval for the quality level
    /// has passed (Fastest 40 ms, Fast 30, Good 20, Beautiful 10), and Android multiplies it by
    /// 1.5. For example, Fast on Android allows one render per 45 ms.
    /// </summary>
    bool isCanRender()
    {
        var curQ = SettingsQuality.type;
        float ms = 10;
        if (curQ == SettingsQuality.Types.Fastest) ms = 40;
        else if (curQ == SettingsQuality.Types.Fast) ms = 30;
        else if (curQ == SettingsQuality.Types.Good) ms = 20;
        else if (curQ == SettingsQuality.Types.Beautiful) ms = 10;
        if (Platform.isAndroid()) ms *= 1.5f;

        var result = true;
        if (isMiniMap)
        {
            result = false;
            if ((nTime.GameThisFrame - last_time_render) > ms)
            {
                last_time_render = nTime.GameThisFrame;
                result = true;
            }
        }
        return result;
    }

    internal void UpMiniMapColor()
    {
        if (Weather.lastSetCur)
            rawImage.color = Weather.lastSetCur.miniMapColor;
    }

    void ManualRender()
    {
        // DontCare is enough because the whole target is cleared next, and Store keeps the result
        // for the RawImage.
        buff.SetRenderTarget(renderTexure, UnityEngine.Rendering.RenderBufferLoadAction.DontCare, UnityEngine.Rendering.RenderBufferStoreAction.Store);
        buff.ClearRenderTarget(false, true, new UnityEngine.Color(0, 0, 0, 0));
        // The buffer runs on the main camera but draws with the helper camera's view and
        // projection.
        buff.SetViewProjectionMatrices(useCamera.worldToCameraMatrix, useCamera.projectionMatrix);
        if (GroundLoader.me)
            GroundLoader.me.DrawLod(buff);

        if (Race.cur && Race.cur.trassa_select)
            Race.cur.trassa_select.RenderInToMiniMap(buff);

        foreach (var a in MiniMap_RenderObject.instances)
            a.Draw(buff);

        // The buffer is attached once at BeforeSkybox and then only refilled; OnDisable detaches
        // it.
        if (!isAdded)
        {
            isAdded = true;
            Cam.me.unityCam.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.BeforeSkybox, buff);
        }
    }
    void ApplyMenuCam()
    {
        useCamera.transform.rotation = UnityEngine.Quaternion.Euler(90, 0, 0);
    }
    /// <summary>
    /// The orthographic size grows with speed along the control's z: body_linear.z of 20 gives 100
    /// + 30 = 130. The camera faces straight down, with the main camera parent's flattened heading
    /// as screen up.
    /// </summary>
    void ApplyMiniMapCam()
    {
        float cam_dist = 100;
        cam_dist += UnityEngine.Mathf.Abs(curControl.body_linear.z) * 1.5f;
        useCamera.orthographicSize = cam_dist;
        useCamera.transform.position = usePlayerPos;

        var camFwd = UnityEngine.Vector3.Scale(Cam.me.ParentTr.rotation * UnityEngine.Vector3.forward, new UnityEngine.Vector3(1, 0, 1)).normalized;
        useCamera.transform.rotation = (nHelp.FromAxes(UnityEngine.Vector3.Cross(UnityEngine.Vector3.up, camFwd), UnityEngine.Vector3.up, camFwd)
            * UnityEngine.Quaternion.Euler(90, 0, 0));
        camForward2 = nHelp.xz(camFwd);
    }
    void UpdatePlayerPos()
    {
        if (!curControl)
            return;
        // Height is fixed at 1.5 and only the xz position follows the control.
        usePlayerPos = new UnityEngine.Vector3(curControl.body_pos.x, 1.5f, curControl.body_pos.z);

        if (timeChangeControl > 0)
        {
            // The blend lasts 1000 ms of game time; 500 ms after a switch the position is halfway.
            // Once it passes 1 the blend is switched off.
            float interpol = (nTime.Game - timeChangeControl) / 1000;
            usePlayerPos = UnityEngine.Vector3.Slerp(posChangeControl, usePlayerPos, UnityEngine.Mathf.Min(interpol, 1));
            if (interpol > 1)
                timeChangeControl = 0;
        }

        SetImgPos(PlayerImg, usePlayerPos);
        SetImgRot(PlayerImg, curControl.body_rot);

        if (!isMiniMap)
        {
            // In menu mode the player sprite pulses between black and white, with |sin| repeating
            // about every 449 ms.
            var aTime = UnityEngine.Mathf.Abs(UnityEngine.Mathf.Sin(nTime.Ms * 0.007f));
            playerRealImg.color = new UnityEngine.Color(aTime, aTime, aTime, 1);
        }
    }

    /// <summary>
    /// Signed angle between the flattened heading and camForward2. Acos returns NaN when the dot
    /// product falls outside -1 to 1, and such frames are skipped. The 2D cross sets the sign. Only
    /// child 0 is rotated, so the shadow parent keeps its orientation. Changes of 5 degrees or less
    /// are ignored.
    /// </summary>
    void SetImgRot(UnityEngine.UI.Image img, UnityEngine.Quaternion rot)
    {
        var unityCarFwd2 = nHelp.xz(rot * UnityEngine.Vector3.forward).normalized;
        var an = UnityEngine.Mathf.Acos(nHelp.Dot(unityCarFwd2, camForward2)) * UnityEngine.Mathf.Rad2Deg;
        if (!float.IsNaN(an))
        {
            if (nHelp.Cross(unityCarFwd2, camForward2) > 0)
            {
                an *= -1;
            }

            var unityCarFwdOnUnitySimFwdRot = UnityEngine.Quaternion.Euler(0, 0, an);

            var curImgTr = img.transform.GetChild(0);
            var curLocalRot = curImgTr.localRotation;
            if (UnityEngine.Quaternion.Angle(unityCarFwdOnUnitySimFwdRot, curLocalRot) > 5)
            {
                curImgTr.localRotation = unityCarFwdOnUnitySimFwdRot;
            }
        }
    }

    void SetImgPos(UnityEngine.UI.Image img, UnityEngine.Vector3 usePos)
    {
        // Convert it to screen point
        var localPoint = useCamera.WorldToViewportPoint(usePos);
        // Convert it to size delta point
        var dot = new UnityEngine.Vector2(localPoint.x, localPoint.y);
        // The segment from the viewport centre to the point is tested against the four edges in
        // order. The first edge whose intersection returns true writes into dot and ends the loop,
        // which pins off-map points to the border.
        LineVector2 line = new LineVector2(new UnityEngine.Vector2(0.5f, 0.5f), dot);
        for (int i = 0; i < 4; i++)
            if (lines[i].intersection(line, ref dot))
                break;

        // Viewport coordinates scaled by the raw image size; for example, (0.25, 1) on 400x300
        // gives (100, 300).
        var usePos2 = new UnityEngine.Vector2(dot.x * rootSize.x, dot.y * rootSize.y);
        var curPos2 = img.rectTransform.anchoredPosition;

        // The transform is only touched when FastLen between the new and current positions exceeds
        // 0.5. The depth is then set to 1 in VR without a virtual screen and 0.005 otherwise.
        if (hVec2.FastLen(ref usePos2, ref curPos2) > 0.5f)
        {
            img.rectTransform.anchoredPosition = usePos2;

            var p = img.transform.localPosition;
            img.transform.localPosition = new UnityEngine.Vector3(p.x, p.y, hVR.isVrNoVirtualScreen ? 1 : 0.005f);
            img.transform.localRotation = UnityEngine.Quaternion.identity;
        }
    }

    /// <summary>
    /// Each icon that passes checkNeedUse for this mode gets its own image, created on first use
    /// from the hidden template. The clone takes the icon's sprite, a z offset of its order and its
    /// scale.
    /// </summary>
    void UpIcons()
    {
        var camPos = hCamera.firstCamPos;
        for (int i = 0; i < MiniMap_Icon.arr.Count; i++)
        {
            var a = MiniMap_Icon.arr[i];
            if (a.checkNeedUse(camPos, isMiniMap))
            {
                var img = a.GetImg(isMiniMap);
                if (!img)
                {
                    img = UnityEngine.Object.Instantiate(copyImageFrom, copyImageFrom.transform.parent);
                    img.enabled = !a.dontUseShadow;
                    nHelp.SetGlobalTr(img.transform, copyImageFrom.transform);
                    var tr = img.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>();
                    tr.sprite = a.spriteTexture;
                    tr.transform.localPosition += new UnityEngine.Vector3(0, 0, a.order);
                    tr.transform.localScale = new UnityEngine.Vector3(a.iconScale, a.iconScale, a.iconScale);
                    // Moves the player marker to the end of the sibling list so it draws above
                    // newly created icons.
                    PlayerImg.transform.SetSiblingIndex(transform.childCount);//put PlayerIcon on top all Icons 
                    a.SetImg(isMiniMap, img, tr);
                    img.gameObject.SetActive(true);
                }

                var usePos = a.position;
                if (a.useDistanceOpacity && isMiniMap)
                {
                    var minDist = hCamera.GetMinDist(ref usePos);
                    // Fades with distance beyond 80 units. For example, minDist 1330 gives
                    // 1250/2500 = 0.5 and opacity 50. At 2455 units or more the fade is capped at
                    // 0.95, leaving opacity 5.
                    minDist = UnityEngine.Mathf.Clamp(minDist - 80, 0, 2500);
                    var opacity = (1f - System.Math.Min(minDist / 2500, 0.95f)) * 100;
                    a.opacity = (byte)opacity;
                }
                // UpOpacity runs only when the value changed since the last apply.
                if (a.lastUseOpacity != a.opacity)
                {
                    a.lastUseOpacity = a.opacity;
                    a.UpOpacity();
                }
                {
                    SetImgPos(img, usePos);
                    img.enabled = !a.dontUseShadow;
                    if (a.isNeedRotate)
                    {
                        SetImgRot(img, a.rotation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only acts in non-VR minimap mode. A first non-mouse activation just takes focus. A click, or
    /// activating the map while it is already focused, closes the current view via Esc and opens
    /// the menu with the map shown.
    /// </summary>
    internal override void MakeActive(bool isMouseKlick)
    {
        if (isMiniMap && !hVR.isVrMode)
        {
            if (focusManger.curActive != this && !isMouseKlick)
            {
                base.MakeActive(isMouseKlick);
                return;
            }
            Nuligine.me.Esc(false);
            MenuEsc.OpenIt().needShowMap = true;
        }
    }

    internal override void SetContentActive(bool set)
    {
    }
}


/// <summary>
///  Mesh Render no crash
/// </summary>
public class MiniMap_RenderObject : UnityEngine.MonoBehaviour
{
    public UnityEngine.Mesh mesh;
    public UnityEngine.Material mat;
    UnityEngine.MeshRenderer mr;
    /// <summary>
    /// Every enabled object that has a mesh, a material and a FORWARD pass; ManualRender draws each
    /// one.
    /// </summary>
    internal static System.Collections.Generic.List<MiniMap_RenderObject> instances = new System.Collections.Generic.List<MiniMap_RenderObject>();
    /// <summary>
    /// Guards against registering twice if OnEnable runs again without a matching OnDisable.
    /// </summary>
    bool isAdded;
    int matForwardIndex;
    UnityEngine.Transform tr;
    void OnEnable()
    {
        if (isAdded)
            return;
        isAdded = true;
        tr = transform;
        mr = GetComponent<UnityEngine.MeshRenderer>();
        if (mr)
        {
            // The renderer's material is taken over and the renderer disabled, so the mesh appears
            // only on the map.
            mat = mr.sharedMaterial;
            mr.enabled = false;
        }
        if (!mat)
        {
            UnityEngine.Debug.LogError("MiniMap_RenderObject: MeshRender not found, and mat == null", gameObject);
        }
        else
        {
            matForwardIndex = mat.FindPass("FORWARD");
            if (matForwardIndex == -1)
            {
                UnityEngine.Debug.LogError("MiniMap_RenderObject: not found FORWARD pass in mat: " + mat.name + " shader: " + (mat.shader ? mat.shader.name : "null"), gameObject);
            }
        }

        if (!mesh)
        {
            var f = GetComponent<UnityEngine.MeshFilter>();
            if (f) mesh = f.sharedMesh;
        }
        if (!mesh)
        {
            UnityEngine.Debug.LogError("MiniMap_RenderObject: MeshFilter not found, and mesh == null", gameObject);
        }
        // Registration needs all three; missing parts are logged and the object is left out.
        if (mesh && mat && matForwardIndex != -1)
            instances.Add(this);
    }
    private void OnDisable()
    {
        if (!isAdded)
            return;
        isAdded = false;
        instances.Remove(this);
    }
    /// <summary>
    /// Destroy reuses OnDisable; isAdded makes the second removal a no-op.
    /// </summary>
    void OnDestroy()
    {
        OnDisable();
    }

    public void Draw(UnityEngine.Rendering.CommandBuffer buff)
    {
        // Draws submesh 0 with the FORWARD pass, using the transform's world matrix at the moment
        // the command is recorded.
        buff.DrawMesh(mesh, tr.localToWorldMatrix, mat, 0, matForwardIndex);
    }
}
