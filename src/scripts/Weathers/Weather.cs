/*
 * Lighting preset. MakeCurrent activates the preset and copies its lighting and fog values into
 * RenderSettings. It also installs its skybox, publishes night and rain flags to the ambient sound
 * systems, and enables only its own Light. Then it refreshes reflection probes, the day/night
 * state, post-processing, imposter light, UI and ground LOD material. The skybox is a per-instance
 * copy of a Resources material: it is created on enable, and destroyed on disable after its
 * textures are unloaded. In play mode its _AlphaToUserRealFog value is faded in.
 */
using UnityEngine.Rendering;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[ExecuteInEditMode]
public class Weather : MonoBehaviour
{
    internal static List<Weather> instances = new List<Weather>();

    /// <summary>
    /// The last preset that MakeCurrent ran on.
    /// </summary>
    internal static Weather lastSetCur;
    public bool IsNight;
    public bool IsRian;
    public UnityEngine.PostProcessing.PostProcessingProfile postProcces;
    public Color miniMapColor;

    [Header("----- Lighting data ----- ")]
    public Color ambientEquatorColor;
    public Color ambientGroundColor;
    public float ambientIntensity;
    public Color ambientLight;
    public AmbientMode ambientMode;
    public SphericalHarmonicsL2 ambientProbe;
    public Color ambientSkyColor;
    public Cubemap customReflection;
    public DefaultReflectionMode defaultReflectionMode;
    public Color groundLodColor = Color.white;
    public int defaultReflectionResolution;
    public float flareFadeSpeed;
    public float flareStrength;
    public FogMode fogMode;
    public Color fogColor;
    public float fogDensity;
    public float fogEndDistance;
    public float fogStartDistance;
    public float haloStrength;
    public int reflectionBounces;
    public float reflectionIntensity;
    /// <summary>
    /// Resources path of the skybox material.
    /// </summary>
    public string skyBoxPath;

    [Header("----- RealTimeData ----- ")]
    Material skybox_game;
    internal Light ourLight;
    Flare lightFlare;

    public static bool OnReleaseGameCheck()
    {
        return true;
    }

    private void Awake()
    {
        gameObject.hideFlags = HideFlags.None;

        if (!Application.isPlaying)
        {
            return;
        }

        // Only play-mode instances are registered, so UpWheters falls back to FindObjectsOfType in
        // the editor.
        instances.AddIfNotExits(this);
        ourLight = GetComponent<Light>();
        // The original flare is kept so SetFlareEnable can restore it.
        this.lightFlare = ourLight.flare;
    }

    static string _AlphaToUserRealFog = "_AlphaToUserRealFog";

    private void OnEnable()
    {
        if (!Application.isPlaying)
        {
            return;
        }


        if (skybox_game == null)
        {
            // new Material copies the asset, so SetFloat changes this instance and not the
            // Resources material.
            skybox_game = new Material(Resources.Load<Material>(skyBoxPath));
        }
  
    }

    private void OnDisable()
    {
        if (skybox_game)
        {
            // RenderSettings releases the skybox before it is destroyed.
            RenderSettings.skybox = null;

            RemoveTexture("_FrontTex");
            RemoveTexture("_BackTex");
            RemoveTexture("_LeftTex");
            RemoveTexture("_RightTex");
            RemoveTexture("_UpTex");
            RemoveTexture("_DownTex");

            Object.Destroy(skybox_game);
        }

        skybox_game = null;

    }

    private void RemoveTexture(string texName)
    {
        // Loads the Skyboxes asset with the same name as the bound texture, unbinds it, then
        // unloads that asset.
        Texture2D texture = skybox_game.GetTexture(texName) as Texture2D;

        Texture2D skyboxTexture = Resources.Load<Texture2D>("Skyboxes/" + texture.name);

        skybox_game.SetTexture(texName, null);

        Resources.UnloadAsset(skyboxTexture);
    }

    void OnDestroy()
    {
        instances.Remove(this);
    }



