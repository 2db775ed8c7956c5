/*
 * Keeps a registry of reflection probes and re-renders them on demand. On WebGL each Probe
 * destroys itself. Otherwise it joins a static list, unless one with the same name is already
 * listed, in which case the newcomer is destroyed. Check is meant to be polled: a fullscreen
 * change schedules a re-render, which runs once more than 800 ms of nTime.Ms have passed.
 * SetupCommandBuffer binds the global probe's baked cubemap to the shader globals for spec cubes
 * and probe volume.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;


public class Probe : MonoBehaviour
{
    private const string shaderKeyWorkdSH = "LIGHTPROBE_SH";

    internal static List<Probe> instances = new List<Probe>();

    public bool isGlobal;

    static ReflectionProbe globalProbe;
    static float timeToUpdateProbs;
    static bool wasInFullScreen;

    
    /// <summary>
    /// Shader property IDs are cached as statics in Awake; every Awake writes the same values.
    /// </summary>
    static int cube_0, cube_1, probeVolume;


	void Awake()
    {
        cube_0 = Shader.PropertyToID("unity_SpecCube0");
        cube_1 = Shader.PropertyToID("unity_SpecCube1");
        probeVolume = Shader.PropertyToID("unity_ProbeVolumeSH");

        // With several global probes, the last one to wake wins.
        if (isGlobal)
            globalProbe = GetComponent<ReflectionProbe>();

        wasInFullScreen = Screen.fullScreen;

        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            Destroy(gameObject);
            return;
        }

        for (int i = 0; i < instances.Count; i++)
        {
            // Only names are compared; the first registered probe with a name is kept.
            if (instances[i].name == name)
            {
                Debug.LogWarning("Probe deleted, name already exits: " + name);
                Destroy(gameObject);
                return;
            }
        }

            instances.Add(this);
    }

    void OnDestroy()
    {
        instances.Remove(this);
    }

    public static void UpReflectionProbs()
    {
        // In play mode only registered probes render. In the editor every ReflectionProbe in the
        // scene renders.
        if (Application.isPlaying)
        {
            for (int i = 0; i < instances.Count; i++)
            {
                instances[i].GetComponent<ReflectionProbe>().RenderProbe();
            }
        }
        else
        {
            foreach( ReflectionProbe probe  in FindObjectsOfType<ReflectionProbe>())
            {
                probe.RenderProbe();
            }
        }
    }

    internal static void Check()
    {
        if (wasInFullScreen != Screen.fullScreen)
        {
            wasInFullScreen = Screen.fullScreen;
            UpReflectionProbsAfter3Sec();
        }


        // Zero means nothing is pending. Example: scheduled at 10000 ms, it fires on the first
        // Check after 10800.
        if (timeToUpdateProbs > 0 && nTime.Ms - timeToUpdateProbs > 800)
        {
            timeToUpdateProbs = 0;
            UpReflectionProbs();
        }
    }

    public static void UpReflectionProbsAfter3Sec()
    {
        timeToUpdateProbs = nTime.Ms;
    }

    public static void SetupCommandBuffer(CommandBuffer commandBuffer)
    {
        // Spherical harmonics are set before the early return, so they are applied even without a
        // global probe.
        ImposterLightProbe.SetSHCoefficients(Vector3.zero, commandBuffer);

        if (!globalProbe) return;
        commandBuffer.SetGlobalTexture(cube_0, globalProbe.bakedTexture);
        commandBuffer.SetGlobalTexture(cube_1, globalProbe.bakedTexture);
        commandBuffer.SetGlobalTexture(probeVolume, globalProbe.bakedTexture);
        commandBuffer.EnableShaderKeyword(shaderKeyWorkdSH);
    }
}
