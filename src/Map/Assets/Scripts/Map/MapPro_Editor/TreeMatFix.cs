using UnityEngine;

/// <summary>
/// A tree placed as a plain map object, not by the terrain: its tree shaders read the per-instance colour and scale that the
/// terrain would give, so they are given here. MapProObjInfo strips it on a server.
/// </summary>
public class TreeMatFix : MonoBehaviour
{
	void Awake()
	{
		var block = new MaterialPropertyBlock();
		block.SetColor("_TreeInstanceColor", Color.white);
		block.SetVector("_TreeInstanceScale", new Vector4(1, 1, 1, 1));
		foreach (var r in GetComponentsInChildren<Renderer>(true))
		{
			r.SetPropertyBlock(block);
		}
	}
}