    public void MakeCurrent()
    {
        // Servers keep the current lighting.
        if (NetManager.lastWasServer) return;

        gameObject.SetActive(true);

        lastSetCur = this;

        // Called directly because SetActive(true) does not raise OnEnable on an already active
        // object. The null check there makes a second call harmless.
        OnEnable();

        RenderSettings.ambientEquatorColor = ambientEquatorColor;

        RenderSettings.ambientGroundColor = ambientGroundColor;

        RenderSettings.ambientIntensity = ambientIntensity;

        RenderSettings.ambientLight = ambientLight;
        RenderSettings.ambientMode = ambientMode;
        RenderSettings.ambientSkyColor = ambientSkyColor;

        RenderSettings.customReflection = customReflection;
        RenderSettings.defaultReflectionMode = defaultReflectionMode;

        RenderSettings.defaultReflectionResolution = defaultReflectionResolution;

        RenderSettings.flareFadeSpeed = flareFadeSpeed;

        RenderSettings.flareStrength = flareStrength;

        // Fog is forced on for every preset.
        RenderSettings.fog = true;

        RenderSettings.fogColor = fogColor;

        RenderSettings.fogDensity = fogDensity;

        RenderSettings.fogEndDistance = fogEndDistance;

        RenderSettings.fogMode = fogMode;

        RenderSettings.fogStartDistance = fogStartDistance;

        RenderSettings.haloStrength = haloStrength;

        RenderSettings.reflectionBounces = reflectionBounces;

        RenderSettings.reflectionIntensity = reflectionIntensity;

        RenderSettings.skybox = skybox_game;

        RenderSettings.sun = ourLight;

        // Flags and lights are set before DayNight.SetDay and the subsystem refreshes below.
        UpWheters();


        if (Application.isPlaying)
            StartCoroutine(ChangeSkyBoxFogColor());


        // Probes re-render after the ambient and skybox values change, so they capture the new
        // lighting.
        Probe.UpReflectionProbs();

        DayNight.SetDay(!IsNight);


        if(postProcces)
        {
            GameUI.SetCameraPostProcces(postProcces);
        }

   


        if (ImposterManager.instance)
        {
            ImposterManager.instance.UpCurLight();
        }

        if (GameUI.me)
        {
            GameUI.me.UpResolution();

            if (GameUI.me.miniMap && GameUI.me.miniMap.render)
            {
                GameUI.me.miniMap.render.UpMiniMapColor();
            }
        }

        if(GroundLoader.me)
        {
            GroundLoader.me.UpLodMaterial();
        }
    }

    /// <summary>
    /// Timeline: 0 for the first 300 ms, then a linear rise to 1 over the next 300 ms, so 450 ms
    /// gives 0.5. It steps once per frame and ends past 0.999, or at once if the shader lacks the
    /// property.
    /// </summary>
    public IEnumerator ChangeSkyBoxFogColor()
    {
        float startTime = nTime.Ms;

        while(skybox_game.HasProperty(_AlphaToUserRealFog))
        {
            float time = nTime.Ms - startTime;

            float lerp = 0;

            float noRenderTime = 300f;

            if (time > noRenderTime)
            {
                lerp = Mathf.Clamp01((time-noRenderTime) / 300f);
            }

            skybox_game.SetFloat(_AlphaToUserRealFog, lerp);


            if(lerp > .999)
            {
                break;
            }

      

            yield return null;
        }
    }

    void UpWheters()
    {
        AmbienceWeather.isNight = IsNight;
        TimeSound.issNight = IsNight;
        AmbienceWeather.isRain = IsRian;
        AmbienceWeather.isDay = !IsNight;

        if (Application.isPlaying)
        {
            for (int i = 0; i < instances.Count; i++)
            {
                // Exactly this preset's Light stays enabled; all others are switched off.
                instances[i].GetComponent<Light>().enabled = instances[i] == this;
            }
        }
        else
        {
            foreach( Weather weather  in FindObjectsOfType<Weather>())
            {
                weather.GetComponent<Light>().enabled = weather == this;
            }
        }
    }

    internal void SetFlareEnable(bool b)
    {
        // A null flare hides it; true restores the flare captured in Awake.
        if(ourLight) ourLight.flare = b ? this.lightFlare : null;
    }
}
