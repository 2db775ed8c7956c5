using UnityEngine;

/// <summary>
/// A mesh that only casts the shadow of an object onto the ground (it is not drawn itself). LinksToGUID keeps its mesh data readable.
/// </summary>
public class ShadowCasterForGround : MonoBehaviour
{
	void Awake()
	{
		var r = GetComponent<Renderer>();
		if (r)
			r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
	}
}
