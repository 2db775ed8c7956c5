using UnityEngine;

// Draws the mesh of its MeshFilter with one material each frame (the generated tyre-skid mesh of CarWheel).
public class GRenderer : MonoBehaviour
{
	public Material m_Material;

	private MeshFilter filter;

	private void Update()
	{
		// Looked up each frame until found, so a MeshFilter added later is still used.
		if (!filter)
			filter = GetComponent<MeshFilter>();

		if (filter && filter.sharedMesh && m_Material)
			Graphics.DrawMesh(filter.sharedMesh, transform.localToWorldMatrix, m_Material, gameObject.layer);
	}
}
