/*
 * Builds and drives the in-game HUD canvas: Init instantiates the canvas prefab and the HUD
 * widgets under its RawImage, and UpResolution sizes a render texture that the main camera draws
 * into and that the RawImage shows. Each frame Update re-runs UpResolution when the screen size or
 * the paused fly-camera state changes, and animates the blood and bonus flashes that ShowBlood and
 * ShowBonus start. UpPostEffects switches effects of the camera's post-processing profile from the
 * render settings, and LateUpdate passes the count of fixed steps since the last frame to the
 * motion-blur filter. The projection helpers map world points into the RawImage's rect so widgets
 * line up with the scaled render.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.PostProcessing;
using UnityStandardAssets.ImageEffects;
using System;

public class GameUI : MonoBehaviour
{
    /// <summary>
    /// Last instance to run Awake or Init; OnDestroy clears it only if it still points at the
    /// object being destroyed.
    /// </summary>
    internal static GameUI me;
    /// <summary>
    /// Profile last passed to SetCameraPostProcces, compared against to skip repeated calls with
    /// the same profile.
    /// </summary>
    internal static PostProcessingProfile curPostProcces;



    public GameObject SplitScreenUI;
    /// <summary>
    /// Screen size seen on the previous Update; any difference triggers a resize and UpResolution.
    /// </summary>
    int w, h;
    /// <summary>
    /// True while the fly camera is active with time stopped; UpPostEffects keeps motion blur off
    /// while it is set.
    /// </summary>
    bool disableMotionBlurFlyCam;
    /// <summary>
    /// Counts FixedUpdate calls between LateUpdates and is reset to 0 at the end of each
    /// LateUpdate.
    /// </summary>
    int fixedCountUpdate;
    public RectTransform rectUI { get { return img.rectTransform; } }
    /// <summary>
    /// Render texture owned here: CheckSize creates, swaps and releases it.
    /// </summary>
    internal RenderTexture target;
    internal RawImage img;
    internal GameObject ui;

    internal PopupMessage popup;
    internal ParkingMessage parkingInfo;

    public MiniMap miniMap;
    public WeaponeSelect weaponeSelect;
    public UI_SitSelect sitSelect;
    internal RaceUI race;
    public Touchs touchs;
    public WeaponeUI_Tool WeaponeUiTool;
    public FadeUI fadeUI;
    bool isPrintFixBlur;

    void Awake()
    {
        me = this;
    }

    internal void Init()
    {
        me = this;

        // Destroying the previous canvas lets Init run again without stacking a second HUD.
        if (ui)
            Destroy(ui.gameObject);

        ui = Instantiate(SplitScreenUI, transform);
        ui.name = "Canvas";
        nHelp.ResetGlobal(ui.transform);
        img = ui.transform.GetChild(0).GetComponent<RawImage>();
        fadeUI = img.gameObject.GetOrAddComponent<FadeUI>();
        // The image gets its own copy of the material, so changes to it do not reach the shared
        // material asset.
        Material mat = Instantiate(img.material);
        hVR.ApplyNoZTestMat(ui.transform);
        img.material = mat;
        img.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);

        popup = Instantiate(Nuligine.me.ui.PupuMessage, rectUI);
        parkingInfo = Instantiate(Nuligine.me.ui.ParkMessage, rectUI);

        // Blood and Bonus must exist as children of the image; they start hidden and only UpBlood
        // and UpBonus show them.
        imgBlood = img.transform.Find("Blood").GetComponent<Image>();
        imgBlood.gameObject.SetActive(false);
        imgBonus = img.transform.Find("Bonus").GetComponent<Image>();
        imgBonus.gameObject.SetActive(false);

        // These inspector fields hold prefabs and are replaced by their instances; the mini map
        // instance is forced active even if its prefab was saved inactive.
        bool msmOn = miniMap.gameObject.activeSelf;
        miniMap = Instantiate(miniMap, rectUI);
        if (!msmOn)
            miniMap.gameObject.SetActive(true);

        WeaponeUiTool = Instantiate(WeaponeUiTool, rectUI);

        weaponeSelect = Instantiate(weaponeSelect, rectUI);
        sitSelect = Instantiate(sitSelect, rectUI);

        OverlayToTop();

        UpResolution();

        // In the editor the touch controls can be created without any touch, when the engine flag
        // asks for it.
        if (Nuligine.me.Init_TouchsUI_InEditor && Application.isEditor)
            UpTouchsIfNeed(true);
    }

    void OnDestroy()
    {
        if (me == this)
            me = null;
    }

    void Update()
    {
        {
            // Fly camera with time stopped counts as a paused free-look view; motion blur is
            // turned off on entry and restored on exit through UpResolution.
            bool isFly = FlyCamera.me && Time.timeScale < Mathf.Epsilon;
            if (isFly != disableMotionBlurFlyCam)
            {
                disableMotionBlurFlyCam = isFly;
                UpResolution();
            }
        }

        if (w != Screen.width || h != Screen.height)
        {
            w = Screen.width;
            h = Screen.height;
            img.rectTransform.sizeDelta = new Vector2(w, h);
            UpResolution();
        }

        // The image is shown only when rendering to texture; otherwise the camera draws straight
        // to the screen.
        img.enabled = Settings.isUseRender2Texture;
        if (img.enabled)
        {
            var t = target;
        }

        // Touch controls are created lazily, on the first frame that reports a touch.
        if (!touchs)
            UpTouchsIfNeed();

        UpBlood();
        UpBonus();

        fadeUI.ManualUpdate();
    }
    void FixedUpdate()
    {
        fixedCountUpdate++;
    }
    void LateUpdate()
    {
        if (!isPrintFixBlur)
        {
            isPrintFixBlur = true;
        }

        // With time scale near zero no FixedUpdate runs, so the count would be 0; while the escape
        // menu pauses the game it is pinned to 1 instead.
        if (MenuEsc.me && Time.timeScale < 0.001f)
            MotionBlurComponent.ReconstructionFilter.fixedUpdateCount = 1;
        else
            MotionBlurComponent.ReconstructionFilter.fixedUpdateCount = fixedCountUpdate;
        fixedCountUpdate = 0;
    }

    /// <summary>
    /// The profile is recorded even when there is no camera or behaviour yet, so a later call with
    /// that same profile returns without assigning it; a null profile is recorded but never
    /// assigned.
    /// </summary>
    public static void SetCameraPostProcces(PostProcessingProfile setCamSettingFrom)
    {
        if (curPostProcces != setCamSettingFrom)
        {
            curPostProcces = setCamSettingFrom;
            if (!Cam.me)
                return;
            PostProcessingBehaviour postProcessingBehaviour = Cam.me.unityCam ? Cam.me.unityCam.GetComponent<PostProcessingBehaviour>() : null;
            if (postProcessingBehaviour && curPostProcces != null)
                postProcessingBehaviour.profile = curPostProcces;
        }
    }

    /// <summary>
    /// Creates touch controls under the image on any active touch or when forced; Touchs.wasTached
    /// turns true on a real touch and stays true, while a forced creation leaves it unchanged.
    /// </summary>
    internal void UpTouchsIfNeed(bool forceCreate = false)
    {
        if (Input.touchCount > 0 || forceCreate)
        {
            Touchs.wasTached = Touchs.wasTached || !forceCreate;
            touchs = Instantiate(Nuligine.me.ui.menuTouchs);
            touchs.transform.SetParent(img.transform);
            nHelp.ResetLocal(touchs.transform);
            touchs.Init();
        }
    }

    internal bool isUsed()
    {
        return img && img.gameObject.activeInHierarchy;
    }
    /// <summary>
    /// Re-applies render size, rendering path, depth modes, post effects and canvas placement;
    /// skipped in batch mode and until camera, settings and image exist. Texture size is image size
    /// times the resolution setting, at least 300x200: 1920x1080 at 0.5 gives 960x540, while
    /// 400x300 at 0.5 gives 200x150 and is raised to 300x200.
    /// </summary>
    internal void UpResolution()
    {
        if (NetManagerTools.isCommandLineArgBatchmode())
        {
            return;
        }

        if (!Cam.me || !Cam.me.unityCam || !Cam.me.unityCam.enabled || SettingsValues.me == null || !img)
        {
            return;
        }

        SettingsResolution.lastCenterOfScreen = new Vector2(Screen.width / 2, Screen.height / 2);
        float resolution = SettingsValues.me.render.resolution.GetAlpha();

        int w = (int)(img.rectTransform.sizeDelta.x * resolution);
        int h = (int)(img.rectTransform.sizeDelta.y * resolution);

        CheckSize(Math.Max(w, 300), Math.Max(h, 200));
        img.texture = target;

        Cam.me.unityCam.renderingPath = Settings.isDefferedRendering ? RenderingPath.DeferredShading : RenderingPath.Forward;
        // Must come after the rendering path is set, since Unity may use a different actual path
        // than the one requested.
        CheckActualDefferedRendeing();
        UpPostEffects();

        // Reads the motion blur flag that UpPostEffects just set, so this order matters; motion
        // blur needs motion vectors.
        if (isNeedMotionVectorForCamera())
        {
            Cam.me.unityCam.depthTextureMode = DepthTextureMode.DepthNormals | DepthTextureMode.MotionVectors;
        }
        else
        {
            // Depth-normals are kept only while deferred shading is really in use.
            Cam.me.unityCam.depthTextureMode = Settings.isActualDefferedRendering ? DepthTextureMode.DepthNormals : DepthTextureMode.None;
        }

        // A virtual screen turns the canvas into a world-space panel: scaling by 1/width x 1.3
        // makes it 1.3 local units wide (1920 px gives about 0.00068 per pixel), placed 1.3 units
        // along local z.
        if (hVR.isVirtualScreen)
        {
            Vector2 s = img.rectTransform.sizeDelta;
            float presetPixelSize = 1.3f;
            ui.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            img.rectTransform.anchoredPosition = new Vector2(-s.x / 2, s.y / 2);

            ui.transform.localScale = new Vector3(1 / s.x * presetPixelSize, 1 / s.x * presetPixelSize, 1);


            ui.transform.localPosition = new Vector3(-1 / s.x / 2, 0, presetPixelSize);
            RectTransform rt = ui.GetComponent<RectTransform>();
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }
        else
        {
            // Screen-space overlay undoes each world-space change made in the branch above.
            ui.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            img.rectTransform.anchoredPosition = Vector2.zero;

            ui.transform.localPosition = Vector3.zero;
            ui.transform.localScale = Vector3.one;
        }

        RectTransformSize.UpdateInstances();
    }
    /// <summary>
    /// Compares the path Unity actually uses with the stored one and notifies every DistanceView
    /// only when it changes.
    /// </summary>
    void CheckActualDefferedRendeing()
    {
        bool now = Cam.me.unityCam.actualRenderingPath == RenderingPath.DeferredShading;
        if (Settings.isActualDefferedRendering != now)
        {
            Settings.isActualDefferedRendering = now;
            var arr = FindObjectsOfType<DistanceView>();
            foreach (var it in arr)
                it.ActualRenderPathChange();
        }
    }
    /// <summary>
    /// Color correction tiers are cumulative: High also enables the Medium and Low effects, Medium
    /// also enables Low. GlobalFog follows actual deferred rendering and is set before the profile
    /// check, so it applies even without a profile; the profile's own fog is always off.
    /// </summary>
    void UpPostEffects()
    {
        SettingsValues.Render.ColorCorrection.Types colorCorrection = SettingsValues.me.render.colorCorrection.CurType();
        int mode = (int)colorCorrection;
        bool needHigh = colorCorrection == SettingsValues.Render.ColorCorrection.Types.High;
        bool needMiddle = needHigh || colorCorrection == SettingsValues.Render.ColorCorrection.Types.Medium;
        bool needLow = needMiddle || colorCorrection == SettingsValues.Render.ColorCorrection.Types.Low;

        Cam.me.unityCam.GetComponent<GlobalFog>().enabled = Settings.isActualDefferedRendering;

        PostProcessingBehaviour post = Cam.me.unityCam.GetComponent<PostProcessingBehaviour>();
        if (post == null || !post || !post.profile)
            return;

        SettingsValues.Render.MotionBlur.Types motionBlur = SettingsValues.me.render.blur.CurType();
        bool needMotionBlur = (int)motionBlur > 0 && !me.disableMotionBlurFlyCam;
        bool needAmbientOcclusion = SettingsValues.me.render.ssao.isEnabled();
        SettingsValues.Render.Aliasing.Types aliasing = SettingsValues.me.render.aliasing.CurType();


        // The behaviour is disabled outright when no effect is wanted.
        post.enabled = mode > 0 || needMotionBlur || needAmbientOcclusion || (int)aliasing != 0;
        PostProcessingProfile curProfile = post.profile;
        curProfile.fog.enabled = false;
        curProfile.motionBlur.enabled = needMotionBlur;
        var motionBlurSettings = MotionBlurModel.Settings.defaultSettings;
        // Medium uses 10 samples; any other enabled level uses 20.
        motionBlurSettings.sampleCount = motionBlur == SettingsValues.Render.MotionBlur.Types.Medium ? 10 : 20;
        curProfile.motionBlur.settings = motionBlurSettings;
        curProfile.ambientOcclusion.enabled = needAmbientOcclusion;
        curProfile.colorGrading.enabled = needLow;
        curProfile.vignette.enabled = needMiddle;
        // Bloom is off where Platform.isOS or Platform.isAndroid is true; eye adaptation only
        // where Platform.isAndroid is true.
        curProfile.bloom.enabled = needMiddle && !Platform.isOS() && !Platform.isAndroid();
        curProfile.eyeAdaptation.enabled = needMiddle && !Platform.isAndroid();
        curProfile.screenSpaceReflection.enabled = needHigh;
        curProfile.grain.enabled = needHigh;
        curProfile.chromaticAberration.enabled = needHigh;
        {
            curProfile.antialiasing.enabled = (int)aliasing != 0;
            // FXAA_normal maps to Performance, FXAA_hi to Quality, any other non-zero type to
            // ExtremePerformance; the method is always FXAA and the existing TAA settings are
            // carried over.
            AntialiasingModel.FxaaPreset fxaaPreset = AntialiasingModel.FxaaPreset.ExtremePerformance;
            if (aliasing == SettingsValues.Render.Aliasing.Types.FXAA_normal)
                fxaaPreset = AntialiasingModel.FxaaPreset.Performance;
            if (aliasing == SettingsValues.Render.Aliasing.Types.FXAA_hi)
                fxaaPreset = AntialiasingModel.FxaaPreset.Quality;


            curProfile.antialiasing.settings = new AntialiasingModel.Settings()
            {
                method = AntialiasingModel.Method.Fxaa,
                fxaaSettings = new AntialiasingModel.FxaaSettings() { preset = fxaaPreset },
                taaSettings = curProfile.antialiasing.settings.taaSettings,
            };
        }
    }


    /// <summary>
    /// With render-to-texture off the camera returns to the screen and the owned texture is
    /// released. Otherwise a new ARGB32 texture with 24-bit depth is made when the camera has none,
    /// the size differs, or its texture is not the owned one; the old one is released only after
    /// the camera is moved off it.
    /// </summary>
    internal void CheckSize(int w, int h)
    {
        if (!Settings.isUseRender2Texture)
        {
            Cam.me.unityCam.targetTexture = null;
            if (target)
                target.Release();
            target = null;
            return;
        }

        RenderTexture now = Cam.me.unityCam.targetTexture;
        if (now == null || now.width != w || now.height != h || now != target)
        {
            RenderTexture trg = new UnityEngine.RenderTexture(w, h, 24, UnityEngine.RenderTextureFormat.ARGB32);
            trg.name = "MainRenderTexture";
            target = trg;

            Cam.me.unityCam.targetTexture = null;
            Cam.me.unityCam.targetTexture = target;
            if (now)
                now.Release();
        }
    }

    /// <summary>
    /// Game time when the blood flash started; a value below 1 means no flash is running.
    /// </summary>
    float bloodShowTime;
    Image imgBlood, imgBonus;
    internal void ShowBlood()
    {
        bloodShowTime = nTime.GameThisFrame;
    }
    /// <summary>
    /// Alpha starts at 0 so the flash fades in with the given colour's RGB.
    /// </summary>
    internal void ShowBonus(Color setCOlor)
    {
        bonusShowTime = nTime.GameThisFrame;

        setCOlor.a = 0;
        imgBonus.color = setCOlor;
    }
    float bonusShowTime;
    /// <summary>
    /// Fades in over 150 units of nTime.GameThisFrame and out over the next 500, then hides the
    /// image and resets the start time. At delta 75 alpha is 75/150 = 0.5; at 400 it is 1 - 250/500
    /// = 0.5; from 650 on the image is hidden.
    /// </summary>
    void UpBlood()
    {
        if (bloodShowTime < 1)
            return;

        float delta = nTime.GameThisFrame - bloodShowTime;
        float timeTransparetnt = 150f;
        float timeDissapear = 500f;
        imgBlood.gameObject.SetActive(delta < timeTransparetnt + timeDissapear);
        bloodShowTime = delta < timeTransparetnt + timeDissapear ? bloodShowTime : 0;
        if (delta < timeTransparetnt)
            delta = delta / timeTransparetnt;
        else
            delta = 1 - (delta - timeTransparetnt) / timeDissapear;
        imgBlood.color = new Color(1, 1, 1, delta);
    }   

    /// <summary>
    /// Same fade as UpBlood with 100 in and 400 out, keeping the RGB set by ShowBonus: delta 50
    /// gives alpha 0.5, delta 300 gives 1 - 200/400 = 0.5, hidden from 500.
    /// </summary>
    void UpBonus()
    {
        if (bonusShowTime < 1)
            return;

        float delta = nTime.GameThisFrame - bonusShowTime;
        float timeTransparetnt = 100f;
        float timeDissapear = 400;
        imgBonus.gameObject.SetActive(delta < timeTransparetnt + timeDissapear);
        bonusShowTime = delta < timeTransparetnt + timeDissapear ? bonusShowTime : 0;
        if (delta < timeTransparetnt)
            delta = delta / timeTransparetnt;
        else
            delta = 1 - (delta - timeTransparetnt) / timeDissapear;
        var col = imgBonus.color;
        col.a = delta;
        imgBonus.color = col;
    }

    /// <summary>
    /// Puts the fade image last so it draws on top, blood just below it and bonus below blood;
    /// Unity UI draws later siblings over earlier ones.
    /// </summary>
    public void OverlayToTop()
    {
        fadeUI.imgFade.transform.SetSiblingIndex(fadeUI.imgFade.transform.parent.childCount);
        imgBlood.transform.SetSiblingIndex(fadeUI.imgFade.transform.GetSiblingIndex() - 1);
        imgBonus.transform.SetSiblingIndex(fadeUI.imgFade.transform.GetSiblingIndex() - 2);
    }
    bool isNeedMotionVectorForCamera()
    {
        PostProcessingBehaviour post = Cam.me.unityCam.GetComponent<PostProcessingBehaviour>();
        return post != null && post.profile && post.profile.motionBlur.enabled;
    }
    /// <summary>
    /// Normalizes the camera pixel position by the camera's pixel size, flips y for a top-left
    /// origin, then scales to the image rect. Camera pixel (480, 135) on a 960x540 render with a
    /// 1920x1080 rect gives (960, 810).
    /// </summary>
    public Vector3 WorldToScreenPointScreen_UP1(Vector3 p)
    {
        Camera c = Cam.me.unityCam;
        if (!c)
            return Vector3.zero;
        Vector3 ret = c.WorldToScreenPoint(p);
        ret.x /= c.pixelWidth;
        ret.y = 1 - ret.y / c.pixelHeight;
        Rect rectUI = img.rectTransform.rect;
        ret.x *= rectUI.width;
        ret.y *= rectUI.height;
        return ret;
    }

    /// <summary>
    /// Same mapping with a bottom-left origin; with invertByZ, points behind the camera (negative
    /// z) are mirrored through the centre.
    /// </summary>
    public Vector3 WorldToScreenPointScreen(Vector3 p, bool invertByZ = false)
    {
        Camera c = Cam.me.unityCam;
        if (!c)
            return Vector3.zero;
        Vector3 ret = c.WorldToScreenPoint(p);
        ret.x /= c.pixelWidth;
        ret.y /= c.pixelHeight;

        if (invertByZ)
            if (ret.z < 0)
            {
                ret.x = 1 - ret.x;
                ret.y = 1 - ret.y;
            }

        Rect rectUI = img.rectTransform.rect;
        ret.x *= rectUI.width;
        ret.y *= rectUI.height;
        return ret;
    }

    /// <summary>
    /// Shifts the bottom-left result so (0, 0) is the rect centre.
    /// </summary>
    public Vector3 WorkldToScreenPixelFromCenter(Vector3 p)
    {
        Vector3 curpos = WorldToScreenPointScreen(p);
        Rect rectUI = img.rectTransform.rect;
        curpos.x -= rectUI.width * 0.5f;
        curpos.y -= rectUI.height * 0.5f;
        return curpos;
    }

    internal void ShowPopup(string msg, float t = 2, bool showAsBottom = false)
    {
        popup.Show(msg, t, showAsBottom);
    }
    internal void ShowParkingInfo(string msg)
    {
        if (!parkingInfo)
            return;
        parkingInfo.Show(msg);
    }

    /// <summary>
    /// True when the point hits the weapon tool or the mini map, checked in that order.
    /// </summary>
    internal bool isPressOverUI(Vector2 pressPos)
    {
        if(WeaponeUiTool.isIntersect(pressPos))
        {
            return true;
        }
        if (miniMap.isIntersect(pressPos))
        {
            return true;
        }
        return false;
    }
}
