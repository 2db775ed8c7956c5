/*
 * Gives each character its own copy of a shared material with a randomly chosen texture. Start
 * makes the copy, sets its texture, then swaps the copy into every child renderer slot that held
 * the original.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class PlayerMaterial : MonoBehaviour, RandomView
{
	public Material mat;
	public Texture texture;
	public Texture[] textures;

	private Material usedMatreial;

	private void Start()
	{
		if (mat) usedMatreial = Instantiate(mat);
		ChangeView();

		ChangeDefMatToNewOnAll();
	}

	internal void Apply()
	{
		if(usedMatreial && texture) usedMatreial.SetTexture("_Main", texture);
	}

	public void ChangeView(bool randomColor = false)
	{
		texture = textures[mRandom.Range(0, textures.Length)];
		Apply();
	}

	private void ChangeDefMatToNewOnAll()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();

		foreach (var ren in renderers)
		{
			Material[] mats = ren.sharedMaterials;

			for (int i = 0; i < mats.Length; i++)
			{
				// Only slots holding the original are replaced, so other materials stay shared.
				if (mats[i] == mat) mats[i] = usedMatreial;
			}

			ren.sharedMaterials = mats;
		}
	}
}
