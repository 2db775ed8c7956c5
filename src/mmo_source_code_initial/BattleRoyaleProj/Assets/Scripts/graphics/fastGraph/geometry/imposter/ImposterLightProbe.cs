using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Light for what is drawn into the ImposterAtlas by command buffer (no per-object light probe there): the scene's ambient light
/// as the spherical harmonics shader constants (unity_SHA*, unity_SHB*, unity_SHC), set globally on the buffer.
/// Trilight ambient gives the average and the sky-to-ground gradient; flat or skybox ambient the plain colour.
/// </summary>
public static class ImposterLightProbe
{
	internal static void SetSHCoefficients(Vector3 pos, CommandBuffer buff)
	{
		float mul = RenderSettings.ambientIntensity;
		Color c0 = RenderSettings.ambientLight;
		Color cy = new Color(0, 0, 0, 0);
		if (RenderSettings.ambientMode == AmbientMode.Trilight)
		{
			Color sky = RenderSettings.ambientSkyColor;
			Color ground = RenderSettings.ambientGroundColor;
			Color equator = RenderSettings.ambientEquatorColor;
			c0 = new Color((sky.r + 2 * equator.r + ground.r) / 4, (sky.g + 2 * equator.g + ground.g) / 4, (sky.b + 2 * equator.b + ground.b) / 4);
			cy = new Color((sky.r - ground.r) / 2, (sky.g - ground.g) / 2, (sky.b - ground.b) / 2);
		}
		buff.SetGlobalVector("unity_SHAr", new Vector4(0, cy.r * mul, 0, c0.r * mul));
		buff.SetGlobalVector("unity_SHAg", new Vector4(0, cy.g * mul, 0, c0.g * mul));
		buff.SetGlobalVector("unity_SHAb", new Vector4(0, cy.b * mul, 0, c0.b * mul));
		buff.SetGlobalVector("unity_SHBr", new Vector4(0, 0, 0, 0));
		buff.SetGlobalVector("unity_SHBg", new Vector4(0, 0, 0, 0));
		buff.SetGlobalVector("unity_SHBb", new Vector4(0, 0, 0, 0));
		buff.SetGlobalVector("unity_SHC", new Vector4(0, 0, 0, 0));
	}
}
