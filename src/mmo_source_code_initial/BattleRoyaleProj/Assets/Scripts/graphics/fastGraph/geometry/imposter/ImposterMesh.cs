using UnityEngine;

/// <summary>
/// The mesh that shows the imposters; its material reads the ImposterAtlas texture (set by ImposterAtlas.Init).
/// It must be awake before the atlas.
/// </summary>
public class ImposterMesh : MonoBehaviour
{
	internal static ImposterMesh instance;
	public Material material;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
